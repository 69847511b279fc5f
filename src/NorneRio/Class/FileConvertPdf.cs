/*
 * Converts one user file to PDF on its own background thread, which the constructor starts as soon
 * as it has stored the owning FileToPdf, the file info and the output folder. The worker picks a
 * branch from the lowercased extension. Each branch loads an Aspose license from an embedded
 * resource, copies the requested page, sheet or slide range into a new document, and saves it as
 * the same base name with a .pdf extension in outputDir. Progress reaches the UI only through the
 * parent's start, failed and finish callbacks, each keyed by fileInfo.seq. If the name parses,
 * start is called first, followed by one of failed or finish. Any extension other than the six
 * handled skips every branch and still reports finish without writing a file.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

using NorneRio.DataModel;
using NorneRio.Views;

using SynoRio.DRS.Business.Web.report;
using Aspose.Words;
using Aspose.Words.Layout;
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Slides.Export;

namespace NorneRio.Class
{
    class FileConvertPdf
    {
        /// <summary>
        /// Receives the start, failed and finish notifications; they are called on the worker
        /// thread, not the UI thread.
        /// </summary>
        private FileToPdf parent;
        private string outputDir;
        private string docFormat;
        private UserFileInfo fileInfo;

        public void taskThreadFunc()
        {
            // The path is joined with a single backslash, so filePath is expected without a
            // trailing separator: "C:\in" plus "a.docx" gives "C:\in\a.docx".
            String fullpath = fileInfo.filePath + @"\" + fileInfo.fileName;
            // The name is split at the last dot, so "report.v2.docx" gives base "report.v2" and
            // format "docx". With no dot, pos is -1 and Substring(0, -1) throws before the try, so
            // no callback fires at all.
            int pos = fileInfo.fileName.LastIndexOf('.');
            String filename = fileInfo.fileName.Substring(0, pos);
            String format = fileInfo.fileName.Substring(pos + 1);
            format = format.ToLower();
            String to = filename + @".pdf";

            //回调通知界面准备开始转换文件
            parent.CallBackUIConvertStart(fileInfo.seq);

            // These are declared outside the try so the finally block can dispose whichever of
            // them were created; the null-conditional calls skip the ones that were not.
            Workbook wkb = null, Workbook_New = null;
            Presentation pptPre = null, pptPresentation = null;
            try
            {
                // All three branches follow the same order: license, then range copy, then save.
                // The license must come first because it is set before any Aspose object is built.
                if ("doc" == format || "docx" == format)
                {
                    // Each product (Words, Cells, Slides) takes its own License object, so the
                    // same embedded resource is opened again in every branch.
                    Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                    Aspose.Words.License license = new Aspose.Words.License();
                    license.SetLicense(stream);

                    // Word类转换为PDF
                    Document wordDoc = new Document();
                    // A new Document starts with a default section; removing it means the PDF
                    // contains only the appended pages, with no leading blank page.
                    wordDoc.RemoveAllChildren();
                    // LayoutCollector paginates the source so the splitter can hand back each
                    // rendered page as its own Document for appending.
                    DocumentPageSplitter splitter = new DocumentPageSplitter(new LayoutCollector(new Document(fullpath)));
                    int start = fileInfo.startPage;
                    int end = fileInfo.endPage;
                    // Without an available VIP state (isVipAvailable other than 1), the range is
                    // capped at three pages. For example, start 4 and end 10 becomes 4 to 6, while
                    // start 4 and end 5 stays 4 to 5 because of the second check.
                    if (UserManager.GetInstance().isVipAvailable != 1)
                    {
                        end = start + 2;
                        if (end > fileInfo.endPage)
                            end = fileInfo.endPage;
                    }

                    // The bounds are inclusive; if start is greater than end, the loop body never
                    // runs.
                    for (int i = start; i <= end; i++)
                    {
                        // KeepSourceFormatting keeps each page's own styles instead of remapping
                        // them onto the empty target's styles.
                        wordDoc.AppendDocument(splitter.GetDocumentOfPage(i), ImportFormatMode.KeepSourceFormatting);
                    }
                    wordDoc.Save(outputDir + @"\" + to, Aspose.Words.SaveFormat.Pdf);
                }
                else if ("xls" == format || "xlsx" == format)
                {
                    Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                    Aspose.Cells.License license = new Aspose.Cells.License();
                    license.SetLicense(stream);

                    //Excle转换为PDF
                    //加载你的excel工作簿，通常有.xls/.xlsx格式
                    wkb = new Workbook(fullpath);
                    //保存为pdf
                    WorksheetCollection sheets = wkb.Worksheets;

                    // A new Workbook comes with one default sheet, which is removed so the output
                    // holds only the copied sheets.
                    Workbook_New = new Workbook();
                    Workbook_New.Worksheets.RemoveAt(0);

                    // Here the "pages" are worksheets, numbered from 1: sheet i is read from
                    // sheets[i - 1], so a startPage of 0 or an endPage beyond the sheet count
                    // throws and is reported as a failure.
                    int start = fileInfo.startPage;
                    int end = fileInfo.endPage;
                    // Same three-item cap as the Word branch.
                    if (UserManager.GetInstance().isVipAvailable != 1)
                    {
                        end = start + 2;
                        if (end > fileInfo.endPage)
                            end = fileInfo.endPage;
                    }

                    // n is the insertion index, so copied sheets keep their source order in the
                    // new workbook.
                    int n = 0;
                    for (int i = start; i <= end; i++)
                    {
                        Worksheet oldSheet = sheets[i - 1];
                        //Clone Sheet  
                        Worksheet newSheet = Workbook_New.Worksheets.Insert(n, SheetType.Worksheet);
                        newSheet.Name = oldSheet.Name;

                        // MaxDisplayRange covers the displayed cells. The target range starts at
                        // the same first row and column, so cell positions in the PDF match the
                        // source sheet.
                        Aspose.Cells.Range range = oldSheet.Cells.MaxDisplayRange;
                        Aspose.Cells.Range copyRange = newSheet.Cells.CreateRange(range.FirstRow, range.FirstColumn, range.RowCount, range.ColumnCount);
                        PasteOptions options = new PasteOptions();
                        options.PasteType = PasteType.All;
                        copyRange.Copy(range, options);
                        n++;
                    }

                    Workbook_New.Save(outputDir + @"\" + to, Aspose.Cells.SaveFormat.Pdf);
                    stream?.Dispose();
                }
                else if ("ppt" == format || "pptx" == format)
                {
                    Stream stream = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("NorneRio.License.key.lic");
                    Aspose.Slides.License license = new Aspose.Slides.License();
                    license.SetLicense(stream);

                    //复制源文件
                    pptPre = new Presentation(fullpath);
                    // A new Presentation starts with one empty slide; it is removed on the next
                    // line so only the cloned slides remain.
                    pptPresentation = new Presentation();
                    pptPresentation.Slides.RemoveAt(0);

                    int start = fileInfo.startPage;
                    int end = fileInfo.endPage;
                    // Same three-item cap as the other branches.
                    if (UserManager.GetInstance().isVipAvailable != 1)
                    {
                        end = start + 2;
                        if (end > fileInfo.endPage)
                            end = fileInfo.endPage;
                    }

                    for (int i = start; i <= end; i++)
                    {
                        // Slides are numbered from 1, and AddClone appends to the end, so the
                        // output keeps the source slide order.
                        pptPresentation.Slides.AddClone(pptPre.Slides[i - 1]);
                    }
                    pptPresentation.Save(outputDir + @"\" + to, Aspose.Slides.Export.SaveFormat.Pdf);
                    stream?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures from loading, copying or saving in any branch all land here. The return
                // skips the finish callback, but the finally block still runs.
                Console.WriteLine("Exception: " + ex.Message + " , fullPath: " + fullpath);

                //回调通知界面文件转换失败
                parent.CallBackUIConvertFailed(fileInfo.seq);

                return;
            }
            finally
            {
                // This runs on success, on failure and on the early return, releasing the Aspose
                // documents held by the Excel and PowerPoint branches.
                wkb?.Dispose();
                Workbook_New?.Dispose();
                pptPre?.Dispose();
                pptPresentation?.Dispose();
            }
            
            Console.WriteLine("convert finish .");
            // This is reached only when no exception occurred, including the case where no branch
            // matched the extension.
            parent.CallBackUIConvertFinsh(fileInfo.seq);
        }

        /// <summary>
        /// The fields are assigned before Thread.Start, so the worker sees them set. The caller
        /// gets no handle to the thread. Because IsBackground is true, the thread does not keep the
        /// process alive on exit.
        /// </summary>
        public FileConvertPdf(FileToPdf parent, UserFileInfo fileInfo, String outputDir, String docFormat)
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
