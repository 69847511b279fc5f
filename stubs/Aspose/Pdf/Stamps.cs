// Stand-in for Aspose.Pdf's text stamps (TextStamp, Page.AddStamp): the text drawn onto the page with PDFsharp.
using PdfSharp.Drawing;

namespace Aspose.Pdf
{
    public enum HorizontalAlignment
    {
        None,
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        None,
        Top,
        Center,
        Bottom
    }

    public abstract class Stamp
    {
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        internal abstract void Put(Page page);
    }

    public class TextStamp : Stamp
    {
        private readonly string value;

        public Text.TextState TextState { get; private set; }

        public TextStamp(string value)
        {
            this.value = value;
            TextState = new Text.TextState();
        }

        // 按对齐方式把文字画在页面上，角上留一点边距
        internal override void Put(Page page)
        {
            const double margin = 20;
            using (XGraphics gfx = XGraphics.FromPdfPage(page.pdfPage, XGraphicsPdfPageOptions.Append))
            {
                XFont font = new XFont(Fonts.Family, TextState.FontSize);
                XSize size = gfx.MeasureString(value, font);
                double x = (gfx.PageSize.Width - size.Width) / 2;
                double y = (gfx.PageSize.Height - size.Height) / 2;
                if (HorizontalAlignment == HorizontalAlignment.Left)
                    x = margin;
                else if (HorizontalAlignment == HorizontalAlignment.Right)
                    x = gfx.PageSize.Width - size.Width - margin;
                if (VerticalAlignment == VerticalAlignment.Top)
                    y = margin;
                else if (VerticalAlignment == VerticalAlignment.Bottom)
                    y = gfx.PageSize.Height - size.Height - margin;
                gfx.DrawString(value, font, XBrushes.Gray, x, y, XStringFormats.TopLeft);
            }
        }
    }

    public partial class Page
    {
        public void AddStamp(Stamp stamp)
        {
            stamp.Put(this);
        }
    }
}

namespace Aspose.Pdf.Text
{
    /// <summary>
    /// Only FontSize exists in this stub; Aspose's TextState also carries the font, colour and
    /// style.
    /// </summary>
    public class TextState
    {
        public float FontSize { get; set; }

        public TextState()
        {
            FontSize = 14;
        }
    }
}
