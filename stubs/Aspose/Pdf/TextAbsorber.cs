// Stand-in for Aspose.Pdf.Text.TextAbsorber: the text of a document's pages, read by PdfPig in content order.
using System;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Aspose.Pdf.Text
{
    public class TextAbsorber
    {
        public virtual string Text { get; private set; }

        // 页与页之间空一行
        public virtual void Visit(Document pdf)
        {
            Text = string.Join(Environment.NewLine + Environment.NewLine,
                PageLines(pdf).Select(lines => string.Join(Environment.NewLine, lines)));
        }

        // The non-empty text lines of each page, page by page.
        internal static List<string[]> PageLines(Document pdf)
        {
            List<string[]> pages = new List<string[]>();
            using (UglyToad.PdfPig.PdfDocument reader = UglyToad.PdfPig.PdfDocument.Open(pdf.ToBytes()))
            {
                foreach (UglyToad.PdfPig.Content.Page page in reader.GetPages())
                    pages.Add(ContentOrderTextExtractor.GetText(page).Split('\n')
                        .Select(line => line.TrimEnd('\r')).Where(line => line.Trim().Length > 0).ToArray());
            }
            return pages;
        }
    }
}
