using System;
using System.Windows;
using System.Windows.Controls;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for Pdf2TxtType.xaml
    /// </summary>
    public partial class Pdf2TxtType : UserControl
    {
        private PdfToFile parent;

        public Pdf2TxtType(PdfToFile obj)
        {
            InitializeComponent();
            parent = obj;
        }

        private void PDF_Convert_TXT_Checked(Object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.docFormat = "txt";
        }
    }
}
