// Part of the Aspose stand-in: writes pages of text lines as a PDF, one PDF page per page
// (Words, Cells and Slides save through it).
using System.Collections.Generic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Aspose
{
    internal static class TextPages
    {
        private const double Margin = 36;
        private const double FontSize = 11;

        /// <summary>
        /// Each inner list becomes exactly one A4 page (595 by 842 points) of plain text; Aspose's
        /// own PDF export lays out formatted content and can run onto more pages, whereas here an
        /// overlong page shrinks its font to fit.
        /// </summary>
        internal static void Save(List<List<string>> pages, string fileName)
        {
            Fonts.Setup();
            using (PdfDocument pdf = new PdfDocument())
            {
                foreach (List<string> lines in pages)
                {
                    PdfPage page = pdf.AddPage();
                    page.Width = XUnit.FromPoint(595);
                    page.Height = XUnit.FromPoint(842);
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                        Draw(gfx, lines, page.Width.Point - 2 * Margin, page.Height.Point - 2 * Margin);
                }
                pdf.Save(fileName);
            }
        }

        // 自上而下逐行绘制, 长行折行; 一页放不下时缩小字号, 仍占一页
        private static void Draw(XGraphics gfx, List<string> lines, double width, double height)
        {
            XFont font = new XFont(Fonts.Family, FontSize);
            List<string> wrapped = Wrap(gfx, font, lines, width);
            if (wrapped.Count * font.GetHeight() > height)
            {
                font = new XFont(Fonts.Family, FontSize * height / (wrapped.Count * font.GetHeight()));
                wrapped = Wrap(gfx, font, lines, width);
            }
            for (int i = 0; i < wrapped.Count; i++)
            {
                if (wrapped[i].Length > 0)
                    gfx.DrawString(wrapped[i], font, XBrushes.Black, Margin, Margin + i * font.GetHeight(), XStringFormats.TopLeft);
            }
        }

        // 超出宽度的行在最后一个空格处折断, 没有空格(如中文)时在放不下的字处折断
        private static List<string> Wrap(XGraphics gfx, XFont font, List<string> lines, double width)
        {
            List<string> result = new List<string>();
            foreach (string text in lines)
            {
                string line = text.Replace("\t", "    ");
                while (gfx.MeasureString(line, font).Width > width)
                {
                    int n = 1;
                    while (gfx.MeasureString(line.Substring(0, n + 1), font).Width <= width)
                        n++;
                    int space = line.LastIndexOf(' ', n);
                    if (space > 0)
                    {
                        result.Add(line.Substring(0, space));
                        line = line.Substring(space + 1);
                    }
                    else
                    {
                        result.Add(line.Substring(0, n));
                        line = line.Substring(n);
                    }
                }
                result.Add(line);
            }
            return result;
        }
    }
}
