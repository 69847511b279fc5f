using System;
using System.IO;
using System.Text;
using System.Threading;

using NorneRio.DataModel;
using NorneRio.Views;

using Aspose.Pdf;
using Aspose.Pdf.Text;

namespace NorneRio.Class
{
    /// <summary>
    /// Converts a page range of one PDF into the format named by docFormat, on a background thread.
    /// </summary>
    class PdfConvertFile
    {
        private PdfToFile parent;
        private UserFileInfo fileInfo;
        private String outputDir;
        private String docFormat;

        public void taskThreadFunc()
        {
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            String filename = fileInfo.fileName.Substring(0, fileInfo.fileName.LastIndexOf('.'));
            // The output keeps the base name with docFormat as extension, e.g. report.pdf with
            // docx gives report.docx in outputDir.
            String to = outputDir + @"\" + filename + "." + docFormat;

            //回调通知界面准备开始转换文件
            parent.CallBackUIConvertStart(fileInfo.seq);

            Document pdf = null, rangeDoc = null;
            try
            {
                Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(stream);

                pdf = new Document(fullpath);
                int start = fileInfo.startPage;
                int end = fileInfo.endPage;
                // Without VIP, at most three pages from start: start 5 and endPage 20 give pages 5
                // to 7, while endPage 6 gives 5 to 6.
                if (UserManager.GetInstance().isVipAvailable != 1)
                {
                    end = start + 2;
                    if (end > fileInfo.endPage)
                        end = fileInfo.endPage;
                }

                //所选页码范围复制为新文档再转换
                rangeDoc = new Document();
                for (int i = start; i <= end; i++)
                {
                    rangeDoc.Pages.Add(pdf.Pages[i]);
                }

                // docFormat is compared exactly, so it must be lower case and without a leading
                // dot.
                if ("doc" == docFormat)
                {
                    rangeDoc.Save(to, SaveFormat.Doc);
                }
                else if ("docx" == docFormat)
                {
                    rangeDoc.Save(to, SaveFormat.DocX);
                }
                else if ("xls" == docFormat)
                {
                    // The xls choice is written as XML Spreadsheet 2003 content under the .xls
                    // name.
                    rangeDoc.Save(to, new ExcelSaveOptions { Format = ExcelSaveOptions.ExcelFormat.XMLSpreadSheet2003 });
                }
                else if ("xlsx" == docFormat)
                {
                    rangeDoc.Save(to, new ExcelSaveOptions { Format = ExcelSaveOptions.ExcelFormat.XLSX });
                }
                else if ("ppt" == docFormat || "pptx" == docFormat)
                {
                    // Both ppt and pptx produce Pptx content; the file still takes the extension
                    // given in docFormat.
                    rangeDoc.Save(to, SaveFormat.Pptx);
                }
                else if ("html" == docFormat)
                {
                    rangeDoc.Save(to, SaveFormat.Html);
                }
                else if ("txt" == docFormat)
                {
                    TextAbsorber absorber = new TextAbsorber();
                    absorber.Visit(rangeDoc);
                    // The txt choice holds only the text extracted from the range, written as
                    // UTF-8.
                    File.WriteAllText(to, absorber.Text, Encoding.UTF8);
                }
                else
                {
                    // Unknown formats throw so they go through the same failure callback.
                    throw new NotSupportedException("不支持的格式: " + docFormat);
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
                rangeDoc?.Dispose();
                pdf?.Dispose();
            }

            Console.WriteLine("convert finish .");
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        public PdfConvertFile(PdfToFile parent, UserFileInfo fileInfo, String outputDir, String docFormat)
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
