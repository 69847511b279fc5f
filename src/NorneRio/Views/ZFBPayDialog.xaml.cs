/*
 * A dialog that shows the order number, the fee and a QR page for payInfo, while a background
 * thread polls the order-status endpoint once a second with outTradeNo. When the server reports
 * status true, the thread refetches the user record into UserManager, then uses Dispatcher.Invoke
 * to redraw MainWindow's membership controls and swap the browser for the success panel. The
 * poller stops on that success, on a 404 from either request, or when isExit is set by the close
 * button; other statuses just retry.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing.Printing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NorneRio.Class;

namespace NorneRio.Views
{
    /// <summary>
    /// ZFBPayDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ZFBPayDialog : Window
    {
        private MainWindow mainWindow;
        private PayInfo payInfo;
        /// <summary>
        /// Set by the close handler and read by the poller only at the top of each loop, so one
        /// more request may still finish after the dialog closes.
        /// </summary>
        private bool isExit;

        private void PayStatusThread()
        {
            while (!isExit)
            {
                // The sleep comes first, so the first query goes out about one second after the
                // dialog opens.
                Thread.Sleep(1000);

                HttpClient httpc = new HttpClient();
                string data;
                string URI = "https://www.docshop.example/alipay_query_order";
                // The request body is a JSON object with the single field outTradeNo.
                string js = "{\"outTradeNo\":\"" + payInfo.outTradeNo + "\"}";

                int ret = httpc.Post(URI, js, out data);
                // A 404 ends polling for good, while -1 and any other status retry on the next
                // pass.
                if (404 == ret)
                    return;
                
                if (200 == ret)
                {
                    JObject jo = (JObject)JsonConvert.DeserializeObject(data);
                    // A missing status field converts to false, so the order counts as unpaid and
                    // polling continues.
                    if (Convert.ToBoolean(jo["status"]))
                    {
                        //重新查询用户信息
                        URI = "https://www.docshop.example/v1/user/" + UserManager.GetInstance().id.ToString();
                        ret = httpc.Get(URI, out data);
                        if (404 == ret)
                            return;

                        // These statuses restart the whole loop, so the order status is queried
                        // again before the user record is refetched.
                        if (200 != ret && 201 != ret && 403 != ret)
                            continue;

                        jo = (JObject)JsonConvert.DeserializeObject(data);
                        // If the body's ret is not 0, the loop continues polling.
                        if (0 == int.Parse(((object)jo["ret"]).ToString()))
                        {
                            UserManager userManager = UserManager.GetInstance();
                            userManager.id = int.Parse(((object)jo["data"]["id"]).ToString());
                            userManager.mobilephone = ((object)jo["data"]["mobilephone"]).ToString();
                            userManager.userType = int.Parse(((object)jo["data"]["user_type"]).ToString());
                            userManager.points = int.Parse(((object)jo["data"]["points"]).ToString());
                            userManager.expireTime = int.Parse(((object)jo["data"]["expire_time"]).ToString());
                            userManager.lastLoginIP = ((object)jo["data"]["last_login_ip"]).ToString();
                            userManager.lastLoginTime = int.Parse(((object)jo["data"]["last_login_time"]).ToString());
                            userManager.registerTime = int.Parse(((object)jo["data"]["register_time"]).ToString());
                            userManager.isVipAvailable = int.Parse(((object)jo["data"]["is_vip_available"]).ToString());

                            //更新UI
                            this.CallBackUIPayFinish();
                            // The thread ends after the single UI update.
                            return;
                        }
                    }
                }   
            }
        }

        public ZFBPayDialog(MainWindow mainWindow, PayInfo payInfo)
        {
            InitializeComponent();

            this.mainWindow = mainWindow;
            this.payInfo = payInfo;
            this.isExit = false;

            outTradeNo.Text = payInfo.outTradeNo;
            // The ".00" is literal text: a fee of 30 is shown as "30.00".
            fee.Text = string.Format("{0}.00", payInfo.fee);

            string ts = FunctionTools.random();
            Uri URI = new Uri(String.Format("https://www.docshop.example/alipay_qrcode?outTradeNo={0}&id={1}&fee={2}&productID={3}&ts={4}", payInfo.outTradeNo, payInfo.id, payInfo.fee, payInfo.productID, ts));
            ie.Navigate(URI);

            // The thread is a background thread so an open poll does not keep the application
            // running after exit.
            Thread thread = new Thread(PayStatusThread);
            thread.IsBackground = true;
            thread.Start();
        }

        delegate void UpdateUIPayFinishDelegate();
        public void CallBackUIPayFinish()
        {
            // Invoke blocks the poller until the update finishes. The update has to run on the
            // dispatcher because it touches WPF controls owned by the UI thread.
            this.Dispatcher.Invoke(new UpdateUIPayFinishDelegate(this.UpdateUIPayFinishAction));
        }

        //Updata UI
        public void UpdateUIPayFinishAction()
        {
            UserManager userManager = UserManager.GetInstance();

            if (userManager.loginType == "weixin")
                mainWindow.Account.Text = userManager.nickname;
            else
                mainWindow.Account.Text = userManager.mobilephone;

            // The same independent branches as in PayCallback. A combination none of them matches
            // leaves the controls unchanged, and the ordinary-member branch does not reset the
            // colour or onlineVip.
            if (userManager.userType == 0)
            {
                mainWindow.memberType.Text = "普通会员";
                mainWindow.vip.Visibility = System.Windows.Visibility.Visible;
                mainWindow.delayVip.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.expiredTimeLabel.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.expiredTime.Visibility = System.Windows.Visibility.Hidden;
            }

            if (userManager.userType == 1 && userManager.isVipAvailable == 0)
            {
                mainWindow.memberType.Text = "会员已过期";
                mainWindow.memberType.Foreground = System.Windows.Media.Brushes.Red;
                mainWindow.vip.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.delayVip.Visibility = System.Windows.Visibility.Visible;
                // The expiry time is epoch seconds added after converting the epoch to local time.
                // With a +8 hour offset, 3600 shows as 09:00 on the epoch day.
                DateTime dtTo = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                dtTo = dtTo.AddSeconds(userManager.expireTime);
                mainWindow.expiredTime.Text = dtTo.ToString();
                mainWindow.expiredTimeLabel.Visibility = System.Windows.Visibility.Visible;
                mainWindow.expiredTime.Visibility = System.Windows.Visibility.Visible;
            }

            if (userManager.userType == 1 && userManager.isVipAvailable == 1)
            {
                mainWindow.memberType.Text = "VIP会员";
                mainWindow.memberType.Foreground = System.Windows.Media.Brushes.Green;
                mainWindow.vip.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.delayVip.Visibility = System.Windows.Visibility.Visible;
                mainWindow.onlineVip.Visibility = System.Windows.Visibility.Hidden;
                DateTime dtTo = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                dtTo = dtTo.AddSeconds(userManager.expireTime);
                mainWindow.expiredTime.Text = dtTo.ToString();
                mainWindow.expiredTimeLabel.Visibility = System.Windows.Visibility.Visible;
                mainWindow.expiredTime.Visibility = System.Windows.Visibility.Visible;
            }

            if (userManager.userType == 2)
            {
                mainWindow.memberType.Text = "永久会员";
                mainWindow.memberType.Foreground = System.Windows.Media.Brushes.Green;
                mainWindow.vip.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.delayVip.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.onlineVip.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.expiredTimeLabel.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.expiredTime.Visibility = System.Windows.Visibility.Hidden;
            }

            // The success panel replaces the QR page only after the membership fields have been
            // redrawn.
            paySucess.Visibility = Visibility.Visible;
            ie.Visibility = Visibility.Hidden;
        }

        // 关闭对话框
        private void Btn_Closed_Click(object sender, RoutedEventArgs e)
        {
            // isExit is set before closing so the poller stops at its next loop check.
            isExit = true;
            this.Close();
        }

        // Window拖动移动窗口
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
            e.Handled = true;
        }
    }
}
