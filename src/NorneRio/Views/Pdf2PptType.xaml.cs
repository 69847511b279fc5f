/*
 * Lets the user choose PowerPoint output for a PDF conversion. Each radio handler writes "ppt" or
 * "pptx" into the owning PdfToFile's docFormat field.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for Pdf2PptType.xaml
    /// </summary>
    public partial class Pdf2PptType : UserControl
    {
        private PdfToFile parent;

        public Pdf2PptType(PdfToFile obj)
        {
            InitializeComponent();
            parent = obj;
        }

        /// <summary>
        /// The null check covers Checked events raised while InitializeComponent runs, which is
        /// before the constructor stores parent.
        /// </summary>
        private void PDF_Convert_PPT_PPT_Checked(Object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.docFormat = "ppt";
        }

        private void PDF_Convert_PPT_PPTX_Checked(Object sender, RoutedEventArgs e)
        {
            if ( parent != null )
                parent.docFormat = "pptx";
        }
    }
}
