/*
 * Describes a watermark image taken from a file path, a stream or a bitmap. Each source also sets
 * a Version string that tells sources apart and changes when the image changes. Streams and
 * bitmaps get a prefix, and files get a stamp built from their metadata.
 */
using System.Drawing;
using System.IO;
using GleamTech.AspNet;

namespace GleamTech.DocumentUltimate
{
    public class ImageWatermark : Watermark
    {
        internal string imageFilePath;
        internal readonly Stream imageStream;
        internal readonly Bitmap bitmap;
        private string _version;

        public ImageWatermark()
        {
        }

        public ImageWatermark(Stream imageStream, string version = null)
        {
            this.imageStream = imageStream;
            // A null version gives just "stream:", and the prefix keeps stream and bitmap versions
            // distinct.
            Version = "stream:" + version;
        }

        public ImageWatermark(Bitmap bitmap, string version = null)
        {
            this.bitmap = bitmap;
            Version = "bitmap:" + version;
        }

        public string ImageFile
        {
            get { return imageFilePath; }
            set
            {
                imageFilePath = (string)Hosting.ResolvePhysicalPath(value, null);

                try
                {
                    var fileInfo = new FileInfo(imageFilePath);
                    // The stamp joins extension, last-write ticks and byte length, so rewriting or
                    // resizing the file changes it. Reading Length of a missing file throws, which
                    // is rewrapped below.
                    Version = fileInfo.Extension + fileInfo.LastWriteTimeUtc.Ticks + fileInfo.Length;
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Could not open image file for the watermark.", ex);
                }
            }
        }

        public string Version
        {
            get { return _version; }
            private set { _version = value; }
        }
    }
}
