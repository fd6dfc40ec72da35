using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GleamTech.Web.AjaxUpload
{
    /// <summary>
    /// Reads a multipart/form-data body through an AjaxSaveUploadDataBuffer. The data of the first file
    /// part goes to the FileStream that the upload's Saving handlers open (through UploadProgress),
    /// with its progress counted and its SHA-256 hash computed; the other parts, and the file part
    /// without its data, make up the buffer's LoadFormCode.
    /// </summary>
    public sealed class AjaxUploadDataSaver
    {
        private static readonly Regex FileNameRegex = new Regex("filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);

        private readonly AjaxSaveUploadDataBuffer buffer;

        public AjaxUploadDataSaver(AjaxSaveUploadDataBuffer buffer)
        {
            this.buffer = buffer;
        }

        public void SaveUploadData()
        {
            var encoding = buffer.Encoding;
            var uploadProgress = buffer.UploadProgress;
            var delimiter = encoding.GetBytes("\r\n" + buffer.Boundary);
            var form = new StringBuilder();
            var fileSaved = false;

            // The body begins with the first delimiter (without a CRLF before it).
            buffer.CopyUntil(encoding.GetBytes(buffer.Boundary), (bytes, offset, count) => { });

            // After each delimiter comes CRLF and the next part, or "--" at the end of the body.
            for (var line = buffer.ReadLine(); line != null && !line.StartsWith("--"); line = buffer.ReadLine())
            {
                form.Append(buffer.Boundary).Append("\r\n");

                string fileName = null, contentType = null;
                for (var header = buffer.ReadLine(); !string.IsNullOrEmpty(header); header = buffer.ReadLine())
                {
                    form.Append(header).Append("\r\n");

                    var match = FileNameRegex.Match(header);
                    if (match.Success)
                        fileName = Path.GetFileName(match.Groups[1].Value);
                    else if (header.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                        contentType = header.Substring("Content-Type:".Length).Trim();
                }
                form.Append("\r\n");

                if (!fileSaved && !string.IsNullOrEmpty(fileName))
                {
                    uploadProgress.OnUploadStarted(fileName, buffer.ContentLength, contentType);
                    var fileStream = uploadProgress.UploadInfo.FileStream ?? Stream.Null;

                    using (var sha256 = SHA256.Create())
                    {
                        buffer.CopyUntil(delimiter, (bytes, offset, count) =>
                        {
                            if (uploadProgress.UploadStatus == UploadStatus.Canceled)
                                throw new ApplicationException("The upload was canceled.");

                            fileStream.Write(bytes, offset, count);
                            sha256.TransformBlock(bytes, offset, count, null, 0);
                            uploadProgress.OnUploadProgressChanged(count);
                        });
                        sha256.TransformFinalBlock(new byte[0], 0, 0);

                        fileStream.Dispose();
                        uploadProgress.OnUploadCompleted(sha256.Hash);
                    }

                    fileSaved = true;
                }
                else
                {
                    var data = new MemoryStream();
                    buffer.CopyUntil(delimiter, (bytes, offset, count) => data.Write(bytes, offset, count));
                    form.Append(encoding.GetString(data.ToArray()));
                }

                form.Append("\r\n");
            }

            form.Append(buffer.Boundary).Append("--\r\n");
            buffer.LoadFormCode = form.ToString();
        }
    }
}
