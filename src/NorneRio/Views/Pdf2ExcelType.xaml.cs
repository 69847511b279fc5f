/*
 * Lets the user choose an Excel output format. Each Checked handler writes "xls" or "xlsx" into
 * the docFormat field of the PdfToFile control passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for Pdf2ExcelType.xaml
    /// </summary>
    public partial class Pdf2ExcelType : UserControl
    {
        private PdfToFile parent;

        public Pdf2ExcelType(PdfToFile obj)
        {
            // The handlers test parent for null. A Checked event fired before the assignment
            // below, or a null obj, leaves docFormat unchanged.
            InitializeComponent();
            parent = obj;
        }

        private void PDF_Convert_Excel_XLS_Checked(Object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.docFormat = "xls";
        }

        private void PDF_Convert_Excel_XLSX_Checked(Object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.docFormat = "xlsx";
        }
    }
}
