// Stand-in for Aspose.Pdf.Optimization and Document.OptimizeResources: RGB images re-encoded as JPEG by ImageSharp,
// the other streams deflated by PDFsharp.
using System.IO;
using PdfSharp.Pdf;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace Aspose.Pdf.Optimization
{
    public class OptimizationOptions
    {
        public OptimizationOptions()
        {
            ImageCompressionOptions = new ImageCompressionOptions();
        }

        public ImageCompressionOptions ImageCompressionOptions { get; private set; }
    }

    public class ImageCompressionOptions
    {
        public bool CompressImages { get; set; }
        public int ImageQuality { get; set; }
    }
}

namespace Aspose.Pdf
{
    public partial class Document
    {
        public void OptimizeResources(Optimization.OptimizationOptions strategy)
        {
            pdf.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
            pdf.Options.CompressContentStreams = true;
            foreach (PdfObject item in pdf.Internals.GetAllObjects())
            {
                PdfDictionary dictionary = item as PdfDictionary;
                if (dictionary == null || dictionary.Stream == null)
                    continue;
                if (strategy.ImageCompressionOptions.CompressImages && Name(dictionary, "/Subtype") == "/Image")
                    CompressImage(dictionary, strategy.ImageCompressionOptions.ImageQuality);
                else
                    dictionary.Stream.Zip();
            }
        }

        // An 8-bit DeviceRGB image (DCT, or one PDFsharp can unfilter) becomes a JPEG at the quality, when that is smaller.
        private static void CompressImage(PdfDictionary image, int quality)
        {
            if (Name(image, "/ColorSpace") != "/DeviceRGB" || image.Elements.GetInteger("/BitsPerComponent") != 8)
                return;
            int width = image.Elements.GetInteger("/Width");
            int height = image.Elements.GetInteger("/Height");
            SixLabors.ImageSharp.Image pixels;
            if (Name(image, "/Filter") == "/DCTDecode")
            {
                pixels = SixLabors.ImageSharp.Image.Load(image.Stream.Value);
            }
            else
            {
                byte[] samples = image.Stream.UnfilteredValue;
                if (samples.Length != width * height * 3)
                    return;
                pixels = SixLabors.ImageSharp.Image.LoadPixelData<Rgb24>(samples, width, height);
            }
            MemoryStream jpeg = new MemoryStream();
            using (pixels)
                pixels.Save(jpeg, new JpegEncoder { Quality = quality });
            if (jpeg.Length >= image.Stream.Length)
                return;
            image.Stream.Value = jpeg.ToArray();
            image.Elements.SetName("/Filter", "/DCTDecode");
            image.Elements.Remove("/DecodeParms");
        }

        private static string Name(PdfDictionary dictionary, string key)
        {
            PdfName name = dictionary.Elements[key] as PdfName;
            return name == null ? "" : name.Value;
        }
    }
}
