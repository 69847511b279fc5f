using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;
using Aspose.Pdf.Optimization;

namespace NorneRio.Class
{
    /// <summary>
    /// Copies the chosen page range into a new document, recompresses its images and saves it with
    /// the -压缩 suffix.
    /// </summary>
    class PdfCompressFile
    {
        private PdfCompress parent;
        private UserFileInfo fileInfo;
        private String outputDir;
        private int quality;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始压缩文件
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null, compressDoc = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                //所选页码范围内的页面, 图片按质量quality重新压缩为JPEG
                pdf = new Document(fullpath);
                compressDoc = new Document();
                // Aspose page indices start at 1 and the range is inclusive, so startPage 2 and
                // endPage 4 copy three pages.
                for (int i = fileInfo.startPage; i <= fileInfo.endPage; i++)
                {
                    compressDoc.Pages.Add(pdf.Pages[i]);
                }
                OptimizationOptions options = new OptimizationOptions();
                options.ImageCompressionOptions.CompressImages = true;
                // quality is passed through unchanged as the image compression quality.
                options.ImageCompressionOptions.ImageQuality = quality;
                compressDoc.OptimizeResources(options);
                compressDoc.Save(outputDir + @"\" + filename + "-压缩.pdf");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面文件压缩失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                // Returning here skips the finish callback, so only the failure callback is sent.
                return;
            }
            finally
            {
                // The new document is disposed before the source document its pages came from.
                compressDoc?.Dispose();
                pdf?.Dispose();
            }

            Console.WriteLine("compress finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfCompressFile(PdfCompress parent, UserFileInfo fileInfo, String outputDir, int quality)
        {
            this.parent = parent;
            this.fileInfo = fileInfo;
            this.outputDir = outputDir;
            this.quality = quality;

            // Background thread, so an unfinished compression does not hold the process open.
            Thread thread = new Thread(taskThreadFunc);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
