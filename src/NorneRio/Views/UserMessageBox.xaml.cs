using System;
using System.Windows;

namespace NorneRio.Views
{
    /// <summary>
    /// UserMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class UserMessageBox : Window
    {
        public UserMessageBox(String text)
        {
            InitializeComponent();
            message.Text = text;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
