/*
 * Static GDI+ helpers for the engines. They rescale images to a new resolution, read and write
 * multi-page TIFFs, map document formats to ImageFormat values, and undo orientation stored in
 * image property 0x0112. The TIFF writer saves the first frame, appends each later frame to it,
 * and finishes with a flush, reusing one EncoderParameters set throughout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;

static class ImageHelper
{
    /// <summary>
    /// Pixel size scales by target DPI over source DPI and is truncated: 800 px at 96 DPI rescaled
    /// to 300 gives 2500 px. The new resolution is set before drawing, so the original, drawn at
    /// its physical size, fills the bitmap.
    /// </summary>
    public static Bitmap Rescale(Image original, float resolution)
    {
        int width = (int)(original.Width * resolution / original.HorizontalResolution);
        int height = (int)(original.Height * resolution / original.VerticalResolution);

        var bitmap = new Bitmap(width, height);
        bitmap.SetResolution(resolution, resolution);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.DrawImage(original, Point.Empty);
        }
        return bitmap;
    }
    /// <summary>
    /// Yields the same Bitmap every time with a different page active, so each frame must be used
    /// before the next is requested.
    /// </summary>
    public static IEnumerable<Bitmap> EnumerateFrames(Bitmap tiffImage)
    {
        int totalFrames = tiffImage.GetFrameCount(FrameDimension.Page);

        for (int i = 0; i < totalFrames; i++)
        {
            tiffImage.SelectActiveFrame(FrameDimension.Page, i);
            yield return tiffImage;
        }
    }

    public static void SaveMultiFrame(IEnumerable<Image> frames, Stream outputStream,
        bool disposeFrames = false, EncoderValue compressionType = EncoderValue.CompressionLZW)
    {
        SaveMultiFrame(frames, (object)outputStream, disposeFrames, compressionType);
    }

    public static void SaveMultiFrame(IEnumerable<Image> frames, string outputFile,
        bool disposeFrames = false, EncoderValue compressionType = EncoderValue.CompressionLZW)
    {
        SaveMultiFrame(frames, (object)outputFile, disposeFrames, compressionType);
    }

    private static void SaveMultiFrame(IEnumerable<Image> frames, object output,
        bool disposeFrames, EncoderValue compressionType)
    {
        // First throws if no TIFF encoder is installed.
        var tiffCodecInfo = ImageCodecInfo.GetImageEncoders().First(codec =>
            codec.MimeType == "image/tiff");

        var encoderSaveFlag = Encoder.SaveFlag;
        var encoderParameters = new EncoderParameters(2);
        encoderParameters.Param[0] = new EncoderParameter(encoderSaveFlag, (long)EncoderValue.MultiFrame);
        encoderParameters.Param[1] = new EncoderParameter(Encoder.Compression, (long)compressionType);

        Image firstFrame = null;
        int frameIndex = 0;

        foreach (var frame in frames)
        {
            if (frameIndex == 0)
            {
                // The first frame is saved directly with the MultiFrame flag and stays open as the
                // target of every later SaveAdd.
                firstFrame = frame;
                {
                    var stream = output as Stream;
                    if (stream != null)
                        firstFrame.Save(stream, tiffCodecInfo, encoderParameters);
                    else
                        firstFrame.Save((string)output, tiffCodecInfo, encoderParameters);
                }
            }
            else
            {
                // Later frames switch the save flag to FrameDimensionPage, while compression stays
                // unchanged. With disposeFrames, each added frame is disposed right after it is
                // appended, even if SaveAdd throws.
                encoderParameters.Param[0] = new EncoderParameter(encoderSaveFlag, (long)EncoderValue.FrameDimensionPage);

                try
                {
                    if (firstFrame != null)
                        firstFrame.SaveAdd(frame, encoderParameters);
                }
                finally
                {
                    if (disposeFrames)
                        frame.Dispose();
                }
            }

            frameIndex++;
        }

        // An empty sequence writes nothing. Flush completes the file, and only then is the first
        // frame disposed.
        if (firstFrame != null)
        {
            encoderParameters.Param[0] = new EncoderParameter(encoderSaveFlag, (long)EncoderValue.Flush);

            try
            {
                firstFrame.SaveAdd(encoderParameters);
            }
            finally
            {
                if (disposeFrames)
                    firstFrame.Dispose();
            }
        }
    }


    public static ImageFormat ToImageFormat(DocumentFormat documentFormat)
    {
        switch (documentFormat)
        {
            case DocumentFormat.Tif: return ImageFormat.Tiff;
            case DocumentFormat.Jpg: return ImageFormat.Jpeg;
            case DocumentFormat.Png: return ImageFormat.Png;
            case DocumentFormat.Gif: return ImageFormat.Gif;
            case DocumentFormat.Bmp: return ImageFormat.Bmp;
            case DocumentFormat.Emf: return ImageFormat.Emf;
            case DocumentFormat.Wmf: return ImageFormat.Wmf;
            // Formats with no GDI+ counterpart give null.
            default: return null;
        }
    }

    public static void ApplyExifRotation(Image image)
    {
        if (!image.PropertyIdList.Contains(0x0112)) return;

        // The first two bytes are read as an unsigned 16-bit value in machine byte order.
        var rotationValue = (int)BitConverter.ToUInt16(image.GetPropertyItem(0x0112).Value, 0);
        var rotation = RotateFlipType.RotateNoneFlipNone;

        // 3 and 4 rotate 180°, 5 and 6 rotate 90°, and 7 and 8 rotate 270°; 2, 4, 5 and 7 also add
        // a horizontal flip, so 5 becomes Rotate90FlipX. Any other value leaves the image
        // untouched.
        if (rotationValue == 3 || rotationValue == 4)
            rotation = RotateFlipType.Rotate180FlipNone;
        else if (rotationValue == 5 || rotationValue == 6)
            rotation = RotateFlipType.Rotate90FlipNone;
        else if (rotationValue == 7 || rotationValue == 8)
            rotation = RotateFlipType.Rotate270FlipNone;

        if (rotationValue == 2 || rotationValue == 4 || rotationValue == 5 || rotationValue == 7)
            rotation |= RotateFlipType.RotateNoneFlipX;

        if (rotation != RotateFlipType.RotateNoneFlipNone)
            image.RotateFlip(rotation);
    }
}
