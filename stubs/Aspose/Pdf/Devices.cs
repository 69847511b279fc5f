// Stand-in for Aspose.Pdf.Devices (page to image): pages rendered by PDFtoImage (PDFium), encoded by ImageSharp.
using System;
using System.IO;
using PDFtoImage;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;

namespace Aspose.Pdf.Devices
{
    public sealed class Resolution
    {
        internal readonly int dpi;

        public Resolution(int value)
        {
            dpi = value;
        }
    }

    public abstract class PageDevice
    {
        public abstract void Process(Page page, Stream output);
    }

    public abstract class ImageDevice : PageDevice
    {
        internal readonly Resolution resolution;

        protected ImageDevice(Resolution resolution)
        {
            this.resolution = resolution;
        }

        internal abstract IImageEncoder Encoder { get; }

        public override void Process(Page page, Stream output)
        {
            using (SixLabors.ImageSharp.Image image = Render(page.document, page.index, resolution))
                Write(image, output);
        }

        internal virtual void Write(SixLabors.ImageSharp.Image image, Stream output)
        {
            image.Save(output, Encoder);
        }

        // The page (0-based) as PDFium draws it at the resolution.
        internal static SixLabors.ImageSharp.Image Render(Document document, int index, Resolution resolution)
        {
            MemoryStream png = new MemoryStream();
            Conversion.SavePng(png, document.ToBytes(), index, null, new RenderOptions(Dpi: resolution.dpi));
            png.Position = 0;
            return SixLabors.ImageSharp.Image.Load(png);
        }
    }

    public sealed class PngDevice : ImageDevice
    {
        public PngDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override IImageEncoder Encoder
        {
            get { return new PngEncoder(); }
        }
    }

    public sealed class JpegDevice : ImageDevice
    {
        public JpegDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override IImageEncoder Encoder
        {
            get { return new JpegEncoder(); }
        }
    }

    public sealed class BmpDevice : ImageDevice
    {
        public BmpDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override IImageEncoder Encoder
        {
            get { return new BmpEncoder { BitsPerPixel = BmpBitsPerPixel.Pixel24 }; }
        }
    }

    public sealed class GifDevice : ImageDevice
    {
        public GifDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override IImageEncoder Encoder
        {
            get { return new GifEncoder(); }
        }
    }

    // An EMF holding the page as one bitmap: header, one EMR_STRETCHDIBITS record with the DIB, end of file.
    public sealed class EmfDevice : ImageDevice
    {
        public EmfDevice(Resolution resolution) : base(resolution)
        {
        }

        internal override IImageEncoder Encoder
        {
            get { return new BmpEncoder { BitsPerPixel = BmpBitsPerPixel.Pixel24 }; }
        }

        internal override void Write(SixLabors.ImageSharp.Image image, Stream output)
        {
            MemoryStream bmp = new MemoryStream();
            image.Save(bmp, Encoder);
            byte[] file = bmp.ToArray();
            int bitsOffset = BitConverter.ToInt32(file, 10);
            int infoSize = bitsOffset - 14, bitsSize = file.Length - bitsOffset;
            int w = image.Width, h = image.Height, dpi = resolution.dpi;
            int headerSize = 88, dibSize = 80 + infoSize + bitsSize, eofSize = 20;

            BinaryWriter writer = new BinaryWriter(output);
            // EMR_HEADER: bounds in pixels, frame in 0.01 mm, reference device at the resolution
            writer.Write(1); writer.Write(headerSize);
            writer.Write(0); writer.Write(0); writer.Write(w - 1); writer.Write(h - 1);
            writer.Write(0); writer.Write(0); writer.Write(w * 2540 / dpi); writer.Write(h * 2540 / dpi);
            writer.Write(0x464D4520); writer.Write(0x10000);
            writer.Write(headerSize + dibSize + eofSize); writer.Write(3);
            writer.Write((short)1); writer.Write((short)0);
            writer.Write(0); writer.Write(0); writer.Write(0);
            writer.Write(w); writer.Write(h); writer.Write(w * 254 / (dpi * 10)); writer.Write(h * 254 / (dpi * 10));
            // EMR_STRETCHDIBITS: the whole bitmap onto the whole frame, SRCCOPY
            writer.Write(81); writer.Write(dibSize);
            writer.Write(0); writer.Write(0); writer.Write(w - 1); writer.Write(h - 1);
            writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(w); writer.Write(h);
            writer.Write(80); writer.Write(infoSize); writer.Write(80 + infoSize); writer.Write(bitsSize);
            writer.Write(0); writer.Write(0x00CC0020);
            writer.Write(w); writer.Write(h);
            writer.Write(file, 14, file.Length - 14);
            // EMR_EOF
            writer.Write(14); writer.Write(eofSize); writer.Write(0); writer.Write(16); writer.Write(eofSize);
            writer.Flush();
        }
    }

    // Pages fromPage..toPage (1-based) as the frames of one TIFF.
    public sealed class TiffDevice
    {
        private readonly Resolution resolution;

        public TiffDevice(Resolution resolution)
        {
            this.resolution = resolution;
        }

        public void Process(Document document, int fromPage, int toPage, Stream output)
        {
            using (SixLabors.ImageSharp.Image tiff = ImageDevice.Render(document, fromPage - 1, resolution))
            {
                for (int i = fromPage + 1; i <= toPage; i++)
                {
                    using (SixLabors.ImageSharp.Image page = ImageDevice.Render(document, i - 1, resolution))
                        tiff.Frames.AddFrame(page.Frames.RootFrame);
                }
                tiff.Save(output, new TiffEncoder());
            }
        }
    }
}
