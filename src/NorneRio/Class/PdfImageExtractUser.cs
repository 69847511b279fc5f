using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;

namespace NorneRio.Class
{
    /// <summary>
    /// Saves every image held in the resources of each page in the range as a separate file.
    /// </summary>
    class PdfImageExtractUser
    {
        private PdfImageExtract parent;
        private UserFileInfo fileInfo;
        private String outputDir;
        private String docFormat;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始提取图片
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                int start = fileInfo.startPage;
                int end = fileInfo.endPage;
                // Without VIP, at most three pages from start: start 4 and endPage 5 give pages 4
                // and 5.
                if (UserManager.GetInstance().isVipAvailable != 1)
                {
                    end = start + 2;
                    if (end > fileInfo.endPage)
                        end = fileInfo.endPage;
                }

                // PNG is the default, so any docFormat other than jpg or bmp is saved as PNG but
                // still takes docFormat as its extension.
                ImageFormat format = ImageFormat.Png;
                if ("jpg" == docFormat)
                    format = ImageFormat.Jpeg;
                else if ("bmp" == docFormat)
                    format = ImageFormat.Bmp;

                //每页的每张图片保存为: 文件名-页码-序号.格式
                pdf = new Document(fullpath);
                for (int i = start; i <= end; i++)
                {
                    XImageCollection images = pdf.Pages[i].Resources.Images;
                    // The image collection starts at 1, so j runs from 1 to Count; a page with no
                    // images writes nothing.
                    for (int j = 1; j <= images.Count; j++)
                    {
                        // For example, the second image on page 3 of doc.pdf becomes doc-3-2.jpg.
                        using (FileStream imageStream = new FileStream(outputDir + @"\" + filename + "-" + i + "-" + j + "." + docFormat, FileMode.Create))
                        {
                            images[j].Save(imageStream, format);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面图片提取失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                return;
            }
            finally
            {
                pdf?.Dispose();
            }

            Console.WriteLine("extract finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfImageExtractUser(PdfImageExtract parent, UserFileInfo fileInfo, String outputDir, String docFormat)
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
