using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using NorneRio.Class;
using NorneRio.Views;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NorneRio.Tests
{
    public class ConvertFileTests
    {
        [Theory]
        [InlineData("doc")]
        [InlineData("xlsx")]
        [InlineData("ppt")]
        [InlineData("txt")]
        [InlineData("html")]
        public void ConvertWritesTheRangesTextInTheChosenFormat(string format)
        {
            // GetInstance gives one shared instance, so finally resets the flag to 0 even if the
            // assertion throws; the free-user tests need 0.
            UserManager.GetInstance().isVipAvailable = 1;
            try
            {
                Assert.Equal(new[] { "Page 2", "Page 3", "Page 4" }, ConvertedLines(format, 2, 4));
            }
            finally
            {
                UserManager.GetInstance().isVipAvailable = 0;
            }
        }

        [Fact]
        public void FreeUserGetsOnlyTheFirstThreePagesOfTheRange()
        {
            // Range 1..4 is four pages; with the flag at 0 only pages 1 to 3 are written.
            Assert.Equal(new[] { "Page 1", "Page 2", "Page 3" }, ConvertedLines("txt", 1, 4));
        }

        // Converts pages startPage..endPage of a four-page PDF ("Page N" on page N); the text lines of the one file written.
        private static string[] ConvertedLines(string format, int startPage, int endPage)
        {
            using WorkDir dir = new WorkDir();
            TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(4));
            PdfToFile view = new PdfToFile();

            new PdfConvertFile(view, dir.File("report.pdf", startPage, endPage), dir.OutputDir, format);

            Assert.True(view.WaitEnd());
            string output = Assert.Single(dir.Outputs());
            Assert.EndsWith("report." + format, output);
            return Lines(output, format);
        }

        // The text lines of the file, read back in order.
        private static string[] Lines(string path, string format)
        {
            switch (format)
            {
                // The .doc is opened as Open XML, so it must hold docx content; likewise the .ppt
                // below.
                case "doc":
                    using (WordprocessingDocument word = WordprocessingDocument.Open(path, false))
                        return word.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Select(p => p.InnerText).Where(t => t != "").ToArray();
                case "xlsx":
                    using (FileStream stream = File.OpenRead(path))
                    {
                        XSSFWorkbook workbook = new XSSFWorkbook(stream);
                        // Column A of each row, sheet by sheet; a row with no first cell throws
                        // here.
                        return Enumerable.Range(0, workbook.NumberOfSheets)
                            .SelectMany(i => workbook.GetSheetAt(i).Cast<IRow>().Select(row => row.GetCell(0).StringCellValue)).ToArray();
                    }
                case "ppt":
                    using (PresentationDocument pptx = PresentationDocument.Open(path, false))
                    {
                        PresentationPart part = pptx.PresentationPart;
                        // Slides in SlideIdList order.
                        return part.Presentation.SlideIdList.Elements<P.SlideId>()
                            .SelectMany(id => ((SlidePart)part.GetPartById(id.RelationshipId)).Slide.Descendants<A.Paragraph>().Select(p => p.InnerText)).ToArray();
                    }
                case "html":
                    // One line per <p>; since . skips newlines, a paragraph spanning lines is not
                    // matched.
                    return Regex.Matches(File.ReadAllText(path), "<p>(.*?)</p>").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
                default:
                    return File.ReadAllLines(path).Where(l => l != "").ToArray();
            }
        }
    }
}
