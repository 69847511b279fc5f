// Stand-in for Aspose.Pdf's pages and paragraphs (see Document.cs), over PDFsharp's pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Aspose.Pdf
{
    public class PageCollection : IEnumerable<Page>
    {
        private readonly Document document;
        private readonly List<Page> pages = new List<Page>();

        internal PageCollection(Document document)
        {
            this.document = document;
            for (int i = 0; i < document.pdf.PageCount; i++)
                pages.Add(new Page(document, document.pdf.Pages[i], i));
        }

        public int Count
        {
            get { return pages.Count; }
        }

        // Aspose numbers pages from 1.
        public Page this[int index]
        {
            get { return pages[index - 1]; }
        }

        // A new empty A4 page at the end.
        public Page Add()
        {
            PdfPage pdfPage = document.pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(595);
            pdfPage.Height = XUnit.FromPoint(842);
            return Append(pdfPage);
        }

        // A copy of a page of another document at the end.
        public Page Add(Page page)
        {
            return Append(document.pdf.AddPage(page.document.ImportView().Pages[page.index]));
        }

        public void Add(PageCollection pages)
        {
            foreach (Page page in pages)
                Add(page);
        }

        private Page Append(PdfPage pdfPage)
        {
            Page page = new Page(document, pdfPage, pages.Count);
            pages.Add(page);
            return page;
        }

        public IEnumerator<Page> GetEnumerator()
        {
            return pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class Page
    {
        internal readonly Document document;
        internal readonly PdfPage pdfPage;
        internal readonly int index;

        public Paragraphs Paragraphs { get; private set; }

        internal Page(Document document, PdfPage pdfPage, int index)
        {
            this.document = document;
            this.pdfPage = pdfPage;
            this.index = index;
            Paragraphs = new Paragraphs();
        }

        public int Number
        {
            get { return index + 1; }
        }

        // Lays the paragraphs added since the last save onto the page, top down within a margin.
        internal void Flush()
        {
            if (Paragraphs.Count == 0)
                return;
            const double margin = 36;
            using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
            {
                double width = pdfPage.Width.Point - 2 * margin;
                double top = margin;
                foreach (BaseParagraph paragraph in Paragraphs)
                    top += paragraph.Draw(gfx, margin, top, width, pdfPage.Height.Point - margin - top);
            }
            Paragraphs.Clear();
        }
    }

    public class Paragraphs : List<BaseParagraph>
    {
    }

    public abstract class BaseParagraph
    {
        // Draws the paragraph in the box and returns the height it took.
        internal abstract double Draw(XGraphics gfx, double left, double top, double width, double height);
    }

    public class Image : BaseParagraph
    {
        public string File { get; set; }

        internal override double Draw(XGraphics gfx, double left, double top, double width, double height)
        {
            using (PdfSharp.Drawing.XImage image = PdfSharp.Drawing.XImage.FromStream(Open(File)))
            {
                double scale = Math.Min(1, Math.Min(width / image.PointWidth, height / image.PointHeight));
                gfx.DrawImage(image, left, top, image.PointWidth * scale, image.PointHeight * scale);
                return image.PointHeight * scale;
            }
        }

        // PDFsharp reads png, jpeg and bmp; a tiff or emf is turned into png first.
        private static Stream Open(string file)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension != ".tiff" && extension != ".tif" && extension != ".emf")
                return System.IO.File.OpenRead(file);
            MemoryStream png = new MemoryStream();
#if NETFRAMEWORK
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(file))
                image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
#else
            using (SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(file))
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, png);
#endif
            png.Position = 0;
            return png;
        }
    }
}
