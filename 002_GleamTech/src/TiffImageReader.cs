/*
 * Decodes every page (directory) of a TIFF stream with LibTiff.Net into packed 32-bit RGBA pixel
 * arrays in top-left order. It also keeps the raw values of a fixed set of tags for each page. The
 * static constructor installs a handler that discards LibTiff's warnings and errors before any
 * read, so failures surface only through return values and the exceptions thrown here. Any
 * exception during reading is wrapped in one with a generic message, with the cause kept as the
 * inner exception.
 */
using System;
using System.Collections.Generic;

internal static class TiffImageReader
{
    static TiffImageReader()
    {
        // Tiff.SetErrorHandler is static, so the silent handler applies beyond this class as well.
        BitMiracle.LibTiff.Classic.Tiff.SetErrorHandler(new SilentTiffErrorHandler());
    }

    /// <summary>
    /// The values are TIFF tag numbers that ReadTiffFrames casts directly to LibTiff's TiffTag, so
    /// each one must match the number TIFF assigns to that tag.
    /// </summary>
    public enum TiffFieldTag
    {
        BitsPerSample = 258,
        SamplesPerPixel = 277,
        Compression = 259,
        PhotometricInterpretation = 262,
        Predictor = 317,
        InkSet = 332,
        ResolutionUnit = 296,
        XResolution = 282,
        YResolution = 283,
        Orientation = 274
    }

    public static TiffFrame[] ReadTiffFrames(System.IO.Stream tiffStream)
    {
        try
        {
            var frames = new List<TiffFrame>();

            using (var tiff = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("in-memory", "r", tiffStream, new BitMiracle.LibTiff.Classic.TiffStream()))
            {
                short frameCount = tiff.NumberOfDirectories();
                for (short frameNumber = 0; frameNumber < frameCount; frameNumber++)
                {
                    tiff.SetDirectory(frameNumber);

                    var frameWidth = tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGEWIDTH)[0].ToInt();
                    var frameHeight = tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGELENGTH)[0].ToInt();

                    // Guards the pixel buffer size. For example, 50000x50000 gives 2,500,000,000,
                    // which is above int.MaxValue (2,147,483,647), so the int product frame.Width
                    // * frame.Height would overflow.
                    if (frameWidth <= 0 || frameHeight <= 0 || (long)frameWidth * frameHeight > int.MaxValue)
                        throw new Exception(string.Format("Invalid dimensions {0}x{1} for TIFF frame {2}.", frameWidth, frameHeight, frameNumber));

                    var frame = new TiffFrame
                    {
                        Index = frameNumber,
                        Width = frameWidth,
                        Height = frameHeight
                    };

                    foreach (var tag in GleamTech.Util.Enum<TiffFieldTag>.GetValues())
                    {
                        var tagValue = tiff.GetField((BitMiracle.LibTiff.Classic.TiffTag)tag);
                        if (tagValue != null)
                            frame.FieldValues[tag] = tagValue;
                    }

                    frame.Pixels = new int[frame.Width * frame.Height];
                    // The page's own Orientation value was already captured in FieldValues by the
                    // loop above.
                    tiff.SetField(BitMiracle.LibTiff.Classic.TiffTag.ORIENTATION, BitMiracle.LibTiff.Classic.Orientation.TOPLEFT);
                    if (!tiff.ReadRGBAImageOriented(frame.Width, frame.Height, frame.Pixels, BitMiracle.LibTiff.Classic.Orientation.TOPLEFT))
                        throw new Exception(string.Format("Could not read TIFF frame {0}.", frame.Index));

                    frames.Add(frame);
                }
            }

            return frames.ToArray();
        }
        catch (Exception ex)
        {
            throw new Exception("Error while reading TIFF image.", ex);
        }
    }

    /// <summary>
    /// One decoded page. Pixels holds Width*Height packed RGBA values row by row from the top-left
    /// corner, and FieldValues holds only the tags the page defines, because null results from
    /// GetField are skipped.
    /// </summary>
    public class TiffFrame
    {
        public int Index;
        public int Width;
        public int Height;
        public int[] Pixels;

        public readonly Dictionary<TiffFieldTag, BitMiracle.LibTiff.Classic.FieldValue[]> FieldValues =
            new Dictionary<TiffFieldTag, BitMiracle.LibTiff.Classic.FieldValue[]>();
    }

    private class SilentTiffErrorHandler : BitMiracle.LibTiff.Classic.TiffErrorHandler
    {
        public override void WarningHandler(BitMiracle.LibTiff.Classic.Tiff tif, string method, string format, params object[] args) { }
        public override void WarningHandlerExt(BitMiracle.LibTiff.Classic.Tiff tif, object clientData, string method, string format, params object[] args) { }
        public override void ErrorHandler(BitMiracle.LibTiff.Classic.Tiff tif, string method, string format, params object[] args) { }
        public override void ErrorHandlerExt(BitMiracle.LibTiff.Classic.Tiff tif, object clientData, string method, string format, params object[] args) { }
    }
}
