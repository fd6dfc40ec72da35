using System.IO;

namespace GleamTech.Util
{
    /// <summary>
    /// Reads a stream from its current position to its end.
    /// </summary>
    public static class StreamExtensions
    {
        public static byte[] ToBytes(this Stream stream)
        {
            return stream.ToMemoryStream().ToArray();
        }

        /// <summary>
        /// The copy starts at position 0; the source stream is left at its end.
        /// </summary>
        public static MemoryStream ToMemoryStream(this Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
