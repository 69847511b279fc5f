/*
 * Acts as the menu of PDF tools. Each button handler empties the Grid received as obj and puts a
 * newly built tool view in its place. It passes that view the main window and the same Grid. The
 * handlers share only these two fields. Because every click builds a fresh view, a tool page keeps
 * nothing from an earlier visit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Aspose.Slides;
using Aspose.Cells;
using Aspose.Pdf;

namespace NorneRio.Views
{
    /// <summary>
    /// Interaction logic for PdfHome.xaml
    /// </summary>
    public partial class PdfHome : UserControl
    {
        private MainWindow mainWindow;
        private Grid mainTab;

        /// <summary>
        /// obj must be a Grid. The as cast yields null for anything else, and every click handler
        /// would then throw a NullReferenceException on mainTab.
        /// </summary>
        public PdfHome(MainWindow mainWindow, Object obj)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            mainTab = obj as Grid;
        }
        
        private void Btn_PDF_To_File_Page_Click(object sender, RoutedEventArgs e)
        {

            // Clearing first leaves exactly one view in the Grid. Without it, each new view would
            // be added on top of the old ones, and children without row or column settings overlap
            // in the same cell.
            mainTab.Children.Clear();

            // The new view gets the same Grid, so it can replace the Grid's contents itself.
            PdfToFile pageView = new PdfToFile(this.mainWindow, mainTab);
            mainTab.Children.Add(pageView);

        }

        private void Btn_File_To_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            // Same swap as above: clear the Grid, then add a new FileToPdf.
            FileToPdf pageView = new FileToPdf( this.mainWindow, mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_To_Image_Page_Click(object sender,RoutedEventArgs e)
        {
            mainTab.Children.Clear();
           
            PdfToImage pageView = new PdfToImage(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);

        }

        private void Btn_Image_To_PDF_Page_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            ImageToPdf pageView = new ImageToPdf(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Compress_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            PdfCompress pageView = new PdfCompress(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Merge_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            // A new PdfMerge is built here rather than reused, so any earlier merge state is gone.
            PdfMerge pageView = new PdfMerge(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Split_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            PdfSplit pageView = new PdfSplit(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Encrypt_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            PdfEncrypt pageView = new PdfEncrypt(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Decrypt_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            PdfDecrypt pageView = new PdfDecrypt(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Page_Extract_Click(object sender,RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            // Same pattern for page extraction, with a fresh PdfPageExtract each time.
            PdfPageExtract pageView = new PdfPageExtract(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Image_Extract_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            PdfImageExtract pageView = new PdfImageExtract(this.mainWindow,mainTab);
            mainTab.Children.Add(pageView);
        }

        private void Btn_PDF_Watermark_Click(object sender, RoutedEventArgs e)
        {
            mainTab.Children.Clear();

            PdfWatermark pageView = new PdfWatermark(this.mainWindow,mainTab);
            // The last of the tool buttons. It follows the same clear-then-add order as all the
            // others.
            mainTab.Children.Add(pageView);
        }
    }
}
