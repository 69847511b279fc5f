/*
 * Shows a message in a modal window and reports the user's choice as DialogResult: true for OK,
 * false for Cancel.
 */
using System;
using System.Windows;

using System.Windows.Controls;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for UserConfirmBox.xaml
    /// </summary>
    public partial class UserConfirmBox : Window
    {
        public UserConfirmBox(String text)
        {
            InitializeComponent();
            message.Text = text;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {

            // ShowDialog returns this value to the caller. Setting DialogResult is only allowed
            // when the window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
