using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;

namespace NorneRio.Class
{
    /// <summary>
    /// Converts one image file into a one-page PDF on its own background thread and reports start,
    /// failure or finish to the parent by seq.
    /// </summary>
    class ImageConvertPdf
    {
        private ImageToPdf parent;
        private UserFileInfo fileInfo;
        private String outputDir;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            // The file name must contain a dot; only the last extension is dropped, e.g.
            // scan.v2.png gives scan.v2.
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始转换图片
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null;
            try
            {
                // The license is applied from the embedded resource on every task, before any
                // document is built.
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                //一张图片转换为一页PDF（非VIP只转前2张由界面限制）
                pdf = new Document();
                Aspose.Pdf.Image image = new Aspose.Pdf.Image();
                image.File = fullpath;
                pdf.Pages.Add().Paragraphs.Add(image);
                pdf.Save(outputDir + @"\" + filename + ".pdf");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面图片转换失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                // Returning here skips the finish callback, so the parent gets either failed or
                // finished, never both.
                return;
            }
            finally
            {
                pdf?.Dispose();
            }

            Console.WriteLine("convert finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public ImageConvertPdf(ImageToPdf parent, UserFileInfo fileInfo, String outputDir)
        {
            this.parent = parent;
            this.fileInfo = fileInfo;
            this.outputDir = outputDir;

            // A background thread does not keep the process alive once the windows close.
            Thread thread = new Thread(taskThreadFunc);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
