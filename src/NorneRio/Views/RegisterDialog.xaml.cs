/*
 * Registers a new account by phone number in a draggable dialog. The send-code button checks for
 * an 11-digit number, starts a 60-second countdown on a timer whose ticks are passed to the UI
 * thread, and asks the server to send a verification code. The register button repeats the phone
 * checks and validates the password, its confirmation and the code. It then posts them as JSON and
 * maps the HTTP status and the response's ret field to messages. The timer and counter are shared
 * state, and only the send-code path sets them up.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;
using System.Timers;
using NorneRio.Class;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace NorneRio.Views
{
    /// <summary>
    /// RegisterDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterDialog : Window
    {
        /// <summary>
        /// Countdown length in seconds. It is both the first label shown and the counter's starting
        /// value, and the timer ticks once per second.
        /// </summary>
        public const int VERIFY_INTERVAL = 60;
        /// <summary>
        /// Created anew on each send-code click that passes validation. UpdateUIVerifyTimerAction
        /// disables it when counter reaches zero.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Seconds left in the countdown. It is only changed on the UI thread, by the send-code
        /// handler and the tick action.
        /// </summary>
        private int counter;

        public RegisterDialog()
        {
            InitializeComponent();
        }
   
        private void Btn_Closed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove lets the window be moved by dragging anywhere on it. Marking the event handled
        /// stops it from bubbling further.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
            e.Handled = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this only forwards to the
        /// dispatcher. Touching the button directly from here would throw a cross-thread exception.
        /// </summary>
        public void Verify_Timer(Object source, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(new UpdateUIVerifyTimerDelegate(UpdateUIVerifyTimerAction));
        }

        private delegate void UpdateUIVerifyTimerDelegate();

        /// <summary>
        /// Runs once per tick on the UI thread. For example, counter starts at 60 and the first
        /// tick shows "59 秒". The sixtieth tick reaches 0, stops the timer and re-enables the
        /// button with its original label.
        /// </summary>
        public  void UpdateUIVerifyTimerAction()
        {
            counter--;
            if (counter == 0)
            {
                this.timer.Enabled = false;
                this.VerifyCodeBtn.Content = "获取验证码";
                this.VerifyCodeBtn.IsEnabled = true;
            }
            else
            {
                string text = string.Format("{0} 秒", counter);
                this.VerifyCodeBtn.Content = text;
            }
        }

        private void Btn_Send_Verify_Code(object sender, RoutedEventArgs e)
        {
            string account = this.Account.Text.Trim();

            // The phone number must be non-empty, exactly 11 characters and all ASCII digits.
            // Count() counts the characters of the trimmed text.
            if (account.Count() == 0)
            {
                this.ErrorInfo.Text = "手机号不能为空!";
                return;
            }

            if (account.Count() != 11)
            {
                this.ErrorInfo.Text = "非法的手机号!";
                return;
            }
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] bytes = asciiEncoding.GetBytes(account);

            // 48 to 57 are the ASCII codes of '0' to '9'. ASCIIEncoding turns any non-ASCII
            // character into '?' (63), so such characters are rejected too.
            foreach (byte ch in bytes)
            {
                if (ch < 48 || ch > 57)
                {
                    this.ErrorInfo.Text = "手机号只能为数字!";
                    return;
                }

            }

            // The button is disabled and the countdown started before the request is sent, so the
            // countdown keeps running even when the request below reports an error.
            this.VerifyCodeBtn.IsEnabled = false;
            string text = String.Format("{0} 秒", VERIFY_INTERVAL);
            this.VerifyCodeBtn.Content = text;
            this.counter = VERIFY_INTERVAL;
            this.timer = new System.Timers.Timer(1000);
            this.timer.Elapsed += Verify_Timer;
            this.timer.AutoReset = true;
            this.timer.Enabled = true;

            HttpClient http_client = new HttpClient();
            string url = HttpClient.NOTIFY_REGISTER + "/" + account;

            string result = "";

            // Statuses 200, 201 and 403 are all accepted without a message. A 404 or any other
            // code only sets an error text, and the response body is never read.
            int httpcode = http_client.Get(url, out result);
            if (httpcode == 404)
            {
                this.ErrorInfo.Text = "网络异常!";
                return;
            }
            else
            {
                switch (httpcode)
                {
                    case 200:
                    case 403:
                    case 201:
                        break;
                    default:
                        this.ErrorInfo.Text = "未知错误!";
                        return;
                }

            }

        }

        private void Btn_Register_Click(object sender, RoutedEventArgs e)
        {
            string account = this.Account.Text.Trim();

            if (account.Count() == 0)
            {
                this.ErrorInfo.Text = "手机号不能为空!";
                return;
            }

            if (account.Count() != 11)
            {
                this.ErrorInfo.Text = "非法的手机号!";
                return;
            }
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] bytes = asciiEncoding.GetBytes(account);

            foreach (byte ch in bytes)
            {
                if (ch < 48 || ch > 57)
                {
                    this.ErrorInfo.Text = "手机号只能为数字!";
                    return;
                }

            }

            // The password must be non-empty after trimming and at most 32 characters. The
            // confirmation must equal the trimmed password exactly.
            string password = this.Password.Password.Trim();
            if (password.Count() == 0)
            {
                this.ErrorInfo.Text = "密码不能为空!";
                return;
            }

            if (password.Count() > 32)
            {
                this.ErrorInfo.Text = "密码不能超过32位!";
                return;
            }

            string confirmPassword = this.ConfirmPassword.Password.Trim();
            if (confirmPassword.Count() == 0)
            {
                this.ErrorInfo.Text = "确认密码不能为空!";
                return;
            }

            if (confirmPassword != password)
            {
                this.ErrorInfo.Text = "密码不一致!";
                return;
            }


            // Only the presence of the code is checked here. Whether it is correct is decided by
            // the server's ret value.
            string code = this.VerifyCode.Text.Trim();
            if (code.Count() == 0)
            {
                this.ErrorInfo.Text = "验证码不能为空!";
                return;
            }

            // The body is built by hand. The account goes in unescaped because it is already known
            // to be digits only. Password and code go through JsonConvert.ToString, which adds
            // quotes and escapes, so ab"c is written as "ab\"c".
            string post_params = "{" + "\"mobilephone\":" + "\"" + account + "\"";
            post_params += ",";
            post_params += "\"password\":" + JsonConvert.ToString(password);
            post_params += ",";
            post_params += "\"code\":" + JsonConvert.ToString(code);
            post_params += "}";


            HttpClient http_client = new HttpClient();

            String result;

            int httpcode = http_client.Post(HttpClient.REGISTER_URL,post_params, out result);

            // On 404 a message box is centred on this dialog's owner, and the dialog stays open
            // for another attempt.
            if (httpcode == 404)
            {
                Window window = Window.GetWindow(this);
                Window owner = window.Owner;
                UserMessageBox dialog = new UserMessageBox("网络异常!") { Owner = owner, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                dialog.ShowDialog();
                return;
            }
            else
            {
                switch (httpcode)
                {
                    case 200:
                    case 403:
                    case 201:
                        break;
                    default:
                        {
                            // The owner is read before Close so the message box can still be
                            // centred on it after this dialog is gone. Any unlisted status closes
                            // the dialog.
                            Window window = Window.GetWindow(this);
                            Window owner = window.Owner;
                            window.Close();
                            UserMessageBox dialog = new UserMessageBox("未知错误!") { Owner = owner, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                            dialog.ShowDialog();
                            return;
                        }
                }


                // For 200, 201 and 403 the body is parsed as a JSON object whose ret field selects
                // the outcome. A body that is not a JSON object, or that lacks ret, makes this
                // throw.
                JObject jo = (JObject)JsonConvert.DeserializeObject(result);
                int ret = int.Parse(jo["ret"].ToString());    

                // Only ret 0 closes the dialog, after a success message. The codes below keep it
                // open so the user can correct the input, and any other ret value shows nothing.
                if (ret == 0)
                {
                    Window window = Window.GetWindow(this);
                    Window owner = window.Owner;
                    window.Close();
                    UserMessageBox dialog = new UserMessageBox("注册成功!") { Owner = owner, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                    dialog.ShowDialog();
                    return;
                }

                if (ret == 400001)
                {
                    Window window = Window.GetWindow(this);
                    Window owner = window.Owner;
                    UserMessageBox dialog = new UserMessageBox("该用户已注册过!") { Owner = owner, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                    dialog.ShowDialog();
                    return;
                }

                if (ret == 600001)
                {
                    Window window = Window.GetWindow(this);
                    Window owner = window.Owner;
                    UserMessageBox dialog = new UserMessageBox("验证码错误!") { Owner = owner, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                    dialog.ShowDialog();
                    return;
                }

                // Both codes lead to the same invalid-code message.
                if (ret == 600002 || ret == 600003)
                {
                    Window window = Window.GetWindow(this);
                    Window owner = window.Owner;
                    UserMessageBox dialog = new UserMessageBox("验证码无效!") { Owner = owner, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
                    dialog.ShowDialog();
                    return;
                }
            }
        }
    }
}
