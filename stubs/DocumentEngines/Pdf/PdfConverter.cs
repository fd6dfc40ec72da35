// Stand-in for the commercial PDF engine's converters (PdfConverter with its option types,
// PdfTextExtractor, PageRenderer), called by PortableDocumentEngine.cs. Documents go through the
// stand-ins' page model: other formats are read into pages that are drawn into the PDF, and PDF
// pages are written out as XPS, XPZ, EPUB, HTML, TIFF, SVG, images or text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using StandIns;

public static class PdfConverter
{
    public class XpsOptions
    {
        internal bool OpenXps;

        public void SetOpenXps(bool openXps) => OpenXps = openXps;
    }

    public class TiffOptions
    {
        internal double Dpi = 96;

        public void SetDPI(double dpi) => Dpi = dpi;
    }

    public class EpubOptions
    {
    }

    public class SvgOptions
    {
        internal bool EmbedFonts, EmbedImages = true, OutputThumbnails, CreateXmlWrapper;

        public void SetEmbedFonts(bool value) => EmbedFonts = value;
        public void SetEmbedImages(bool value) => EmbedImages = value;
        public void SetOutputThumbnails(bool value) => OutputThumbnails = value;
        public void SetCreateXmlWrapper(bool value) => CreateXmlWrapper = value;
    }

    public enum FlattenFlag
    {
        e_off,
        e_simple,
        e_fast
    }

    public enum FlattenThresholdFlag
    {
        e_very_strict,
        e_strict,
        e_default,
        e_keep_most,
        e_keep_all
    }

    public class XpzOptions
    {
        internal bool RenderPages = true;
        internal string Password;
        /// <summary>
        /// Flatten and FlattenThreshold are stored, but ToXpz never reads them, so the flattening
        /// setters do not change the stub's output.
        /// </summary>
        internal FlattenFlag Flatten = FlattenFlag.e_simple;
        internal FlattenThresholdFlag FlattenThreshold = FlattenThresholdFlag.e_default;

        public void SetFlattenContent(FlattenFlag flag) => Flatten = flag;
        public void SetFlattenThreshold(FlattenThresholdFlag flag) => FlattenThreshold = flag;
        public void SetRenderPages(bool renderPages) => RenderPages = renderPages;
        public void SetEncryptPassword(string password) => Password = password;
    }

    public static void FromXps(PdfDocument document, string path) => Append(document, File.ReadAllBytes(path), "xps");

    public static void FromXps(PdfDocument document, byte[] data, int length) => Append(document, data.Take(length).ToArray(), "xps");

    /// <summary>
    /// The format is taken from the file's extension.
    /// </summary>
    public static void OfficeToPDF(PdfDocument document, string path, object options) => Append(document, File.ReadAllBytes(path), Path.GetExtension(path).TrimStart('.'));

    public static void FromEmf(PdfDocument document, string path) => Append(document, File.ReadAllBytes(path), "emf");

    public static void ToXps(PdfDocument document, string path) => ToXps(document, path, new XpsOptions());

    public static void ToXps(PdfDocument document, string path, XpsOptions options)
    {
        // The options, including SetOpenXps, are not read here, so every call writes the same XPS
        // at 96 dpi.
        using (var stream = File.Create(path))
            OfficeXml.WriteXps(document.ReadPages(), stream, 96);
    }

    /// <summary>
    /// Pages are rendered at 96 dpi, or at 144 dpi when page rendering is turned off for high quality.
    /// </summary>
    public static void ToXpz(PdfDocument document, string path, XpzOptions options)
    {
        using (var stream = File.Create(path))
            Xpz.Write(document.ReadPages(), stream, options.RenderPages ? 96 : 144, options.Password);
    }

    public static void ToEpub(PdfDocument document, string path) => ToEpub(document, path, new EpubOptions());

    public static void ToEpub(PdfDocument document, string path, EpubOptions options)
    {
        using (var stream = File.Create(path))
            OfficeXml.WriteEpub(document.ReadPages(), stream);
    }

    /// <summary>
    /// Writes a folder at the path with the document as index.html.
    /// </summary>
    public static void ToHtml(PdfDocument document, string path)
    {
        Directory.CreateDirectory(path);
        File.WriteAllText(Path.Combine(path, "index.html"), Writer.ToHtml(document.ReadPages()));
    }

    public static void ToTiff(PdfDocument document, string path, TiffOptions options)
    {
        using (var stream = File.Create(path))
            Writer.Write(document.ReadPages(), "tif", stream, options.Dpi);
    }

    public static void ToSvg(PdfPage page, string path, SvgOptions options)
    {
        // None of the SvgOptions flags is read, so the embedding, thumbnail and XML wrapper
        // settings do not change the written SVG.
        File.WriteAllText(path, Writer.ToSvg(new[] { page.Owner.ReadPages()[page.Number - 1] }));
    }

    public static void ToEmf(PdfPage page, string path)
    {
        using (var stream = File.Create(path))
            Writer.WriteImage(page.Owner.ReadPages()[page.Number - 1], "emf", stream, 96);
    }

    private static void Append(PdfDocument document, byte[] data, string format)
    {
        document.Changed();
        Fonts.EnsureRegistered();
        foreach (var page in Reader.Read(new MemoryStream(data), format))
            Writer.DrawOnPdfPage(document.Document.AddPage(), page, true);
    }
}

public class PdfTextExtractor : IDisposable
{
    private string _text;

    public void Begin(PdfPage page)
    {
        _text = page.Owner.ReadPages()[page.Number - 1].Text;
    }

    public string GetAsText() => _text;

    public void Dispose()
    {
    }
}

public class PageRenderer : IDisposable
{
    private double _dpi = 96;

    public void SetDPI(double dpi) => _dpi = dpi;

    /// <summary>
    /// The format is "PNG", "JPEG" or "BMP".
    /// </summary>
    public void Export(PdfPage page, string path, string format)
    {
        using (var bitmap = GetBitmap(page))
            bitmap.Save(path, format == "JPEG" ? ImageFormat.Jpeg : format == "BMP" ? ImageFormat.Bmp : ImageFormat.Png);
    }

    public Bitmap GetBitmap(PdfPage page) => Raster.Render(page.Owner.ReadPages()[page.Number - 1], _dpi);

    public void Dispose()
    {
    }
}
