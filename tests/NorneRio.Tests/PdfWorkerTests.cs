using System;
using System.IO;
using System.Linq;
using NorneRio.Class;
using NorneRio.Views;
using SkiaSharp;
using Xunit;

namespace NorneRio.Tests
{
    public class PdfWorkerTests
    {
        [Fact]
        public void SplitWritesOnePdfPerSplitNumberPagesOfTheRange()
        {
            using WorkDir dir = new WorkDir();
            TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(12));
            PdfSplit view = new PdfSplit();

            // Range 2..12 is 11 pages; parts of 5 give 2-6, 7-11 and 12, so three files, the last
            // with one page. The flag is 0 here, so splitting is not cut to three pages.
            new PdfSplitUser(view, dir.File("report.pdf", 2, 12), dir.OutputDir, 5);

            Assert.True(view.WaitEnd());
            string[] parts = dir.Outputs();
            Assert.Equal(3, parts.Length);
            Assert.Equal(new[] { "Page 2", "Page 3", "Page 4", "Page 5", "Page 6" }, TestFiles.Texts(parts[0]));
            Assert.Single(TestFiles.Texts(parts[2]));
        }

        [Fact]
        public void ExtractWritesTheWholeRangeForVip()
        {
            UserManager.GetInstance().isVipAvailable = 1;
            try
            {
                using WorkDir dir = new WorkDir();
                TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(8));
                PdfPageExtract view = new PdfPageExtract();

                new PdfPageExtractUser(view, dir.File("report.pdf", 3, 7), dir.OutputDir);

                Assert.True(view.WaitEnd());
                Assert.Equal(dir.OutputDir + "\\report-提取.pdf", dir.Outputs().Single());
                Assert.Equal(new[] { "Page 3", "Page 4", "Page 5", "Page 6", "Page 7" }, TestFiles.Texts(dir.Outputs()[0]));
            }
            finally
            {
                UserManager.GetInstance().isVipAvailable = 0;
            }
        }

        [Fact]
        public void ExtractGivesFreeUsersTheFirstThreePagesOfTheRange()
        {
            using WorkDir dir = new WorkDir();
            TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(8));
            PdfPageExtract view = new PdfPageExtract();

            // Flag at 0: range 3..7 gives only pages 3 to 5.
            new PdfPageExtractUser(view, dir.File("report.pdf", 3, 7), dir.OutputDir);

            Assert.True(view.WaitEnd());
            Assert.Equal(new[] { "Page 3", "Page 4", "Page 5" }, TestFiles.Texts(dir.Outputs().Single()));
        }

        [Fact]
        public void EncryptedOutputNeedsThePasswordAndDecryptedOutputDoesNot()
        {
            using WorkDir dir = new WorkDir();
            TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(2));
            PdfEncrypt encryptView = new PdfEncrypt();

            new PdfEncryptUser(encryptView, dir.File("report.pdf", 1, 2), dir.OutputDir, "0000");

            Assert.True(encryptView.WaitEnd());
            string encrypted = dir.Outputs().Single();
            Assert.Equal(dir.OutputDir + "\\report-加密.pdf", encrypted);
            // Without the password the file must not open at all; with "0000" every page's text
            // comes back.
            Assert.Throws<Aspose.Pdf.InvalidPasswordException>(() => new Aspose.Pdf.Document(encrypted));
            Assert.Equal(TestFiles.PageTexts(2), TestFiles.Texts(encrypted, "0000"));

            // The encrypted output becomes a new input, so the decrypted file is named after
            // locked.pdf.
            File.Copy(encrypted, dir.Input("locked.pdf"));
            PdfDecrypt decryptView = new PdfDecrypt();
            new PdfDecryptUser(decryptView, dir.File("locked.pdf", 1, 2), dir.OutputDir, "0000");

            Assert.True(decryptView.WaitEnd());
            Assert.Equal(TestFiles.PageTexts(2), TestFiles.Texts(dir.OutputDir + "\\locked-解密.pdf"));
        }

        // A PDF locked the way other programs lock it: an open (user) password and another owner password.
        private static void Lock(string path, string userPassword)
        {
            TestFiles.Pdf(path + ".plain", TestFiles.PageTexts(2));
            Aspose.Pdf.Document pdf = new Aspose.Pdf.Document(path + ".plain");
            // Distinct user and owner passwords, print permission only, AES 128-bit; with an empty
            // user password the file opens freely but keeps the owner restrictions.
            pdf.Encrypt(userPassword, "owner", Aspose.Pdf.Permissions.PrintDocument, Aspose.Pdf.CryptoAlgorithm.AESx128);
            pdf.Save(path);
        }

        [Fact]
        public void DecryptFailsWithAWrongPasswordAndWorksWithTheOneThatOpensTheFile()
        {
            using WorkDir dir = new WorkDir();
            Lock(dir.Input("locked.pdf"), "open");
            PdfDecrypt wrong = new PdfDecrypt(), right = new PdfDecrypt();

            // seq 4 must be what failed lists, so failures are reported by the file's seq.
            new PdfDecryptUser(wrong, dir.File("locked.pdf", 1, 2, seq: 4), dir.OutputDir, "wrong");
            Assert.False(wrong.WaitEnd());
            Assert.Equal(new[] { 4 }, wrong.failed);
            Assert.Empty(dir.Outputs());

            // The user password that opens the file is enough; the owner password is never given.
            new PdfDecryptUser(right, dir.File("locked.pdf", 1, 2), dir.OutputDir, "open");
            Assert.True(right.WaitEnd());
            Assert.Equal(TestFiles.PageTexts(2), TestFiles.Texts(dir.OutputDir + "\\locked-解密.pdf"));
        }

        [Fact]
        public void APdfRestrictedByAnOwnerPasswordAloneIsWorkedOnWithoutOne()
        {
            using WorkDir dir = new WorkDir();
            // Owner password only: split must work without any password.
            Lock(dir.Input("restricted.pdf"), "");
            PdfSplit view = new PdfSplit();

            new PdfSplitUser(view, dir.File("restricted.pdf", 1, 2), dir.OutputDir, 1);

            Assert.True(view.WaitEnd());
            Assert.Equal(new[] { "Page 1" }, TestFiles.Texts(dir.Outputs()[0]));
        }

        [Fact]
        public void WatermarkIsOnEveryPageOfTheRangeAtTheChosenCornerOfTheWholeDocument()
        {
            using WorkDir dir = new WorkDir();
            TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(5));
            // pos 4 must place the mark at the lower right: below mid-height, starting right of
            // mid-width.
            PdfWatermark view = new PdfWatermark { watermarkStr = "NorneRio mark", pos = 4 };

            new PdfWatermarkUser(view, dir.File("report.pdf", 2, 4), dir.OutputDir);

            Assert.True(view.WaitEnd());
            string marked = dir.Outputs().Single();
            Assert.Equal(dir.OutputDir + "\\report-水印.pdf", marked);
            string[] texts = TestFiles.Texts(marked);
            // All five pages stay in the output; texts[1..4] is pages 2, 3 and 4, and page 1 must
            // be unmarked.
            Assert.Equal(5, texts.Length);
            Assert.DoesNotContain("NorneRio mark", texts[0]);
            Assert.All(texts[1..4], text => Assert.Contains("NorneRio mark", text));
            using var doc = UglyToad.PdfPig.PdfDocument.Open(marked);
            var page = doc.GetPage(2);
            // PDF y grows upward, so these are the letters in the lower half; the page's own text
            // must lie above, leaving exactly the mark.
            var mark = page.Letters.Where(l => l.StartBaseLine.Y < page.Height / 2).ToArray();
            Assert.Equal("NorneRio mark", string.Concat(mark.Select(l => l.Value)));
            Assert.True(mark.Min(l => l.StartBaseLine.X) > page.Width / 2);
        }

        [Fact]
        public void ImagesBecomeOnePdfEachWithOnePageHoldingTheImage()
        {
            using WorkDir dir = new WorkDir();
            File.WriteAllBytes(dir.Input("photo.png"), TestFiles.Png(120, 80));
            // The TIFF is made from the same PNG, so both inputs hold one 120 by 80 image.
            using (var tiff = SixLabors.ImageSharp.Image.Load(TestFiles.Png(120, 80)))
                SixLabors.ImageSharp.ImageExtensions.SaveAsTiff(tiff, dir.Input("scan.tiff"));
            ImageToPdf view = new ImageToPdf();

            new ImageConvertPdf(view, dir.File("photo.png", 0, 0, seq: 0), dir.OutputDir);
            new ImageConvertPdf(view, dir.File("scan.tiff", 0, 0, seq: 1), dir.OutputDir);

            Assert.True(view.WaitEnd() && view.WaitEnd());
            Assert.Equal(new[] { dir.OutputDir + "\\photo.pdf", dir.OutputDir + "\\scan.pdf" }, dir.Outputs());
            foreach (string pdf in dir.Outputs())
            {
                using var doc = UglyToad.PdfPig.PdfDocument.Open(pdf);
                Assert.Equal(1, doc.NumberOfPages);
                Assert.Single(doc.GetPage(1).GetImages());
            }
        }
    }
}
