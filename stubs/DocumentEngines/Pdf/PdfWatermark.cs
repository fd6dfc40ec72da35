// Stand-in for the commercial PDF engine's stamper (PdfWatermark, PdfFontFactory, PdfFont,
// PdfColor, PdfPageSet), called by PortableDocumentEngine.cs to put text and image watermarks on
// PDF pages. Built on PDFsharp's XGraphics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;

public class PdfWatermark : IDisposable
{
    public enum SizeType { e_font_size, e_relative_scale, e_absolute_size }

    public enum HorizontalAlignment { e_horizontal_left, e_horizontal_right, e_horizontal_center }

    public enum VerticalAlignment { e_vertical_top, e_vertical_bottom, e_vertical_center }

    public enum TextAlignment { e_align_left, e_align_right, e_align_center }

    private SizeType _sizeType;
    private double _width, _height;
    private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.e_horizontal_center;
    private VerticalAlignment _verticalAlignment = VerticalAlignment.e_vertical_center;
    private TextAlignment _textAlignment = TextAlignment.e_align_center;
    private double _x, _y;
    private bool _positionIsRelative;
    private double _rotation;
    private double _opacity = 1;
    private bool _background;
    private PdfFont _font;
    private PdfColor _color = new PdfColor(0, 0, 0, 1);

    public PdfWatermark(SizeType sizeType, double width, double height) => SetSize(sizeType, width, height);

    public void SetSize(SizeType sizeType, double width, double height)
    {
        _sizeType = sizeType;
        _width = width;
        _height = height;
    }

    public void SetTextAlignment(TextAlignment alignment) => _textAlignment = alignment;
    public void SetFont(PdfFont font) => _font = font;
    public void SetFontColor(PdfColor color) => _color = color;
    public void SetRotation(double degrees) => _rotation = degrees;
    public void SetOpacity(double opacity) => _opacity = opacity;
    public void SetAsBackground(bool background) => _background = background;

    /// <summary>
    /// The stamp is drawn into the page content, so it always shows on screen and in print.
    /// </summary>
    public void SetAsAnnotation(bool annotation) { }
    public void ShowsOnPrint(bool shows) { }
    public void ShowsOnScreen(bool shows) { }

    public void SetAlignment(HorizontalAlignment horizontal, VerticalAlignment vertical)
    {
        _horizontalAlignment = horizontal;
        _verticalAlignment = vertical;
    }

    public void SetPosition(double x, double y, bool relative)
    {
        _x = x;
        _y = y;
        _positionIsRelative = relative;
    }

    public void StampText(PdfDocument document, string text, PdfPageSet pages)
    {
        StandIns.Fonts.EnsureRegistered();
        var lines = text.Split('\n');
        Stamp(document, pages, (graphics, box) =>
        {
            var emSize = _sizeType == SizeType.e_font_size ? _width : 100;
            var font = new XFont(StandIns.Fonts.FamilyName, emSize, XFontStyleEx.Regular, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.WinAnsi));
            var widest = lines.Max(l => graphics.MeasureString(l, font).Width);
            var lineHeight = font.GetHeight();
            if (_sizeType != SizeType.e_font_size)
            {
                // The text is scaled to fit the watermark's box.
                emSize *= Math.Min(box.Width / Math.Max(widest, 1), box.Height / (lineHeight * lines.Length));
                font = new XFont(StandIns.Fonts.FamilyName, emSize, XFontStyleEx.Regular, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.WinAnsi));
                lineHeight = font.GetHeight();
            }

            var brush = new XSolidBrush(XColor.FromArgb((int)(255 * _color.A * _opacity), (int)(255 * _color.R), (int)(255 * _color.G), (int)(255 * _color.B)));
            var format = new XStringFormat
            {
                Alignment = _textAlignment == TextAlignment.e_align_left ? XStringAlignment.Near : _textAlignment == TextAlignment.e_align_right ? XStringAlignment.Far : XStringAlignment.Center,
                LineAlignment = XLineAlignment.Near
            };
            var top = box.Y + (box.Height - lineHeight * lines.Length) / 2;
            for (var i = 0; i < lines.Length; i++)
                graphics.DrawString(lines[i], font, brush, new XRect(box.X, top + i * lineHeight, box.Width, lineHeight), format);
        });
    }

    public void StampImage(PdfDocument document, PdfImage image, PdfPageSet pages)
    {
        Stamp(document, pages, (graphics, box) =>
        {
            using (var xImage = XImage.FromStream(new MemoryStream(image.Data)))
            {
                // Opacity below 1 is drawn as a white veil over the image.
                graphics.DrawImage(xImage, box);
                // The white veil only imitates the engine's opacity: page content under the stamp
                // does not show through a translucent image as it does with the engine, and it is
                // covered by white instead.
                if (_opacity < 1)
                    graphics.DrawRectangle(new XSolidBrush(XColor.FromArgb((int)(255 * (1 - _opacity)), 255, 255, 255)), box);
            }
        });
    }

    private void Stamp(PdfDocument document, PdfPageSet pages, Action<XGraphics, XRect> draw)
    {
        document.Changed();
        foreach (var pageNumber in pages.Pages.Where(n => n >= 1 && n <= document.GetPageCount()))
        {
            var page = document.Document.Pages[pageNumber - 1];
            double pageWidth = page.Width.Point, pageHeight = page.Height.Point;
            var width = _sizeType == SizeType.e_relative_scale ? pageWidth * _width : _sizeType == SizeType.e_absolute_size ? _width : pageWidth * 0.8;
            var height = _sizeType == SizeType.e_relative_scale ? pageHeight * _height : _sizeType == SizeType.e_absolute_size ? _height : pageHeight * 0.8;

            var dx = _positionIsRelative ? _x * pageWidth : _x;
            var dy = _positionIsRelative ? _y * pageHeight : _y;
            var x = _horizontalAlignment == HorizontalAlignment.e_horizontal_left ? dx
                : _horizontalAlignment == HorizontalAlignment.e_horizontal_right ? pageWidth - width - dx
                : (pageWidth - width) / 2 + dx;
            var y = _verticalAlignment == VerticalAlignment.e_vertical_top ? dy
                : _verticalAlignment == VerticalAlignment.e_vertical_bottom ? pageHeight - height - dy
                : (pageHeight - height) / 2 + dy;

            using (var graphics = XGraphics.FromPdfPage(page, _background ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append))
            {
                graphics.RotateAtTransform(-_rotation, new XPoint(x + width / 2, y + height / 2));
                draw(graphics, new XRect(x, y, width, height));
            }
        }
    }

    public void Dispose()
    {
    }
}

public static class PdfFontFactory
{
    /// <summary>
    /// The font is asked for by "Name, Style"; the stand-ins draw every font with their one font.
    /// </summary>
    public static PdfFont Create(PdfDocument document, string fontName, string text) => new PdfFont { Name = fontName };
}

public class PdfFont
{
    internal string Name;
}

public class PdfColor
{
    internal readonly double R, G, B, A;

    public PdfColor(double r, double g, double b, double a)
    {
        R = r; G = g; B = b; A = a;
    }
}

public class PdfPageSet : IDisposable
{
    internal readonly List<int> Pages = new List<int>();

    public void AddPage(int pageNumber) => Pages.Add(pageNumber);

    public void Dispose()
    {
    }
}
