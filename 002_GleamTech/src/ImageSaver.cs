/*
 * Writes a GDI+ image to a stream as TIFF and keeps every page. A single-page image is saved
 * directly, while a multi-page one is written frame by frame through the TIFF encoder.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

internal class ImageSaver
{
    public static bool HasEncoder(ImageFormat imageFormat)
    {
        return ImageCodecInfo.GetImageEncoders().Any(codec => codec.FormatID == imageFormat.Guid);
    }

    public static void SaveAsMultiPageTiff(Image image, Stream outputStream)
    {
        var frameCount = image.GetFrameCount(FrameDimension.Page);
        if (frameCount == 1)
        {
            image.Save(outputStream, ImageFormat.Tiff);
            return;
        }

        // First throws InvalidOperationException when no TIFF encoder is installed; HasEncoder can
        // check for one beforehand.
        var tiffCodec = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Tiff.Guid);
        var saveFlag = Encoder.SaveFlag;
        var encoderParameters = new EncoderParameters(1);
        encoderParameters.Param[0] = new EncoderParameter(saveFlag, (long)EncoderValue.MultiFrame);

        for (var frameIndex = 0; frameIndex < frameCount; frameIndex++)
        {
            image.SelectActiveFrame(FrameDimension.Page, frameIndex);
            if (frameIndex == 0)
            {
                // Page 0 opens the multi-frame file, and later pages are appended to it.
                image.Save(outputStream, tiffCodec, encoderParameters);
            }
            else
            {
                encoderParameters.Param[0] = new EncoderParameter(saveFlag, (long)EncoderValue.FrameDimensionPage);
                image.SaveAdd(image, encoderParameters);
            }
        }

        // The Flush value closes the multi-frame sequence that the first Save began.
        encoderParameters.Param[0] = new EncoderParameter(saveFlag, (long)EncoderValue.Flush);
        image.SaveAdd(encoderParameters);
    }
}
