using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;

internal static class ImageTools
{
    /// <summary>
    /// Returns a new cloned bitmap of the provided image with the specified resolution.
    /// You should dispose the returned bitmap.
    /// </summary>
    public static Bitmap ResampleBitmap(Image original, float resolution)
    {
        // Scales pixel size by target DPI over source DPI, e.g. a 960-pixel width at 96 DPI
        // resampled to 300 DPI gives 3000 pixels; the cast truncates toward zero.
        var width = (int) (original.Width*resolution/original.HorizontalResolution);
        var height = (int) (original.Height*resolution/original.VerticalResolution);
        var result = new Bitmap(width, height);
        // Without this the new bitmap keeps the default screen DPI and the size change would not
        // be reflected in its resolution metadata.
        result.SetResolution(resolution, resolution);

        using (var graphics = Graphics.FromImage(result))
            graphics.DrawImage(original, Point.Empty);

        return result;
    }

    /// <summary>
    /// Returns multiple frames of a multipage tiff image bitmap as bitmaps.
    /// The ownership of the returned Image objects belongs to the tiffImage because of GDI+ limitations.
    /// </summary>
    [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
    public static IEnumerable<Bitmap> EnumerateFrames(Bitmap tiffImage)
    {
        // A single-page image reports one frame, so the loop still yields it once.
        int amountPages = tiffImage.GetFrameCount(FrameDimension.Page);

        for (int pageIndex = 0; pageIndex < amountPages; pageIndex++)
        {
            // Every yield returns the same Bitmap instance; a caller that keeps a reference sees
            // whatever frame was selected last, so each frame must be used before the enumeration
            // moves on.
            tiffImage.SelectActiveFrame(FrameDimension.Page, pageIndex);
            yield return tiffImage;
        }
    }

    /// <summary>
    /// Saves the frames of images to the specified output as a multi-page TIFF, with the specified compression.
    /// </summary>
    /// <param name="frames">The frames.</param>
    /// <param name="outputStream">The output stream to save to.</param>
    /// <param name="disposeFrames">if set to <c>true</c> frames are disposed after they are used.</param>
    /// <param name="compressionType">Type of the compression.</param>
    public static void SaveFrames(IEnumerable<Image> frames, Stream outputStream, bool disposeFrames = false, EncoderValue compressionType = EncoderValue.CompressionLZW)
    {
        SaveFrames(frames, (object) outputStream, disposeFrames, compressionType);
    }

    /// <summary>
    /// Saves the frames of images to the specified output as a multi-page TIFF, with the specified compression.
    /// </summary>
    /// <param name="frames">The frames.</param>
    /// <param name="outputFile">The output file path to save to.</param>
    /// <param name="disposeFrames">if set to <c>true</c> frames are disposed after they are used.</param>
    /// <param name="compressionType">Type of the compression.</param>
    public static void SaveFrames(IEnumerable<Image> frames, string outputFile, bool disposeFrames = false, EncoderValue compressionType = EncoderValue.CompressionLZW)
    {
        SaveFrames(frames, (object) outputFile, disposeFrames, compressionType);
    }

    private static void SaveFrames(IEnumerable<Image> frames, object output, bool disposeFrames, EncoderValue compressionType)
    {

        // First throws if no TIFF encoder is registered with GDI+.
        var imageCodecInfo = ImageCodecInfo.GetImageEncoders().First(codec => codec.MimeType == "image/tiff");
        var encoder = Encoder.SaveFlag;
        var encoderParameters = new EncoderParameters(2);
        // The first frame must be saved with MultiFrame so that later SaveAdd calls append pages
        // to the same file or stream.
        encoderParameters.Param[0] = new EncoderParameter(encoder, (long) EncoderValue.MultiFrame);
        encoderParameters.Param[1] = new EncoderParameter(Encoder.Compression, (long) compressionType);

        Image firstFrame = null;

        var index = 0;
        foreach (var frame in frames)
        {
            // The first frame opens the output and is kept as the handle for all later appends, so
            // it is disposed only after the final flush.
            if (index == 0)
            {
                firstFrame = frame;
                if (output is Stream)
                    firstFrame.Save((Stream) output, imageCodecInfo, encoderParameters);
                else
                    firstFrame.Save((string) output, imageCodecInfo, encoderParameters);
            }
            else
            {
                // Later pages are appended with FrameDimensionPage; the compression parameter set
                // earlier is reused for every page.
                encoderParameters.Param[0] = new EncoderParameter(encoder, (long) EncoderValue.FrameDimensionPage);

                try
                {
                    // The frame is still disposed when the append throws, so a failure partway
                    // through does not leak the remaining frames.
                    if (firstFrame != null)
                        firstFrame.SaveAdd(frame, encoderParameters);
                }
                finally
                {
                    if (disposeFrames)
                        frame.Dispose();
                }
            }

            index++;
        }

        // An empty frame sequence leaves firstFrame null, and nothing is written to the output.
        if (firstFrame != null)
        {
            // Flush finalizes the multi-page TIFF; without it the output stays incomplete.
            encoderParameters.Param[0] = new EncoderParameter(encoder, (long) EncoderValue.Flush);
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
            case DocumentFormat.Emf:
                return ImageFormat.Emf;
            case DocumentFormat.Wmf:
                return ImageFormat.Wmf;
        }

        // Formats with no GDI+ equivalent return null, which callers must handle.
        return null;
    }

    public static void ApplyExifOrientation(Image image)
    {
        // 0x0112 is the EXIF Orientation tag; images without it are left unchanged.
        if (!image.PropertyIdList.Contains(0x0112))
            return;

        // The tag holds a 16-bit value; values outside 2 to 8 leave flipType at no change.
        int orientation = BitConverter.ToUInt16(image.GetPropertyItem(0x0112).Value, 0);
        var flipType = RotateFlipType.RotateNoneFlipNone;

        if (orientation == 3 || orientation == 4)
            flipType = RotateFlipType.Rotate180FlipNone;
        else if (orientation == 5 || orientation == 6)
            flipType = RotateFlipType.Rotate90FlipNone;
        else if (orientation == 7 || orientation == 8)
            flipType = RotateFlipType.Rotate270FlipNone;

        // Orientations 2, 4, 5 and 7 are mirrored, so a horizontal flip is combined with the
        // rotation chosen above, e.g. 5 becomes Rotate90FlipX.
        if (orientation == 2 || orientation == 4 || orientation == 5 || orientation == 7)
            flipType |= RotateFlipType.RotateNoneFlipX;

        if (flipType != RotateFlipType.RotateNoneFlipNone)
            image.RotateFlip(flipType);
    }

    public static byte[] ToByteArray(Bitmap bitmap, ImageFormat format = null)
    {
        using (var memoryStream = new MemoryStream())
        {
            // PNG is used when no format is given.
            bitmap.Save(memoryStream, format ?? ImageFormat.Png);
            return memoryStream.ToArray();
        }
    }
}
