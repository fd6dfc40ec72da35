// Stand-in for the commercial imaging engine (EngineImage and its kinds, raster helpers, namespaces
// ImagingEngine.FileFormats.* and ImagingEngine.ImageOptions), called by ImageConverter.cs. Raster
// images are read and written with System.Drawing (libgdiplus under Mono), SVG through the
// stand-ins' page model; PSD, WebP, JPEG 2000, DjVu and DICOM cannot be read by the stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ImagingEngine.FileFormats.Bmp;
using ImagingEngine.FileFormats.Tiff;
using ImagingEngine.ImageOptions;
using StandIns;

public class EngineImage : IDisposable
{
    internal Bitmap Bitmap;
    internal StandIns.Page VectorPage;

    protected EngineImage()
    {
    }

    internal EngineImage(Bitmap bitmap) => Bitmap = bitmap;

    public int Width => VectorPage != null ? (int)VectorPage.Width : Bitmap.Width;

    public int Height => VectorPage != null ? (int)VectorPage.Height : Bitmap.Height;

    public static EngineImage Load(string path)
    {
        using (var stream = File.OpenRead(path))
            return Load(stream);
    }

    public static EngineImage Load(Stream stream)
    {
        var data = (MemoryStream)Reader.ToSeekable(stream);
        var head = data.ToArray().Take(256).ToArray();
        var text = System.Text.Encoding.ASCII.GetString(head);
        if (text.Contains("<svg") || text.StartsWith("<?xml"))
            return new EngineImage { VectorPage = Reader.Read(data, "svg")[0] };

        Image image;
        try
        {
            image = Image.FromStream(data);
        }
        catch (ArgumentException ex)
        {
            throw new NotSupportedException("The imaging engine stand-in cannot read this image format.", ex);
        }

        if (image.RawFormat.Guid == ImageFormat.Tiff.Guid)
            return new TiffImage(image);
        return new EngineImage(new Bitmap(image));
    }

    /// <summary>
    /// Saves the image (all frames for TIFF and PDF, else the active one) in the format of the options.
    /// </summary>
    public void Save(string path, SaveOptions2 options)
    {
        using (var stream = File.Create(path))
            Save(stream, options);
    }

    public void Save(Stream stream, SaveOptions2 options)
    {
        var dpi = options.ResolutionSettings?.HorizontalResolution ?? 96;
        var pages = AllFrames().Select(ToPage).ToList();
        switch (options)
        {
            case PdfOptions _:
                Writer.Write(pages, "pdf", stream);
                break;
            case ImagingEngine.ImageOptions.TiffSaveOptions _:
                Writer.Write(pages, "tif", stream, dpi);
                break;
            case SvgOptions _:
                Writer.Write(new[] { ToPage(Active()) }, "svg", stream);
                break;
            case JpegSaveOptions _: SaveActive(stream, ImageFormat.Jpeg, dpi); break;
            case PngSaveOptions _: SaveActive(stream, ImageFormat.Png, dpi); break;
            case GifSaveOptions _: SaveActive(stream, ImageFormat.Gif, dpi); break;
            case BmpSaveOptions _: SaveActive(stream, ImageFormat.Bmp, dpi); break;
            // Metafiles cannot be written with GDI+; like the product's image helper, PNG is written.
            case WmfSaveOptions _: SaveActive(stream, ImageFormat.Png, dpi); break;
            default:
                // PsdSaveOptions, Jpeg2000SaveOptions and WebPSaveOptions end up here, so the stub
                // throws for those formats even though the engine provides option classes for
                // writing them.
                throw new NotSupportedException("The imaging engine stand-in cannot write " + options.GetType().Name.Replace("SaveOptions", "") + " images.");
        }
    }

    public virtual void Dispose()
    {
        Bitmap?.Dispose();
        Bitmap = null;
    }

    internal virtual IEnumerable<EngineImage> AllFrames() => new[] { this };

    internal virtual EngineImage Active() => this;

    private void SaveActive(Stream stream, ImageFormat format, double dpi)
    {
        var active = Active();
        using (var bitmap = active.VectorPage != null ? Raster.Render(active.VectorPage, dpi) : new Bitmap(active.Bitmap))
        {
            bitmap.SetResolution((float)dpi, (float)dpi);
            bitmap.Save(stream, format);
        }
    }

    private static StandIns.Page ToPage(EngineImage image) => image.VectorPage ?? Reader.ImagePage(image.Bitmap);
}

public class ImageCanvas
{
    private readonly BmpImage _image;

    public ImageCanvas(BmpImage image) => _image = image;

    public void FillRectangle(SolidColorBrush brush, Rectangle bounds)
    {
        using (var graphics = Graphics.FromImage(_image.Bitmap))
        using (var gdiBrush = new SolidBrush(brush.Color.Color))
            graphics.FillRectangle(gdiBrush, bounds);
    }

    public void DrawImageUnscaled(EngineImage image, int x, int y)
    {
        using (var graphics = Graphics.FromImage(_image.Bitmap))
            graphics.DrawImageUnscaled(image.Bitmap, x, y);
    }
}

public class SolidColorBrush
{
    public SolidColorBrush(PixelColor color) => Color = color;

    internal PixelColor Color { get; }
}

public class PixelColor
{
    internal PixelColor(Color color) => Color = color;

    internal Color Color { get; }

    public static PixelColor Black { get; } = new PixelColor(System.Drawing.Color.Black);
}

public static class GdiBridge
{
    public static Image ToGdiImage(EngineImage image) => image.VectorPage != null ? Raster.Render(image.VectorPage, 96) : new Bitmap(image.Bitmap);
}

namespace ImagingEngine.FileFormats.Tiff
{
    public class TiffImage : EngineImage
    {
        internal TiffImage(Image image)
        {
            var count = image.GetFrameCount(FrameDimension.Page);
            Frames = Enumerable.Range(0, count).Select(i =>
            {
                image.SelectActiveFrame(FrameDimension.Page, i);
                return new TiffFrame(new Bitmap(image));
            }).ToArray();
            ActiveFrame = Frames[0];
            Bitmap = ActiveFrame.Bitmap;
        }

        public TiffFrame[] Frames { get; }

        public TiffFrame ActiveFrame { get; set; }

        internal override IEnumerable<EngineImage> AllFrames() => Frames;

        internal override EngineImage Active() => ActiveFrame;
    }

    public class TiffFrame : EngineImage
    {
        internal TiffFrame(Bitmap bitmap) : base(bitmap)
        {
        }

        public Rectangle Bounds => new Rectangle(0, 0, Bitmap.Width, Bitmap.Height);

        public int[] LoadPixels(Rectangle bounds)
        {
            var pixels = new int[bounds.Width * bounds.Height];
            for (var y = 0; y < bounds.Height; y++)
                for (var x = 0; x < bounds.Width; x++)
                    pixels[y * bounds.Width + x] = Bitmap.GetPixel(bounds.X + x, bounds.Y + y).ToArgb();
            return pixels;
        }
    }
}

namespace ImagingEngine.FileFormats.Djvu
{
    public class DjvuImage : EngineImage
    {
        /// <summary>
        /// With only a private constructor and no factory method, the stub never produces a
        /// DjvuImage, so Pages stays empty and ActivePage stays null.
        /// </summary>
        private DjvuImage()
        {
        }

        public EngineImage[] Pages { get; } = new EngineImage[0];

        public EngineImage ActivePage { get; set; }
    }
}

namespace ImagingEngine.FileFormats.Dicom
{
    public class DicomImage : EngineImage
    {
        public DicomImage(Stream stream) => throw new NotSupportedException("The imaging engine stand-in cannot read DICOM images.");

        public EngineImage[] DicomPages { get; } = new EngineImage[0];

        public EngineImage ActivePage { get; set; }
    }
}

namespace ImagingEngine.FileFormats.Bmp
{
    public class BmpImage : EngineImage
    {
        public BmpImage(int width, int height) : base(new Bitmap(width, height))
        {
        }

        public Rectangle Bounds => new Rectangle(0, 0, Bitmap.Width, Bitmap.Height);

        public void SavePixels(Rectangle bounds, int[] pixels)
        {
            for (var y = 0; y < bounds.Height; y++)
                for (var x = 0; x < bounds.Width; x++)
                    Bitmap.SetPixel(bounds.X + x, bounds.Y + y, Color.FromArgb(pixels[y * bounds.Width + x]));
        }
    }
}

namespace ImagingEngine.ImageOptions
{
    public abstract class SaveOptions2
    {
        public VectorRasterizationOptions VectorRasterizationOptions { get; set; }
        public MultiPageOptions MultiPageOptions { get; set; }
        public ResolutionSettings ResolutionSettings { get; set; }
    }

    public class PdfOptions : SaveOptions2 { }
    /// <summary>
    /// The compression argument is discarded and nothing else in this class is read, so the TIFF
    /// that Save writes does not depend on it.
    /// </summary>
    public class TiffSaveOptions : SaveOptions2 { public TiffSaveOptions(TiffCompression compression) { } }
    public class SvgOptions : SaveOptions2 { }
    public class PsdSaveOptions : SaveOptions2 { }
    public class JpegSaveOptions : SaveOptions2 { }
    /// <summary>
    /// Codec is stored but never read, and Save throws for this options class anyway because it
    /// falls to the default case.
    /// </summary>
    public class Jpeg2000SaveOptions : SaveOptions2 { public Jpeg2000Codec Codec { get; set; } }
    public class PngSaveOptions : SaveOptions2 { }
    public class GifSaveOptions : SaveOptions2 { }
    public class WebPSaveOptions : SaveOptions2 { }
    public class BmpSaveOptions : SaveOptions2 { }
    public class WmfSaveOptions : SaveOptions2 { }

    public enum TiffCompression { MultiPage }

    public enum Jpeg2000Codec { J2k, Jp2 }

    public abstract class VectorRasterizationOptions
    {
        public float PageWidth { get; set; }
        public float PageHeight { get; set; }
    }

    public class SvgRasterizationOptions : VectorRasterizationOptions { }
    public class EmfRasterizationOptions : VectorRasterizationOptions { }
    public class WmfRasterizationOptions : VectorRasterizationOptions { }

    public abstract class MultiPageOptions { }
    public class DjvuMultiPageOptions : MultiPageOptions { }

    public class ResolutionSettings
    {
        public ResolutionSettings(double horizontalResolution, double verticalResolution)
        {
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
        }

        public double HorizontalResolution { get; }
        public double VerticalResolution { get; }
    }
}
