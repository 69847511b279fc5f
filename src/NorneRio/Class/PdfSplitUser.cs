using System;
using System.IO;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;

namespace NorneRio.Class
{
    class PdfSplitUser
    {
        private PdfSplit parent;
        private UserFileInfo fileInfo;
        private String outputDir;
        private int splitNumber;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));

            //回调通知界面准备开始拆分文件
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                //所选页码范围内每splitNumber页拆分为一个文件
                pdf = new Document(fullpath);
                int part = 1;
                // splitNumber must be at least 1; with 0, start never advances and the loop never
                // ends.
                for (int start = fileInfo.startPage; start <= fileInfo.endPage; start += splitNumber)
                {
                    // Each part is saved and disposed before the next part is built.
                    using (Document partDoc = new Document())
                    {
                        // Example: pages 1 to 7 with splitNumber 3 give parts 1 to 3, 4 to 6 and 7
                        // alone, numbered 1, 2 and 3.
                        for (int i = start; i < start + splitNumber && i <= fileInfo.endPage; i++)
                        {
                            partDoc.Pages.Add(pdf.Pages[i]);
                        }
                        // Output names are base-拆分N.pdf, where N counts parts from 1.
                        partDoc.Save(outputDir + @"\" + filename + "-拆分" + part + ".pdf");
                    }
                    part++;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面文件拆分失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                return;
            }
            finally
            {
                pdf?.Dispose();
            }

            Console.WriteLine("split finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfSplitUser(PdfSplit parent, UserFileInfo fileInfo, String outputDir, int splitNumber)
        {
            this.parent = parent;
            this.fileInfo = fileInfo;
            this.outputDir = outputDir;
            this.splitNumber = splitNumber;

            Thread thread = new Thread(taskThreadFunc);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
