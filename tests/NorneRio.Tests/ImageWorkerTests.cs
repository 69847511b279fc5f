using System.IO;
using System.Linq;
using NorneRio.Class;
using NorneRio.Views;
using SkiaSharp;
using Xunit;

namespace NorneRio.Tests
{
    public class ImageWorkerTests
    {
        // Converts pages start..end of a PDF of `pages` pages and gives the names written and their bytes.
        private static (string[] names, byte[][] files) ToImages(int pages, int start, int end, string format, int vip)
        {
            // Sets the shared flag for this run only; finally puts back 0, the value the other
            // tests expect.
            UserManager.GetInstance().isVipAvailable = vip;
            try
            {
                using WorkDir dir = new WorkDir();
                TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(pages));
                PdfToImage view = new PdfToImage();
                new PdfConvertImage(view, dir.File("report.pdf", start, end), dir.OutputDir, format);
                Assert.True(view.WaitEnd());
                string[] outputs = dir.Outputs();
                // As the names in the extract test show, GetFileName leaves the four characters
                // "out\" before the name here; Substring(4) cuts them.
                return (outputs.Select(f => Path.GetFileName(f).Substring(4)).ToArray(), outputs.Select(File.ReadAllBytes).ToArray());
            }
            finally
            {
                UserManager.GetInstance().isVipAvailable = 0;
            }
        }

        [Fact]
        public void PdfToImageWritesOnePngPerPageOfTheRange()
        {
            var (names, files) = ToImages(6, 2, 6, "png", vip: 1);

            // Files are numbered by page in the document, 2 to 6, not by place in the range.
            Assert.Equal(new[] { "report-2.png", "report-3.png", "report-4.png", "report-5.png", "report-6.png" }, names);
            // A4 at 150 dpi
            Assert.All(files, file => Assert.Equal((1239, 1754), (SKBitmap.Decode(file).Width, SKBitmap.Decode(file).Height)));
        }

        [Fact]
        public void PdfToImageGivesAFreeUserTheFirstThreePagesOfTheRange()
        {
            var (names, _) = ToImages(6, 2, 6, "png", vip: 0);

            Assert.Equal(new[] { "report-2.png", "report-3.png", "report-4.png" }, names);
        }

        [Theory]
        [InlineData("jpg", 0, new byte[] { 0xFF, 0xD8, 0xFF })]
        [InlineData("bmp", 0, new byte[] { (byte)'B', (byte)'M' })]
        [InlineData("gif", 0, new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8' })]
        [InlineData("tiff", 0, new byte[] { (byte)'I', (byte)'I', 42, 0 })]
        [InlineData("emf", 40, new byte[] { (byte)' ', (byte)'E', (byte)'M', (byte)'F' })]
        public void PdfToImageWritesEachFormat(string format, int offset, byte[] signature)
        {
            var (names, files) = ToImages(1, 1, 1, format, vip: 0);

            Assert.Equal("report-1." + format, Assert.Single(names));
            // Only the leading bytes are checked: JPEG FF D8 FF, "BM", "GIF8", little-endian TIFF
            // "II" with 42, and EMF's " EMF" signature, which lies at byte 40 of its header.
            Assert.Equal(signature, files[0].Skip(offset).Take(signature.Length));
        }

        [Fact]
        public void ImageExtractSavesTheImagesOfAFreeUsersFirstThreePages()
        {
            using WorkDir dir = new WorkDir();
            TestFiles.Pdf(dir.Input("photos.pdf"), TestFiles.PageTexts(4), TestFiles.Png(40, 30));
            PdfImageExtract view = new PdfImageExtract();

            new PdfImageExtractUser(view, dir.File("photos.pdf", 1, 4), dir.OutputDir, "bmp");

            Assert.True(view.WaitEnd());
            string[] images = dir.Outputs();
            Assert.Equal(new[] { "out\\photos-1-1.bmp", "out\\photos-2-1.bmp", "out\\photos-3-1.bmp" }, images.Select(Path.GetFileName));
            SKBitmap image = SKBitmap.Decode(images[0]);
            Assert.Equal((40, 30), (image.Width, image.Height));
        }

        [Fact]
        public void CompressMakesAPdfOfANoisyImageSmallerAtLowerQuality()
        {
            using WorkDir dir = new WorkDir();
            // A noisy image, so the quality makes a measurable difference in size.
            TestFiles.Pdf(dir.Input("scan.pdf"), new[] { "Scan" }, TestFiles.Png(400, 400, noise: true));
            long Compress(int quality)
            {
                PdfCompress view = new PdfCompress();
                new PdfCompressFile(view, dir.File("scan.pdf", 1, 1), dir.OutputDir, quality);
                Assert.True(view.WaitEnd());
                // Both runs write to the same output directory; Single holds only if the second
                // run replaces the first file of the same name.
                string output = Assert.Single(dir.Outputs());
                Assert.Equal(new[] { "Scan" }, TestFiles.Texts(output));
                return new FileInfo(output).Length;
            }

            long original = new FileInfo(dir.Input("scan.pdf")).Length, light = Compress(65), strong = Compress(10);
            Assert.True(strong < light && light < original, $"{original} -> {light} at 65, {strong} at 10");
        }
    }
}
