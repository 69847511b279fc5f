/*
 * Lets the user pick one of three fee and product pairs and a payment channel, then opens a modal
 * payment window for that channel. The constructor preselects fee 96 with product 108, channel 0,
 * and the user id from UserManager's shared instance. Each Checked handler overwrites fee,
 * productID or payType, so the last toggle wins. Btn_Goto_Pay_Click hands payInfo to WXPayDialog
 * for channel 0, or adds an outTradeNo and hands it to ZFBPayDialog otherwise.
 */
using NorneRio.Class;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Newtonsoft.Json;

using System.Windows.Forms;

namespace NorneRio.Views
{
    /// <summary>
    /// PayDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PayDialog : Window
    {
        MainWindow mainWindow;

        int payType;
        PayInfo payInfo;

        public PayDialog(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;

            payInfo = new PayInfo();

            // These defaults match the Fee03 handler and the WeChat channel, so paying without
            // toggling anything still sends a matching fee and product pair.
            payType = 0;
            payInfo.fee = 96;
            payInfo.productID = 108;

            payInfo.id = UserManager.GetInstance().id;
        }

        private void Btn_Closed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
            // Marks the press handled so it does not bubble further once the drag has run.
            e.Handled = true;
        }

        private void Btn_Pay_Fee01_Checked(object sender, RoutedEventArgs e)
        {
            payInfo.fee = 36;
            payInfo.productID = 105;
        }

        private void Btn_Pay_Fee02_Checked(object sender, RoutedEventArgs e)
        {
            payInfo.fee = 56;
            payInfo.productID = 106;
        }

        private void Btn_Pay_Fee03_Checked(object sender, RoutedEventArgs e)
        {
            payInfo.fee = 96;
            payInfo.productID = 108;
        }

        //选择微信支付
        private void Btn_Pay_Channel_WX_Checked(object sender, RoutedEventArgs e)
        {
            payType = 0;
        }

        //选择支付宝支付
        private void Btn_Pay_Channel_ZFB_Checked(object sender, RoutedEventArgs e)
        {
            payType = 1;
        }


        //前往支付
        private void Btn_Goto_Pay_Click(object sender, RoutedEventArgs e)
        {
            // This dialog's window becomes the owner, so the payment window opens centred over it.
            Window parentWindow = Window.GetWindow(this);
            if(payType == 0)
            {
                WXPayDialog wXPayDialog = new WXPayDialog(mainWindow, payInfo);

                wXPayDialog.Owner = parentWindow;
                wXPayDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wXPayDialog.ShowDialog();
            }
            else
            {
                // The order number is the 14-digit timestamp followed by six random digits, 20
                // characters in all.
                string dateTime = DateTime.Now.ToString("yyyyMMddHHmmss");

                Random random = new Random();
                // Next excludes its upper bound, so the value runs from 100000 to 999998 and
                // always has six digits.
                int radom = random.Next(100000, 999999);
                string randomID = radom.ToString();

                payInfo.outTradeNo = dateTime + randomID;

                ZFBPayDialog zFBPayDialog = new ZFBPayDialog(mainWindow, payInfo);
                zFBPayDialog.Owner = parentWindow;
                zFBPayDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                zFBPayDialog.ShowDialog();
            }
        }
    }
}
