// Files the tests make: a work folder laid out the way the workers join paths (folder + "\" + name),
// PDFs with known text on each page, and PNG images.
using System;
using System.IO;
using System.Linq;
using NorneRio.DataModel;
using SkiaSharp;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NorneRio.Tests
{
    /// <summary>
    /// Makes a new folder under the system temp folder for each instance, so tests never see each
    /// other's files.
    /// </summary>
    public sealed class WorkDir : IDisposable
    {
        public readonly string root = Directory.CreateTempSubdirectory("NorneRio").FullName;

        public string InputDir => Path.Combine(root, "in");
        /// <summary>
        /// Workers join this with a backslash, so where that is not a path separator their files
        /// land in root named "out\name", and Outputs looks in root for that prefix.
        /// </summary>
        public string OutputDir => Path.Combine(root, "out");

        // The path a worker opens for fileName in InputDir.
        public string Input(string fileName) => InputDir + "\\" + fileName;

        public UserFileInfo File(string fileName, int startPage, int endPage, int seq = 7)
            => new UserFileInfo(seq, fileName, InputDir, "", endPage, startPage, endPage);

        // What the workers wrote into OutputDir, by name below it, in order.
        public string[] Outputs() => Directory.GetFiles(root)
            .Where(f => Path.GetFileName(f).StartsWith("out\\")).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Recursive, so whatever the workers wrote is removed as well.
        /// </summary>
        public void Dispose() => Directory.Delete(root, true);
    }

    public static class TestFiles
    {
        // "Page N" on page N, or the given texts one per page.
        public static string[] PageTexts(int pages) => Enumerable.Range(1, pages).Select(n => "Page " + n).ToArray();

        public static void Pdf(string path, params string[] pageTexts) => Pdf(path, pageTexts, null);

        /// <summary>
        /// One A4 page per text, set in 14 pt Helvetica at (60, 760). If png is given, it is drawn
        /// in the same rectangle on every page.
        /// </summary>
        public static void Pdf(string path, string[] pageTexts, byte[] png)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string text in pageTexts)
            {
                PdfPageBuilder page = builder.AddPage(PageSize.A4);
                page.AddText(text, 14, new PdfPoint(60, 760), font);
                if (png != null)
                    page.AddPng(png, new PdfRectangle(60, 200, 540, 680));
            }
            System.IO.File.WriteAllBytes(path, builder.Build());
        }

        /// <summary>
        /// A gradient by default. With noise, the pixels are random, so the PNG barely compresses
        /// and makes a large image.
        /// </summary>
        public static byte[] Png(int width, int height, bool noise = false)
        {
            using SKBitmap bitmap = new SKBitmap(width, height);
            // A fixed seed, so the same arguments give the same bytes on every run.
            Random random = new Random(1);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, noise ? new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256))
                        : new SKColor((byte)(x * 255 / width), (byte)(y * 255 / height), 128));
            using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        // The text of each page, as PdfPig reads it.
        public static string[] Texts(string path, string password = null)
        {
            // A null password opens an unencrypted file.
            using var pdf = UglyToad.PdfPig.PdfDocument.Open(path, new UglyToad.PdfPig.ParsingOptions { Password = password });
            return pdf.GetPages().Select(p => p.Text).ToArray();
        }
    }
}
