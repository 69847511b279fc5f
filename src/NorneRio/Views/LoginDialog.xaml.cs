using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

using NorneRio.Class;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorneRio.Views
{
    /// <summary>
    /// LoginDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoginDialog : Window
    {
        private MainWindow mainWindow;

        public LoginDialog(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        private void Btn_Closed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
            e.Handled = true;
        }

        private void Btn_Register_Click(object sender, RoutedEventArgs e)
        {
            RegisterDialog dialog = new RegisterDialog() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dialog.ShowDialog();
        }

        private void Btn_Forgot_Click(object sender, RoutedEventArgs e)
        {
            ForgotDialog dialog = new ForgotDialog() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dialog.ShowDialog();
        }

        private void Btn_Login_Click(object sender, RoutedEventArgs e)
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

            foreach (byte ch in new ASCIIEncoding().GetBytes(account))
            {
                if (ch < 48 || ch > 57)
                {
                    this.ErrorInfo.Text = "手机号只能为数字!";
                    return;
                }
            }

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

            string post_params = "{" + "\"mobilephone\":" + "\"" + account + "\"";
            post_params += ",";
            post_params += "\"password\":" + JsonConvert.ToString(password);
            post_params += "}";

            HttpClient http_client = new HttpClient();
            String result;
            int httpcode = http_client.Post(HttpClient.LOGIN_URL, post_params, out result);

            switch (httpcode)
            {
                case 200:
                case 403:
                case 201:
                    break;
                case -1:
                case 404:
                    this.ErrorInfo.Text = "网络异常!";
                    return;
                default:
                    this.ErrorInfo.Text = "未知错误!";
                    return;
            }

            JObject jo = (JObject)JsonConvert.DeserializeObject(result);
            int ret = int.Parse(jo["ret"].ToString());

            if (ret == 400002)
            {
                this.ErrorInfo.Text = "该用户不存在!";
                return;
            }

            if (ret == 400003)
            {
                this.ErrorInfo.Text = "密码错误!";
                return;
            }

            if (ret != 0)
            {
                this.ErrorInfo.Text = "未知错误!";
                return;
            }

            // 登录成功: 取回用户信息并更新主界面的账户信息
            UserManager userManager = UserManager.GetInstance();
            userManager.id = int.Parse(jo["data"]["id"].ToString());
            userManager.loginType = "mobilephone";
            new PayCallback(mainWindow).paymentCompleted();

            this.Close();
        }
    }
}
