// Part of the stand-ins of the commercial document engines (see README: Stand-ins): draws a page of
// the stand-in page model into a bitmap with System.Drawing (libgdiplus under Mono).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;

namespace StandIns
{
    internal static class Raster
    {
        // libgdiplus draws text from one thread at a time: two threads drawing at once can crash the process.
        private static readonly object TextLock = new object();

        /// <summary>
        /// Draws only what the page model holds: its images, its line segments and its text lines
        /// in one sans-serif font at a fixed line step from the top-left margin. The fonts, styles
        /// and layout of the source document therefore do not appear in this stub, unlike in a full
        /// rendering engine.
        /// </summary>
        public static Bitmap Render(Page page, double dpi, Color? background = null, Color? foreground = null)
        {
            var scale = dpi / 72.0;
            var bitmap = new Bitmap(Math.Max(1, (int)Math.Round(page.Width * scale)), Math.Max(1, (int)Math.Round(page.Height * scale)));
            bitmap.SetResolution((float)dpi, (float)dpi);

            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(foreground ?? Color.Black, (float)Math.Max(1, scale)))
            using (var brush = new SolidBrush(foreground ?? Color.Black))
            using (var font = Fonts.CreateGdiFont(Page.FontSize * scale))
            {
                graphics.Clear(background ?? Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                foreach (var image in page.Images)
                    using (var decoded = Image.FromStream(new MemoryStream(image.Png)))
                        graphics.DrawImage(decoded, (float)(image.X * scale), (float)(image.Y * scale), (float)(image.Width * scale), (float)(image.Height * scale));

                foreach (var s in page.Segments)
                    graphics.DrawLine(pen, (float)(s[0] * scale), (float)(s[1] * scale), (float)(s[2] * scale), (float)(s[3] * scale));

                lock (TextLock)
                    for (var i = 0; i < page.Lines.Count; i++)
                        graphics.DrawString(page.Lines[i], font, brush, (float)(Page.Margin * scale), (float)((Page.Margin + i * Page.LineHeight) * scale));
            }

            return bitmap;
        }

        public static byte[] ToPng(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static ImageFormat GetImageFormat(string format)
        {
            switch (format)
            {
                case "jpg": case "jpeg": return ImageFormat.Jpeg;
                case "gif": return ImageFormat.Gif;
                case "bmp": case "dib": return ImageFormat.Bmp;
                // Metafiles cannot be written with GDI+; like the product's own image helper, the
                // stand-ins write their pages as PNG.
                default: return ImageFormat.Png;
            }
        }

        /// <summary>
        /// Writes the bitmaps as the pages of one TIFF (GDI+ under Mono cannot add TIFF frames).
        /// </summary>
        public static void SaveTiff(IEnumerable<Bitmap> pages, Stream stream)
        {
            var bitmaps = new List<Bitmap>(pages);
            using (var tiff = Tiff.ClientOpen("output.tif", "w", stream, new TiffStream()))
            {
                for (var index = 0; index < bitmaps.Count; index++)
                {
                    var bitmap = bitmaps[index];
                    tiff.SetField(TiffTag.IMAGEWIDTH, bitmap.Width);
                    tiff.SetField(TiffTag.IMAGELENGTH, bitmap.Height);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, bitmap.Height);
                    tiff.SetField(TiffTag.XRESOLUTION, bitmap.HorizontalResolution);
                    tiff.SetField(TiffTag.YRESOLUTION, bitmap.VerticalResolution);
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    tiff.SetField(TiffTag.PAGENUMBER, index, bitmaps.Count);

                    var row = new byte[bitmap.Width * 3];
                    for (var y = 0; y < bitmap.Height; y++)
                    {
                        for (var x = 0; x < bitmap.Width; x++)
                        {
                            var pixel = bitmap.GetPixel(x, y);
                            row[x * 3] = pixel.R;
                            row[x * 3 + 1] = pixel.G;
                            row[x * 3 + 2] = pixel.B;
                        }
                        tiff.WriteScanline(row, y);
                    }
                    tiff.WriteDirectory();
                }
            }
        }
    }
}
