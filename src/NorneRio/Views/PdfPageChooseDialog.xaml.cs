using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorneRio.Class;
using NorneRio.DataModel;

namespace NorneRio.Views
{
    public partial class PdfPageChooseDialog : Window
    {
        public UserFileInfo fileInfo { get; set; }

        public PdfPageChooseDialog(UserFileInfo fileInfo)
        {
            InitializeComponent();
            this.fileInfo = fileInfo;
            this.totalPage.Text = fileInfo.pageCount.ToString();
            this.startPage.Text = fileInfo.startPage.ToString();
            this.endPage.Text = fileInfo.endPage.ToString();
        }

        private void Btn_Closed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.startPage.Text.Trim().Count() == 0 || this.endPage.Text.Trim().Count() == 0)
            {
                Window owner = Window.GetWindow(this);
                new UserMessageBox("选择页不能为空!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                return;
			}
            if(FunctionTools.IsNumeric(this.startPage.Text.Trim()) == false || FunctionTools.IsNumeric(this.endPage.Text.Trim()) == false)
			{
                Window owner = Window.GetWindow(this);
                new UserMessageBox("选择页必须为数字!") { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                return;
            }

            int startPage = Int32.Parse(this.startPage.Text);
            int endPage = Int32.Parse(this.endPage.Text);
            // An out-of-range start falls back to page 1 instead of the nearest bound, so 15 of 10
            // pages becomes 1.
            if(startPage < 1 || startPage > fileInfo.pageCount)
			{
                startPage = 1;
                this.startPage.Text = startPage.ToString();
            }
            // Runs after the start is corrected, so an end below the start becomes the last page
            // rather than the start: with 10 pages, start 7 and end 3 give 7 to 10.
            if(endPage < startPage || endPage > fileInfo.pageCount)
			{
                endPage = fileInfo.pageCount;
                this.endPage.Text = endPage.ToString();
            }
            // The caller's object is changed only here; Cancel and close leave it untouched.
            fileInfo.startPage = startPage;
            fileInfo.endPage = endPage;
            DialogResult = true;
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
