// Stand-in for Aspose.Pdf's page resources and XImage (see Document.cs): images read by PdfPig, encoded by ImageSharp.
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using UglyToad.PdfPig.Content;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Aspose.Pdf
{
    public partial class Page
    {
        private Resources resources;

        public Resources Resources
        {
            get
            {
                if (resources == null)
                    resources = new Resources(this);
                return resources;
            }
        }
    }

    public sealed class Resources
    {
        public XImageCollection Images { get; private set; }

        // The images the page draws, as PdfPig reads them from the document as it stands now.
        internal Resources(Page page)
        {
            Images = new XImageCollection();
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(page.document.ToBytes()))
            {
                foreach (IPdfImage image in pdf.GetPage(page.Number).GetImages())
                {
                    byte[] data;
                    // PdfPig decodes what it can to PNG; what it cannot (DCTDecode) is kept as its JPEG bytes.
                    if (!image.TryGetPng(out data))
                        data = image.RawBytes.ToArray();
                    Images.images.Add(new XImage(data));
                }
            }
        }
    }

    public sealed class XImageCollection
    {
        internal readonly List<XImage> images = new List<XImage>();

        public int Count
        {
            get { return images.Count; }
        }

        // Aspose numbers images from 1.
        public XImage this[int index]
        {
            get { return images[index - 1]; }
        }
    }

    public sealed class XImage
    {
        private readonly byte[] data;

        internal XImage(byte[] data)
        {
            this.data = data;
        }

        public void Save(Stream stream, ImageFormat format)
        {
            IImageEncoder encoder = new PngEncoder();
            if (format.Equals(ImageFormat.Jpeg))
                encoder = new JpegEncoder();
            else if (format.Equals(ImageFormat.Bmp))
                encoder = new BmpEncoder { BitsPerPixel = BmpBitsPerPixel.Pixel24 };
            using (SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(data))
                image.Save(stream, encoder);
        }
    }
}
