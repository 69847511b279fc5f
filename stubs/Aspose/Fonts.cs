// Part of the Aspose stand-in: the one font the stand-in draws text with, found on the machine
// (a Windows font with Chinese glyphs where there is one, DejaVu Sans under Linux).
using System;
using System.IO;
using System.Linq;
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
                    data = File.ReadAllBytes(FilePath());
                return data;
            }
        }
    }
}
