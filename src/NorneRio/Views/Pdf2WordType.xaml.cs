/*
 * Lets the user choose a Word output format. Each Checked handler writes "doc" or "docx" into the
 * docFormat field of the PdfToFile control given at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for Pdf2WordType.xaml
    /// </summary>
    public partial class Pdf2WordType : UserControl
    {
        private PdfToFile parent;

        public Pdf2WordType(PdfToFile obj)
        {
            // A Checked event raised before parent is set, or a null obj, is ignored by the
            // handlers' null checks, so docFormat stays as it was.
            InitializeComponent();
            parent = obj;
        }

        private void PDF_Convert_Word_DOC_Checked(Object sender, RoutedEventArgs e)
        {
            if ( parent != null )
                parent.docFormat = "doc";
        }

        private void PDF_Convert_Word_DOCX_Checked(Object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.docFormat = "docx";
        }
    }
}
