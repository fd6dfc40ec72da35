// Part of the stand-ins of the commercial document engines (see README: Stand-ins): the font that
// the stand-ins write and draw text with (DejaVu Sans from Debian's fonts-dejavu-core).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace StandIns
{
    internal class Fonts : IFontResolver
    {
        private static readonly string[] Candidates =
        {
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf")
        };

        private static readonly object Sync = new object();

        public static string FamilyName => "DejaVu Sans";

        /// <summary>
        /// PDFsharp reads every font through this resolver, which serves the one font file.
        /// </summary>
        public static void EnsureRegistered()
        {
            lock (Sync)
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new Fonts();
        }

        public static Font CreateGdiFont(double sizeInPixels)
        {
            return new Font(FontFamily.GenericSansSerif, (float)sizeInPixels, GraphicsUnit.Pixel);
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo("StandInFont");
        }

        public byte[] GetFont(string faceName)
        {
            var file = Candidates.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("No font file found for the document engine stand-ins; install fonts-dejavu-core.");
            return File.ReadAllBytes(file);
        }
    }
}
