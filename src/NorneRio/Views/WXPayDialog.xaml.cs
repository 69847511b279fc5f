/*
 * A window that hosts a browser control showing the payment page for payInfo. The page URL carries
 * id, fee, productID and a fresh ts token. A PayCallback bound to MainWindow is set as the page's
 * script object, so completion is reported by the page calling back into it; this dialog does no
 * polling of its own.
 */
using System;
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
    /// WXPayDialog.xaml 的交互逻辑
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class WXPayDialog : Window
    {
        private MainWindow mainWindow;
        private PayInfo payInfo;

        public WXPayDialog(MainWindow mainWindow, PayInfo payInfo)
        {
            InitializeComponent();

            this.mainWindow = mainWindow;
            this.payInfo = payInfo;

            string ts = FunctionTools.random();
            // The ts token makes each URL unique, so the browser does not serve a cached page.
            Uri URI = new Uri(String.Format("https://www.docshop.example/wxpay?id={0}&fee={1}&productID={2}&ts={3}", payInfo.id, payInfo.fee, payInfo.productID, ts));
            ie.Navigate(URI);
            PayCallback payCallback = new PayCallback(mainWindow);
            ie.ObjectForScripting = payCallback;
        }

        // 关闭对话框
        private void Btn_Closed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // Window拖动移动窗口
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
            // Marking the event handled stops it from bubbling further up the element tree.
            e.Handled = true;
        }
    }
}
