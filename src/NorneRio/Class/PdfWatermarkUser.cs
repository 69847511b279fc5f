using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;

namespace NorneRio.Class
{
    /// <summary>
    /// Stamps the parent's watermark text on every page in the range; no VIP page limit applies
    /// here.
    /// </summary>
    class PdfWatermarkUser
    {
        private PdfWatermark parent;
        private UserFileInfo fileInfo;
        private String outputDir;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始添加水印
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                //水印文字（非VIP由界面设为默认水印）和位置：0居中 1左上 2右上 3左下 4右下
                TextStamp stamp = new TextStamp(parent.watermarkStr);
                // The font size is fixed at 24 for every position.
                stamp.TextState.FontSize = 24;
                stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;
                stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center;
                // Any pos other than 1 to 4 keeps the centered default set above.
                switch (parent.pos)
                {
                    case 1:
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        break;
                    case 2:
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        break;
                    case 3:
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        break;
                    case 4:
                        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        break;
                }

                //所选页码范围内每一页加上水印
                pdf = new Document(fullpath);
                for (int i = fileInfo.startPage; i <= fileInfo.endPage; i++)
                {
                    // The same stamp object is added to each page in the range.
                    pdf.Pages[i].AddStamp(stamp);
                }
                // The whole document is saved, and pages outside the range are left unchanged.
                pdf.Save(outputDir + @"\" + filename + "-水印.pdf");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面添加水印失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                return;
            }
            finally
            {
                pdf?.Dispose();
            }

            Console.WriteLine("watermark finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfWatermarkUser(PdfWatermark parent, UserFileInfo fileInfo, String outputDir)
        {
            this.parent = parent;
            this.fileInfo = fileInfo;
            this.outputDir = outputDir;

            Thread thread = new Thread(taskThreadFunc);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
