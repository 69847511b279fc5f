using System.IO;
using System.Linq;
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
    public class FileConvertTests
    {
        // A docx with the texts on pages of their own, parted by Word page breaks.
        static void Docx(string path, string[] pageTexts)
        {
            using WordprocessingDocument word = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            W.Body body = new W.Body();
            foreach (string text in pageTexts)
            {
                W.Run run = new W.Run(new W.Text(text));
                // Every text but the first starts with a page break, so page N holds text N and no
                // empty page comes first.
                if (body.HasChildren)
                    run.PrependChild(new W.Break { Type = W.BreakValues.Page });
                body.Append(new W.Paragraph(run));
            }
            word.AddMainDocumentPart().Document = new W.Document(body);
        }

        // The least pptx that holds slides in order: presentation part, slide parts, a text shape each.
        static void Pptx(string path, params string[] slideTexts)
        {
            using PresentationDocument pptx = PresentationDocument.Create(path, DocumentFormat.OpenXml.PresentationDocumentType.Presentation);
            PresentationPart part = pptx.AddPresentationPart();
            P.SlideIdList ids = new P.SlideIdList();
            part.Presentation = new P.Presentation(ids);
            foreach (string text in slideTexts)
            {
                SlidePart slide = part.AddNewPart<SlidePart>();
                slide.Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(
                    new P.Shape(new P.TextBody(new A.Paragraph(new A.Run(new A.Text(text))))))));
                // Slide ids must be 256 or more: 256, 257, 258 for three slides, since Count()
                // counts the ids already appended.
                ids.Append(new P.SlideId { Id = (uint)(256 + ids.Count()), RelationshipId = part.GetIdOfPart(slide) });
            }
        }

        static string[] Convert(WorkDir dir, string fileName, int startPage, int endPage)
        {
            FileToPdf view = new FileToPdf();
            new FileConvertPdf(view, dir.File(fileName, startPage, endPage), dir.OutputDir, "word");
            Assert.True(view.WaitEnd());
            return TestFiles.Texts(dir.Outputs().Single());
        }

        [Fact]
        public void WordGivesAVipUserEveryPage()
        {
            using WorkDir dir = new WorkDir();
            Docx(dir.Input("report.docx"), TestFiles.PageTexts(5));
            // Shared flag; reset in finally so later tests see a free user.
            UserManager.GetInstance().isVipAvailable = 1;
            try
            {
                Assert.Equal(TestFiles.PageTexts(5), Convert(dir, "report.docx", 1, 5));
            }
            finally
            {
                UserManager.GetInstance().isVipAvailable = 0;
            }
        }

        [Fact]
        public void WordGivesAFreeUserThreePagesFromTheStart()
        {
            using WorkDir dir = new WorkDir();
            Docx(dir.Input("report.docx"), TestFiles.PageTexts(5));

            // A free user gets the first three pages of the range, 2 to 4; page 5 is left out.
            string[] pages = Convert(dir, "report.docx", 2, 5);

            Assert.Equal(new[] { "Page 2", "Page 3", "Page 4" }, pages);
        }

        [Fact]
        public void ExcelGivesAPagePerSheetWithItsCellValues()
        {
            using WorkDir dir = new WorkDir();
            XSSFWorkbook book = new XSSFWorkbook();
            IRow fruit = book.CreateSheet("Fruit").CreateRow(0);
            fruit.CreateCell(0).SetCellValue("Apple");
            fruit.CreateCell(1).SetCellValue(3.5);
            // The second sheet's only cell is at row 3, column B, away from A1, and must still
            // appear.
            book.CreateSheet("Stock").CreateRow(2).CreateCell(1).SetCellValue("Pear");
            using (FileStream file = File.Create(dir.Input("prices.xlsx")))
                book.Write(file);

            string[] pages = Convert(dir, "prices.xlsx", 1, 2);

            // One page per sheet; the number 3.5 must come out as the text "3.5".
            Assert.Equal(2, pages.Length);
            Assert.Contains("Apple", pages[0]);
            Assert.Contains("3.5", pages[0]);
            Assert.Contains("Pear", pages[1]);
        }

        [Fact]
        public void PowerPointGivesAPagePerSlide()
        {
            using WorkDir dir = new WorkDir();
            Pptx(dir.Input("talk.pptx"), "Welcome", "Plans", "Thanks");

            string[] pages = Convert(dir, "talk.pptx", 1, 3);

            Assert.Equal(new[] { "Welcome", "Plans", "Thanks" }, pages);
        }

        [Fact]
        public void AMissingFileFails()
        {
            using WorkDir dir = new WorkDir();
            FileToPdf view = new FileToPdf();

            new FileConvertPdf(view, dir.File("missing.docx", 1, 1), dir.OutputDir, "word");

            // The input never exists: the run must fail and write nothing.
            Assert.False(view.WaitEnd());
            Assert.Empty(dir.Outputs());
        }
    }
}
