using System;
using System.IO;
using System.Text;

namespace GleamTech.Web.AjaxUpload
{
    /// <summary>
    /// A window over a multipart request body that AjaxUploadDataSaver reads line by line (part
    /// headers) or up to a delimiter (part data), so a part of any size passes through a fixed buffer.
    /// It also holds what the saver produces: LoadFormCode, the body without the file's data.
    /// </summary>
    public sealed class AjaxSaveUploadDataBuffer : IDisposable
    {
        private static readonly byte[] LineEnd = { 13, 10 };

        private readonly Stream inputStream;
        private byte[] window = new byte[81920];
        private int start;
        private int end;

        public AjaxSaveUploadDataBuffer(Stream inputStream, long contentLength, Encoding encoding, string boundary, UploadProgress uploadProgress)
        {
            this.inputStream = inputStream;
            ContentLength = contentLength;
            Encoding = encoding;
            Boundary = boundary;
            UploadProgress = uploadProgress;
        }

        public long ContentLength { get; private set; }
        public Encoding Encoding { get; private set; }

        /// <summary>
        /// The part delimiter: "--" and the boundary of the Content-Type header.
        /// </summary>
        public string Boundary { get; private set; }

        public UploadProgress UploadProgress { get; private set; }
        public string LoadFormCode { get; internal set; }

        /// <summary>
        /// Reads up to the next CRLF (consumed, not returned); null when the body has ended.
        /// </summary>
        public string ReadLine()
        {
            var lineBytes = new MemoryStream();
            var found = CopyUntil(LineEnd, (bytes, offset, count) => lineBytes.Write(bytes, offset, count));
            if (!found && lineBytes.Length == 0)
                return null;

            return Encoding.GetString(lineBytes.ToArray());
        }

        /// <summary>
        /// Hands the bytes up to the delimiter to the callback and consumes the delimiter; returns
        /// false when the body ends before it.
        /// </summary>
        public bool CopyUntil(byte[] delimiter, Action<byte[], int, int> onData)
        {
            while (true)
            {
                var index = IndexOf(delimiter);
                if (index >= 0)
                {
                    if (index > start)
                        onData(window, start, index - start);
                    start = index + delimiter.Length;
                    return true;
                }

                // Bytes that may be the beginning of the delimiter stay in the window.
                var safeCount = end - start - (delimiter.Length - 1);
                if (safeCount > 0)
                {
                    onData(window, start, safeCount);
                    start += safeCount;
                }

                if (!Fill())
                {
                    if (end > start)
                        onData(window, start, end - start);
                    start = end;
                    return false;
                }
            }
        }

        private int IndexOf(byte[] delimiter)
        {
            for (var i = start; i <= end - delimiter.Length; i++)
            {
                var j = 0;
                while (j < delimiter.Length && window[i + j] == delimiter[j])
                    j++;
                if (j == delimiter.Length)
                    return i;
            }

            return -1;
        }

        private bool Fill()
        {
            if (start > 0)
            {
                Buffer.BlockCopy(window, start, window, 0, end - start);
                end -= start;
                start = 0;
            }

            var read = inputStream.Read(window, end, window.Length - end);
            end += read;
            return read > 0;
        }

        public void Dispose()
        {
            window = null;

            // A file left open by a failed save is closed, so its partial data can be deleted.
            if (UploadProgress.UploadInfo != null && UploadProgress.UploadInfo.FileStream != null)
                UploadProgress.UploadInfo.FileStream.Dispose();
        }
    }
}
