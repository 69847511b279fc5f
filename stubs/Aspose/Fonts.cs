// Part of the Aspose stand-in: the one font the stand-in draws text with, found on the machine
// (a Windows font with Chinese glyphs where there is one, DejaVu Sans under Linux).
using System;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Fonts;

namespace Aspose
{
    internal class Fonts : IFontResolver
    {
        internal const string Family = "NorneRio";
        private static readonly object syncLock = new object();
        private static byte[] data;

        internal static void Setup()
        {
            lock (syncLock)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new Fonts();
            }
        }

        internal static string FilePath()
        {
            string windows = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts");
            string[] candidates =
            {
                Path.Combine(windows, "simhei.ttf"),
                Path.Combine(windows, "msyh.ttc"),
                Path.Combine(windows, "simsun.ttc"),
                Path.Combine(windows, "arial.ttf"),
                "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"
            };
            string found = candidates.FirstOrDefault(File.Exists);
            if (found == null)
                throw new FileNotFoundException("No font to draw text with.");
            return found;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(Family, isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            lock (syncLock)
            {
                if (data == null)
                    data = FirstFace(File.ReadAllBytes(FilePath()));
                return data;
            }
        }

        // PDFsharp reads a single TrueType font: of a collection (.ttc) the first font is copied out on its own,
        // its table directory followed by its tables.
        private static byte[] FirstFace(byte[] file)
        {
            if (Encoding.ASCII.GetString(file, 0, 4) != "ttcf")
                return file;
            int face = BigEndian(file, 12);
            int tables = (file[face + 4] << 8) | file[face + 5];
            int directory = 12 + 16 * tables;
            MemoryStream font = new MemoryStream();
            font.Write(file, face, directory);
            for (int i = 0; i < tables; i++)
            {
                int record = face + 12 + 16 * i;
                int offset = BigEndian(file, record + 8), length = BigEndian(file, record + 12);
                font.Position = font.Length;
                int newOffset = (int)font.Length;
                font.Write(file, offset, length);
                while (font.Length % 4 != 0)
                    font.WriteByte(0);
                font.Position = 12 + 16 * i + 8;
                font.Write(new[] { (byte)(newOffset >> 24), (byte)(newOffset >> 16), (byte)(newOffset >> 8), (byte)newOffset }, 0, 4);
            }
            return font.ToArray();
        }

        private static int BigEndian(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }
    }
}
