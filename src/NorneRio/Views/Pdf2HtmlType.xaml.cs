using System;
using System.Windows;
using System.Windows.Controls;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for Pdf2HtmlType.xaml
    /// </summary>
    public partial class Pdf2HtmlType : UserControl
    {
        private PdfToFile parent;

        public Pdf2HtmlType(PdfToFile obj)
        {
            InitializeComponent();
            parent = obj;
        }

        private void PDF_Convert_HTML_Checked(Object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.docFormat = "html";
        }
    }
}
