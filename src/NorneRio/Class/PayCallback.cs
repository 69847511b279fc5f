/*
 * Exposed to a hosted web page as its script object (WXPayDialog sets it as ObjectForScripting),
 * so the page can call paymentCompleted when a payment ends. That call fetches the current user's
 * record with a unique ts token, copies its fields into the UserManager singleton, and redraws
 * MainWindow's account name and membership controls. The membership display depends on userType
 * and isVipAvailable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorneRio.Class
{
    /// <summary>
    /// WebBrowser.ObjectForScripting only accepts COM-visible objects, so this attribute is
    /// required.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PayCallback
    {
        private MainWindow mainWindow;

        public PayCallback(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        public void paymentCompleted()
        {
            HttpClient httpc = new HttpClient();
            String data;

            String ts = FunctionTools.random();
            String URI = "https://www.docshop.example/v1/user/";
            // The user id becomes a path segment and the token becomes ts, for example user/42?ts=
            // followed by 20 digits, so each request URL differs.
            URI += String.Format("{0}?ts={1}", UserManager.GetInstance().id, ts);
            int ret = httpc.Get(URI, out data);

            // A 404 ends quietly. Any status not listed below, including -1 and 500, also falls
            // through the switch without changing anything.
            if (404 == ret)
                return;

            switch (ret)
            {
                case 200:
                case 201:
                // A 403 body is parsed like a success; the update happens only when the body's own
                // ret field is 0.
                case 403:
                    JObject jo = (JObject)JsonConvert.DeserializeObject(data);
                    // A missing key makes the indexer return null, and ToString then throws out of
                    // the method. Fields copied before that point stay updated.
                    if (0 == int.Parse(((object)jo["ret"]).ToString()))
                    {
                        UserManager userManager = UserManager.GetInstance();
                        userManager.id = int.Parse(((object)jo["data"]["id"]).ToString());
                        userManager.mobilephone = ((object)jo["data"]["mobilephone"]).ToString();
                        userManager.userType = int.Parse(((object)jo["data"]["user_type"]).ToString());
                        userManager.points = int.Parse(((object)jo["data"]["points"]).ToString());
                        // expireTime holds seconds since the Unix epoch, stored in an int.
                        userManager.expireTime = int.Parse(((object)jo["data"]["expire_time"]).ToString());
                        userManager.lastLoginIP = ((object)jo["data"]["last_login_ip"]).ToString();
                        userManager.lastLoginTime = int.Parse(((object)jo["data"]["last_login_time"]).ToString());
                        userManager.registerTime = int.Parse(((object)jo["data"]["register_time"]).ToString());
                        userManager.isVipAvailable = int.Parse(((object)jo["data"]["is_vip_available"]).ToString());

                        // A loginType of "weixin" shows the nickname; every other login type shows
                        // the phone number.
                        if (userManager.loginType == "weixin")
                            mainWindow.Account.Text = userManager.nickname;
                        else
                            mainWindow.Account.Text = userManager.mobilephone;

                        // The four checks are independent ifs. A combination none of them matches,
                        // such as userType 3, leaves the controls as they were. This branch does
                        // not reset memberType's colour or onlineVip, so those keep earlier
                        // values.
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
                            // The epoch is converted to local time before the seconds are added.
                            // For example, with a +8 hour offset, an expireTime of 3600 shows as
                            // 09:00 local on the epoch day.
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
                            // Only the VIP and permanent branches hide onlineVip.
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
                    }
                    break;
            }
        }
    }
}
