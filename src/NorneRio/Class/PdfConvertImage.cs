using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;
using Aspose.Pdf.Devices;

namespace NorneRio.Class
{
    /// <summary>
    /// Renders each page in the range to its own image file at 150 DPI.
    /// </summary>
    class PdfConvertImage
    {
        private PdfToImage parent;
        private UserFileInfo fileInfo;
        private String outputDir;
        private String docFormat;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始转换文件
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                int start = fileInfo.startPage;
                int end = fileInfo.endPage;
                // Without VIP, at most three pages from start, capped at endPage.
                if (UserManager.GetInstance().isVipAvailable != 1)
                {
                    end = start + 2;
                    if (end > fileInfo.endPage)
                        end = fileInfo.endPage;
                }

                //每页转换为一张图片: 文件名-页码.格式
                pdf = new Document(fullpath);
                Resolution resolution = new Resolution(150);
                PageDevice device = null;
                // device stays null for tiff, which gets its own device inside the loop; any
                // unlisted format fails on the first page.
                if ("png" == docFormat)
                    device = new PngDevice(resolution);
                else if ("jpg" == docFormat)
                    device = new JpegDevice(resolution);
                else if ("bmp" == docFormat)
                    device = new BmpDevice(resolution);
                else if ("gif" == docFormat)
                    device = new GifDevice(resolution);
                else if ("emf" == docFormat)
                    device = new EmfDevice(resolution);

                for (int i = start; i <= end; i++)
                {
                    // Files are named base-page.format, e.g. doc-3.png; FileMode.Create overwrites
                    // an existing file.
                    using (FileStream imageStream = new FileStream(outputDir + @"\" + filename + "-" + i + "." + docFormat, FileMode.Create))
                    {
                        if ("tiff" == docFormat)
                            new TiffDevice(resolution).Process(pdf, i, i, imageStream);
                        else
                            device.Process(pdf.Pages[i], imageStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面文件转换失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                return;
            }
            finally
            {
                pdf?.Dispose();
            }

            Console.WriteLine("convert finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfConvertImage(PdfToImage parent, UserFileInfo fileInfo, String outputDir, String docFormat)
        {
            this.parent = parent;
            this.fileInfo = fileInfo;
            this.outputDir = outputDir;
            this.docFormat = docFormat;

            Thread thread = new Thread(taskThreadFunc);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
