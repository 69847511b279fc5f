using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;

namespace NorneRio.Class
{
    /// <summary>
    /// Copies the chosen pages, in order, into one new PDF with the -提取 suffix.
    /// </summary>
    class PdfPageExtractUser
    {
        private PdfPageExtract parent;
        private UserFileInfo fileInfo;
        private String outputDir;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始提取页面
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null, extractDoc = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                //非VIP只能提取所选范围的前三页
                int start = fileInfo.startPage;
                // Example: start 4 and endPage 10 give pages 4 to 6; endPage 5 gives pages 4 and
                // 5.
                int end = fileInfo.endPage;
                if (UserManager.GetInstance().isVipAvailable != 1)
                {
                    end = start + 2;
                    if (end > fileInfo.endPage)
                        end = fileInfo.endPage;
                }

                pdf = new Document(fullpath);
                extractDoc = new Document();
                for (int i = start; i <= end; i++)
                {
                    // Pages are appended in order, so output page 1 is source page start.
                    extractDoc.Pages.Add(pdf.Pages[i]);
                }
                extractDoc.Save(outputDir + @"\" + filename + "-提取.pdf");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面提取页面失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                return;
            }
            finally
            {
                // The extracted document is disposed before the source document its pages came
                // from.
                extractDoc?.Dispose();
                pdf?.Dispose();
            }

            Console.WriteLine("extract finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfPageExtractUser(PdfPageExtract parent, UserFileInfo fileInfo, String outputDir)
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
