using System.Windows;
using System.Windows.Controls;


namespace NorneRio.Views
{
    public partial class VipCancelBox : Window
    {
        public VipCancelBox(string text)
        {
            this.InitializeComponent();

            this.message.Text = text;
        }

        private void Vip_Button_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true only for the VIP button; setting DialogResult throws unless
            // the window was opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
