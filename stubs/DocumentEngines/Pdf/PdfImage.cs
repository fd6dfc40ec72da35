// Stand-in for the commercial PDF engine's image placement (PdfImage, PdfImageBuilder,
// PdfContentWriter, PdfRect, PdfMatrix), called by PortableDocumentEngine.cs to make image pages.
// Built on PDFsharp's XGraphics.
using System;
using System.IO;
using PdfSharp.Drawing;
using PS = PdfSharp.Pdf;

public class PdfImage : IDisposable
{
    private PdfImage(byte[] data)
    {
        // Formats PDFsharp cannot import (TIFF, GIF, ...) are decoded with System.Drawing and kept as PNG.
        try
        {
            using (XImage.FromStream(new MemoryStream(data))) { }
        }
        catch (Exception)
        {
            using (var decoded = System.Drawing.Image.FromStream(new MemoryStream(data)))
                data = StandIns.Raster.ToPng(decoded);
        }

        Data = data;
        using (var image = XImage.FromStream(new MemoryStream(data)))
        {
            Width = image.PixelWidth;
            Height = image.PixelHeight;
        }
    }

    internal byte[] Data { get; }

    internal int Width { get; }

    internal int Height { get; }

    /// <summary>
    /// The filter settings (Flate or JPEG) are left to PDFsharp, which keeps JPEG data as it is and
    /// compresses other images with Flate.
    /// </summary>
    public static PdfImage Create(PdfDocument document, Stream stream, PdfObject filterSettings) => new PdfImage(StandIns.Reader.ToSeekable(stream) is MemoryStream memory ? memory.ToArray() : null);

    public static PdfImage Create(PdfDocument document, string path, PdfObject filterSettings) => new PdfImage(File.ReadAllBytes(path));

    public int GetImageWidth() => Width;

    public int GetImageHeight() => Height;

    public void Dispose()
    {
    }
}

public class PdfRect
{
    private readonly double _x1, _y1, _x2, _y2;

    public PdfRect(double x1, double y1, double x2, double y2)
    {
        _x1 = x1;
        _y1 = y1;
        _x2 = x2;
        _y2 = y2;
    }

    internal PS.PdfRectangle ToRectangle() => new PS.PdfRectangle(new XPoint(_x1, _y1), new XPoint(_x2, _y2));
}

/// <summary>
/// The PDF matrix [a b c d e f]; an image is placed in the unit square scaled by a and d and moved
/// by e and f (in PDF coordinates, from the bottom left).
/// </summary>
public class PdfMatrix
{
    internal readonly double A, B, C, D, E, F;

    public PdfMatrix(double a, double b, double c, double d, double e, double f)
    {
        A = a; B = b; C = c; D = d; E = e; F = f;
    }
}

public class PdfElement
{
    internal PdfImage Image;
    internal PdfMatrix Matrix;
}

public class PdfImageBuilder : IDisposable
{
    public void Reset()
    {
    }

    public PdfElement CreateImage(PdfImage image, PdfMatrix matrix) => new PdfElement { Image = image, Matrix = matrix };

    public void Dispose()
    {
    }
}

public class PdfContentWriter : IDisposable
{
    private PdfPage _page;
    private XGraphics _graphics;

    public void Begin(PdfPage page)
    {
        _page = page;
    }

    public void WritePlacedElement(PdfElement element)
    {
        _page.Owner.Changed();
        if (_graphics == null)
            _graphics = XGraphics.FromPdfPage(_page.Page, XGraphicsPdfPageOptions.Append);

        var height = _page.Page.Height.Point;
        using (var image = XImage.FromStream(new MemoryStream(element.Image.Data)))
            _graphics.DrawImage(image, element.Matrix.E, height - element.Matrix.F - element.Matrix.D, element.Matrix.A, element.Matrix.D);
    }

    public void End()
    {
        _graphics?.Dispose();
        _graphics = null;
    }

    public void Dispose() => End();
}
