/*
 * Backs a borderless password-reset window that checks an eleven-digit phone number, requests a
 * verification code for it, and then posts the phone number, new password and code as JSON.
 * Sending a code disables the code button and starts a one-second System.Timers.Timer. Each tick
 * is sent to the UI thread to count the button label down and re-enable the button at zero. The
 * counter and timer fields are shared between the send handler and the tick handlers. Server
 * results are shown either in the ErrorInfo text block or in a UserMessageBox centred on the
 * dialog's owner.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorneRio.Class;

namespace NorneRio.Views
{
    /// <summary>
    /// ForgotDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ForgotDialog : Window
    {
        /// <summary>
        /// Length of the resend countdown in seconds; used for the first label and as the counter's
        /// starting value.
        /// </summary>
        public const int VERIFY_INTERVAL = 60;
        /// <summary>
        /// Created anew on each successful send; it raises Elapsed on a thread-pool thread, not the
        /// UI thread.
        /// </summary>
        private Timer timer;
        private delegate void UpdateUIVerifyTimerDelegate();
        /// <summary>
        /// Seconds left in the countdown. Only the UI-thread tick handler changes it after the send
        /// handler sets it.
        /// </summary>
        private int counter = 0;
        public ForgotDialog()
        {
            InitializeComponent();
        }

        private void Btn_Closed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by pressing anywhere on it, so it can be dragged
            // without a title bar.
            this.DragMove();
            e.Handled = true;
        }

        public void Verify_Timer(Object source, ElapsedEventArgs e)
        {
            // Dispatcher.Invoke runs the update on the UI thread and blocks until it finishes,
            // because the button can't be touched from the timer's thread.
            this.Dispatcher.Invoke(new UpdateUIVerifyTimerDelegate(UpdateUIVerifyTimerAction));
        }

        public void UpdateUIVerifyTimerAction()
        {
            // Decrements before showing the value, so a count started at 60 first shows "59 秒" and
            // reaches 0 on the sixtieth tick.
            --counter;
            // At zero the timer stops and the button gets back its original label and becomes
            // clickable. Ticks above zero only relabel it.
            if (counter == 0)
            {
                timer.Enabled = false;
                VerifyCodeBtn.Content = "获取验证码";
                VerifyCodeBtn.IsEnabled = true;
            }
            else
            {
                String text = String.Format("{0} 秒", counter);
                VerifyCodeBtn.Content = text;
            }
        }

        private void Btn_Send_Verify_Code(object sender, RoutedEventArgs e)
        {
            // The same phone check appears in the reset handler: trimmed, exactly 11 characters,
            // digits only.
            String account = Account.Text.Trim();
            if (account.Count() == 0)
            {
                this.ErrorInfo.Text = "手机号不能为空!";
                return;
            }
            else
            {
                if (account.Count() != 11)
                {
                    this.ErrorInfo.Text = "非法的手机号!";
                    return;
                }

                // ASCIIEncoding turns any non-ASCII character into '?', so full-width digits fail
                // the byte range check 48–57 ('0'–'9').
                Byte[] bytes = new ASCIIEncoding().GetBytes(account);
                foreach (Byte ch in bytes)
                {
                    if (ch < 48 || ch > 57)
                    {
                        this.ErrorInfo.Text = "手机号只能为数字!";
                        return;
                    }
                }
            }

            // The countdown starts before the request is sent. If the server returns an error, the
            // button stays disabled until the count runs out.
            this.VerifyCodeBtn.IsEnabled = false;
            String info = String.Format("{0} 秒", VERIFY_INTERVAL);
            this.VerifyCodeBtn.Content = info;
            this.counter = VERIFY_INTERVAL;

            timer = new Timer(1000);
            timer.Elapsed += new ElapsedEventHandler(Verify_Timer);
            timer.AutoReset = true;
            timer.Enabled = true;

            // Only the status code matters here; 200, 201 and 403 all count as sent, and the
            // response body is ignored.
            HttpClient client = new HttpClient();
            String url = HttpClient.NOTIFY_FORGOT + "/" + account;
            String result = null;
            int status = client.Get(url, out result);
            switch (status)
            {
                case 200:
                case 201:
                case 403:
                    break;
                case 404:
                    this.ErrorInfo.Text = "网络异常!";
                    return;
                default:
                    this.ErrorInfo.Text = "未知错误!";
                    return;
            }

            return;
        }

        private void Btn_Reset_Password_Click(object sender, RoutedEventArgs e)
        {
            String account = Account.Text.Trim();
            if (account.Count() == 0)
            {
                this.ErrorInfo.Text = "手机号不能为空!";
                return;
            }
            else
            {
                if (account.Count() != 11)
                {
                    this.ErrorInfo.Text = "非法的手机号!";
                    return;
                }

                Byte[] bytes = new ASCIIEncoding().GetBytes(account);
                foreach (Byte ch in bytes)
                {
                    if (ch < 48 || ch > 57)
                    {
                        this.ErrorInfo.Text = "手机号只能为数字!";
                        return;
                    }
                }
            }

            // Passwords are trimmed before checking, so surrounding spaces never reach the server,
            // and an all-space entry counts as empty.
            String pass = Password.Password.Trim();
            if (pass.Count() == 0)
            {
                this.ErrorInfo.Text = "密码不能为空!";
                return;
            }
            else
            {
                if (pass.Count() > 32)
                {
                    this.ErrorInfo.Text = "密码不能超过32位!";
                    return;
                }
            }
            
            // The comparison uses the trimmed values, so "abc " and "abc" match.
            String confirm = ConfirmPassword.Password.Trim();
            if (confirm.Count() == 0)
            {
                this.ErrorInfo.Text = "确认密码不能为空!";
                return;
            }
            else
            {
                if (confirm != pass)
                {
                    this.ErrorInfo.Text = "密码不一致!";
                    return;
                }
            }

            String code = VerifyCode.Text.Trim();
            if (code.Count() == 0)
            {
                this.ErrorInfo.Text = "验证码不能为空!";
                return;
            }

            // The account is inserted without quoting or escaping because it has already passed
            // the digit check. Password and code go through JsonConvert.ToString, which adds
            // quotes and escapes. Example body:
            // {"mobilephone":"01234567890","password":"abc","code":"1234"}.
            String source = "{\"mobilephone\":\"" + account + "\"";
            source += ",";
            source = source + "\"password\":" + Newtonsoft.Json.JsonConvert.ToString(pass);
            source += ",";
            source = source + "\"code\":" + Newtonsoft.Json.JsonConvert.ToString(code);
            source += "}";

            HttpClient client = new HttpClient();
            String result = null;
            int status = client.Post(HttpClient.FORGOT_URL, source, out result);
            switch (status)
            {
                case 200:
                case 201:
                case 403:
                    break;
                case 404:
                    {
                        // Window.GetWindow(this) is this dialog itself. On 404 the dialog stays
                        // open and the message box is centred on its owner.
                        Window owner = Window.GetWindow(this).Owner;
                        UserMessageBox msgbox = new UserMessageBox("网络异常!");
                        msgbox.Owner = owner;
                        msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        msgbox.ShowDialog();
                        return;
                    }
                default:
                    {
                        // The owner is read before Close so that the message box can still be
                        // centred on it after this dialog is gone.
                        Window root = Window.GetWindow(this);
                        Window owner = root.Owner;
                        root.Close();
                        UserMessageBox msgbox = new UserMessageBox("未知错误!");
                        msgbox.Owner = owner;
                        msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        msgbox.ShowDialog();
                        return;
                    }
            }

            // Reached for 200, 201 and 403. The body is assumed to be a JSON object with a numeric
            // "ret" field.
            Newtonsoft.Json.Linq.JObject joResponse = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(result);
            int ret = int.Parse(joResponse["ret"].ToString());
            // Only ret 0 closes the dialog. The other listed values show a message and keep it
            // open, so the user can retry. Any unlisted value returns without any message.
            if (ret == 0)
            {
                Window root = Window.GetWindow(this);
                Window owner = root.Owner;                
                root.Close();
                UserMessageBox msgbox = new UserMessageBox("密码重置成功!");
                msgbox.Owner = owner;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.ShowDialog();
                return;
            }
            else if (ret == 400002)
            {
                Window owner = Window.GetWindow(this).Owner;
                UserMessageBox msgbox = new UserMessageBox("用户不存在!");
                msgbox.Owner = owner;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.ShowDialog();
                return;
            }
            else if (ret == 600001)
            {
                Window owner = Window.GetWindow(this).Owner;
                UserMessageBox msgbox = new UserMessageBox("验证码错误!");
                msgbox.Owner = owner;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.ShowDialog();
                return;
            }
            else if (ret == 600002 || ret == 600003)
            {
                Window owner = Window.GetWindow(this).Owner;
                UserMessageBox msgbox = new UserMessageBox("验证码无效!");
                msgbox.Owner = owner;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.ShowDialog();
                return;
            }
        }
    }
}
