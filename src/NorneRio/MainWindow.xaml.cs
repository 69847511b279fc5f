using System;
using System.Reflection;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NorneRio.Class;
using NorneRio.Views;

namespace NorneRio
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            mainTab.Children.Add(new PdfHome(this, mainTab));
        }

        // 启动时检查新版本
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HttpClient httpClient = new HttpClient();
            String result;
            if (httpClient.Get(HttpClient.UPGRADE_URL, out result) != 200)
                return;

            JObject jo = (JObject)JsonConvert.DeserializeObject(result);
            if (0 != int.Parse(jo["ret"].ToString()))
                return;

            Version version = new Version(jo["data"]["version"].ToString());
            if (version <= Assembly.GetExecutingAssembly().GetName().Version)
                return;

            UserConfirmBox confirmBox = new UserConfirmBox("发现新版本 " + version + "，是否立即升级?");
            confirmBox.Owner = this;
            confirmBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (confirmBox.ShowDialog() == true)
            {
                DownloadDialog downloadDialog = new DownloadDialog(jo["data"]["url"].ToString());
                downloadDialog.Owner = this;
                downloadDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                downloadDialog.ShowDialog();
            }
        }

        private void Btn_Login_Click(object sender, RoutedEventArgs e)
        {
            LoginDialog loginDialog = new LoginDialog(this);
            loginDialog.Owner = this;
            loginDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            loginDialog.ShowDialog();
        }

        // 开通、续费、升级VIP
        private void Btn_Vip_Click(object sender, RoutedEventArgs e)
        {
            if (!UserManager.GetInstance().isLogin())
            {
                Btn_Login_Click(sender, e);
                return;
            }

            PayDialog payDialog = new PayDialog(this);
            payDialog.Owner = this;
            payDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            payDialog.ShowDialog();
        }
    }
}
