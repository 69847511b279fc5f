// Stand-in for Aspose.Pdf's conversions (Document.Save with a SaveFormat or SaveOptions): each page's text,
// line by line, into Word (OpenXml), Excel (NPOI), PowerPoint (OpenXml, see PptxSave.cs) or HTML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Aspose.Pdf.Text;
using DocumentFormat.OpenXml.Packaging;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Pdf
{
    public enum SaveFormat
    {
        Doc = 1,
        Html = 3,
        DocX = 6,
        Pptx = 14
    }

    public abstract class SaveOptions
    {
    }

    public class ExcelSaveOptions : SaveOptions
    {
        public enum ExcelFormat
        {
            XMLSpreadSheet2003 = 0,
            XLSX = 1
        }

        public ExcelFormat Format { get; set; } = ExcelFormat.XLSX;
    }

    public partial class Document
    {
        // 旧版二进制doc没有可用的开源写法: 写成Word能打开的docx内容
        public void Save(string outputFileName, SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Doc:
                case SaveFormat.DocX:
                    SaveDocx(outputFileName, TextAbsorber.PageLines(this));
                    break;
                case SaveFormat.Pptx:
                    SavePptx(outputFileName, TextAbsorber.PageLines(this));
                    break;
                case SaveFormat.Html:
                    SaveHtml(outputFileName, TextAbsorber.PageLines(this));
                    break;
                default:
                    throw new NotSupportedException("The Aspose stand-in cannot write " + format + ".");
            }
        }

        // Excel: 每页一个工作表, 每行文字一行; XMLSpreadSheet2003 写成 .xls (HSSF)
        public void Save(string outputFileName, SaveOptions options)
        {
            ExcelSaveOptions excel = options as ExcelSaveOptions;
            if (excel == null)
                throw new NotSupportedException("The Aspose stand-in cannot write " + options.GetType().Name + ".");

            List<string[]> pages = TextAbsorber.PageLines(this);
            IWorkbook workbook = excel.Format == ExcelSaveOptions.ExcelFormat.XLSX ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            for (int i = 0; i < pages.Count; i++)
            {
                ISheet sheet = workbook.CreateSheet("Sheet" + (i + 1));
                for (int row = 0; row < pages[i].Length; row++)
                    sheet.CreateRow(row).CreateCell(0).SetCellValue(pages[i][row]);
            }
            using (FileStream stream = File.Create(outputFileName))
                workbook.Write(stream);
            workbook.Close();
        }

        // Word: 每行文字一段, 页与页之间分页
        private static void SaveDocx(string path, List<string[]> pages)
        {
            W.Body body = new W.Body();
            for (int i = 0; i < pages.Count; i++)
            {
                if (i > 0)
                    body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                foreach (string line in pages[i])
                    body.Append(new W.Paragraph(new W.Run(new W.Text(line) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
            }
            using (WordprocessingDocument word = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                word.AddMainDocumentPart().Document = new W.Document(body);
        }

        // HTML: 每页一个div, 每行文字一段
        private static void SaveHtml(string path, List<string[]> pages)
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(path)) + "</title></head><body>");
            foreach (string[] lines in pages)
            {
                html.AppendLine("<div class=\"page\">");
                foreach (string line in lines)
                    html.AppendLine("<p>" + WebUtility.HtmlEncode(line) + "</p>");
                html.AppendLine("</div>");
            }
            html.AppendLine("</body></html>");
            File.WriteAllText(path, html.ToString());
        }
    }
}
