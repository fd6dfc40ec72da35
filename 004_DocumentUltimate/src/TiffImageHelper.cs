/*
 * Provides GDI+ helpers for multi-page TIFF and raster handling. They rescale a bitmap to a new
 * DPI, split a TIFF into independent single-frame images, and write a sequence of frames back out
 * as one multi-frame TIFF. Other helpers map document formats to GDI+ image formats and read, copy
 * or apply the image property with id 274. EnumerateFrames uses the 274 helpers to carry the first
 * page's value onto later pages that lack one. Every image these helpers return or yield is a new
 * object that the caller must dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;

internal static class TiffImageHelper
{
    public static Bitmap ScaleToResolution(Image original, float resolution)
    {
        // Pixel size scales by the DPI ratio: a 1000-pixel-wide image at 300 DPI rescaled to 150
        // gives 1000 * 150 / 300 = 500 pixels, and the int cast truncates any fraction.
        int width = (int)(original.Width * resolution / original.HorizontalResolution);
        int height = (int)(original.Height * resolution / original.VerticalResolution);
        Bitmap bitmap = new Bitmap(width, height);
        // The target DPI is set before drawing because DrawImage at a point draws at the source's
        // physical size, which the new DPI turns into the scaled pixel count.
        bitmap.SetResolution(resolution, resolution);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.DrawImage(original, Point.Empty);
        }
        return bitmap;
    }

    /// <summary>
    /// This is a lazy iterator, and each step moves the source's active frame. The source must
    /// therefore stay alive and unused elsewhere until enumeration ends.
    /// </summary>
    public static IEnumerable<Image> EnumerateFrames(Image tiffImage)
    {
        int frameCount = tiffImage.GetFrameCount(FrameDimension.Page);
        PropertyItem firstPageResolutionUnitProperty = null;
        for (int i = 0; i < frameCount; i++)
        {
            tiffImage.SelectActiveFrame(FrameDimension.Page, i);
            if (i == 0)
            {
                firstPageResolutionUnitProperty = GetOrientationProperty(tiffImage);
            }
            // Not disposed here: GDI+ reads from this stream for the whole lifetime of the image.
            MemoryStream memoryStream = new MemoryStream();
            // Re-encoding the active frame into its own stream gives an image that no longer
            // depends on the source's frame cursor.
            tiffImage.Save(memoryStream, ImageFormat.Tiff);
            memoryStream.Position = 0L;
            Image image = Image.FromStream(memoryStream);
            // A later page receives the first page's property 274 only when it has none of its
            // own, and only if the first page had one.
            if (i > 0 && firstPageResolutionUnitProperty != null)
            {
                SetOrientationProperty(image, firstPageResolutionUnitProperty, overwrite: false);
            }
            yield return image;
        }
    }

    public static void SaveMultiFrameTiff(IEnumerable<Image> frames, Stream outputStream, bool disposeFrames = false, EncoderValue compressionType = EncoderValue.CompressionLZW)
    {
        // Both public overloads funnel into one private writer that branches on whether the output
        // is a stream or a path.
        SaveMultiFrameTiff(frames, (object)outputStream, disposeFrames, compressionType);
    }

    public static void SaveMultiFrameTiff(IEnumerable<Image> frames, string outputFile, bool disposeFrames = false, EncoderValue compressionType = EncoderValue.CompressionLZW)
    {
        SaveMultiFrameTiff(frames, (object)outputFile, disposeFrames, compressionType);
    }

    private static void SaveMultiFrameTiff(IEnumerable<Image> frames, object output, bool disposeFrames, EncoderValue compressionType)
    {
        // First throws if no installed encoder reports the TIFF MIME type.
        ImageCodecInfo encoder = ImageCodecInfo.GetImageEncoders().First((ImageCodecInfo codec) => codec.MimeType == "image/tiff");
        Encoder saveFlag = Encoder.SaveFlag;
        EncoderParameters encoderParameters = new EncoderParameters(2);
        // The first frame is saved with flag value 18, later frames are added to it with 23, and
        // the closing SaveAdd after the loop passes 20. Every append goes through the first
        // frame's image.
        encoderParameters.Param[0] = new EncoderParameter(saveFlag, 18L);
        encoderParameters.Param[1] = new EncoderParameter(Encoder.Compression, (long)compressionType);
        Image image = null;
        int num = 0;
        foreach (Image frame in frames)
        {
            if (num == 0)
            {
                image = frame;
                if (output is Stream stream)
                {
                    image.Save(stream, encoder, encoderParameters);
                }
                else
                {
                    image.Save((string)output, encoder, encoderParameters);
                }
            }
            else
            {
                encoderParameters.Param[0] = new EncoderParameter(saveFlag, 23L);
                try
                {
                    // When disposeFrames is set, each later frame is disposed right after it is
                    // appended, even if appending throws; the first frame is kept until the
                    // closing call.
                    image?.SaveAdd(frame, encoderParameters);
                }
                finally
                {
                    if (disposeFrames)
                    {
                        frame.Dispose();
                    }
                }
            }
            num++;
        }
        // With no frames, image stays null and nothing is written, so a path target gets no file
        // at all.
        if (image != null)
        {
            encoderParameters.Param[0] = new EncoderParameter(saveFlag, 20L);
            try
            {
                image.SaveAdd(encoderParameters);
            }
            finally
            {
                if (disposeFrames)
                {
                    image.Dispose();
                }
            }
        }
    }

    public static ImageFormat GetImageFormat(DocumentFormat documentFormat)
    {
        switch (documentFormat)
        {
            case DocumentFormat.Tif:
                return ImageFormat.Tiff;
            case DocumentFormat.Jpg:
                return ImageFormat.Jpeg;
            case DocumentFormat.Png:
                return ImageFormat.Png;
            case DocumentFormat.Gif:
                return ImageFormat.Gif;
            case DocumentFormat.Bmp:
                return ImageFormat.Bmp;
            // EMF, WMF and every unlisted format all map to PNG, so callers always receive a
            // raster format.
            case DocumentFormat.Emf:
                return ImageFormat.Png;
            case DocumentFormat.Wmf:
                return ImageFormat.Png;
            default:
                return ImageFormat.Png;
        }
    }

    public static PropertyItem GetOrientationProperty(Image image)
    {
        // Checking the id list first returns null instead of hitting the exception that
        // GetPropertyItem raises for an absent id.
        if (!image.PropertyIdList.Contains(274))
        {
            return null;
        }
        return image.GetPropertyItem(274);
    }

    public static void SetOrientationProperty(Image image, PropertyItem propertyItem, bool overwrite)
    {
        // With overwrite false an existing value wins; otherwise the supplied item is added or
        // replaces the current one.
        if (!overwrite && image.PropertyIdList.Contains(274))
        {
            return;
        }
        image.SetPropertyItem(propertyItem);
    }

    public static void ApplyOrientation(Image image)
    {
        PropertyItem propertyItem = GetOrientationProperty(image);
        if (propertyItem == null)
        {
            return;
        }
        // The first two bytes of the property value are read as an unsigned 16-bit number.
        ushort num = BitConverter.ToUInt16(propertyItem.Value, 0);
        RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;
        // Values 3 and 4 rotate 180, 5 and 6 rotate 90, and 7 and 8 rotate 270. The next switch
        // adds a horizontal flip for 2, 4, 5 and 7, so 5 becomes Rotate90FlipX. Value 1 and
        // anything outside 2 to 8 leave the image unchanged.
        switch (num)
        {
            case 3:
            case 4:
                rotateFlipType = RotateFlipType.Rotate180FlipNone;
                break;
            case 5:
            case 6:
                rotateFlipType = RotateFlipType.Rotate90FlipNone;
                break;
            case 7:
            case 8:
                rotateFlipType = RotateFlipType.Rotate270FlipNone;
                break;
        }
        switch (num)
        {
            case 2:
            case 4:
            case 5:
            case 7:
                rotateFlipType |= RotateFlipType.RotateNoneFlipX;
                break;
        }
        // RotateFlip is skipped when nothing would change; the property itself is left on the
        // image in every case.
        if (rotateFlipType != RotateFlipType.RotateNoneFlipNone)
        {
            image.RotateFlip(rotateFlipType);
        }
    }

    public static void CopyOrientation(Image fromImage, Image toImage)
    {
        // If the source lacks property 274, toImage is left untouched; otherwise it receives the
        // same item.
        if (!fromImage.PropertyIdList.Contains(274))
        {
            return;
        }
        PropertyItem propertyItem = fromImage.GetPropertyItem(274);
        toImage.SetPropertyItem(propertyItem);
    }
}
