/*
 * Streams a file body to an IHttpContext response: headers first through WriteHeaders, then 304,
 * 416, 206 or the full body. The main Transmit derives the validators, answers conditional
 * requests via IsNotModified, and honours a Range only when IsRangeCurrent accepts If-Range. It
 * then skips to the range start and copies at most the range length. HEAD requests get the headers
 * but no body. The other overloads reuse WriteHeaders and Copy, without validators or after
 * opening a disk file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace GleamTech.AspNet
{
    /// <summary>
    /// Sends a file as the response: inline or as an attachment, with Last-Modified and ETag
    /// (answering conditional requests with 304) and one byte range (206) when asked.
    /// </summary>
    public sealed class FileResponse
    {
        /// <summary>
        /// At 81920 bytes, each read buffer stays below the large object heap threshold.
        /// </summary>
        private const int BufferSize = 81920;

        private readonly IHttpContext _context;
        private readonly long? _chunkedTransferThreshold;

        /// <summary>
        /// Files of chunkedTransferThreshold bytes or more are sent without Content-Length
        /// (chunked); null sends every file with its length.
        /// </summary>
        public FileResponse(IHttpContext context, long? chunkedTransferThreshold = null)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _chunkedTransferThreshold = chunkedTransferThreshold;
        }

        public void Transmit(Stream stream, string fileName, DateTime lastModifiedTimeUtc, long fileSize, bool forceSave = false,
            string contentType = null, bool neverExpires = false, bool disableRangeRequests = false, bool disableConditionalRequests = false)
        {
            var request = _context.Request;
            var response = _context.Response;

            // Drops sub-second ticks so the value equals what the second-precision HTTP date can
            // express. For example, 10:00:00.750 becomes 10:00:00, so an If-Modified-Since echo of
            // Last-Modified compares equal.
            var lastModified = new DateTime(lastModifiedTimeUtc.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            // Quoted hex of the truncated ticks and the size, so a change of either the date (to
            // the second) or the length changes the tag.
            var eTag = "\"" + lastModified.Ticks.ToString("x") + "-" + fileSize.ToString("x") + "\"";

            WriteHeaders(fileName, forceSave, contentType, neverExpires);
            response.AppendHeader("Last-Modified", lastModified.ToString("R", CultureInfo.InvariantCulture));
            response.AppendHeader("ETag", eTag);
            if (!disableRangeRequests)
                response.AppendHeader("Accept-Ranges", "bytes");

            // A 304 returns before any Content-Length or body, and the headers appended above
            // stay.
            if (!disableConditionalRequests && IsNotModified(request, eTag, lastModified))
            {
                response.StatusCode = 304;
                return;
            }

            long from = 0, length = fileSize;
            var range = request.Headers["Range"];
            // A Range whose If-Range does not match is ignored, and the full file is sent.
            if (!disableRangeRequests && range != null && IsRangeCurrent(request.Headers["If-Range"], eTag, lastModified))
            {
                if (!TryParseRange(range, fileSize, out from, out var to))
                {
                    response.StatusCode = 416;
                    response.AppendHeader("Content-Range", "bytes */" + fileSize);
                    return;
                }

                // The bounds are inclusive: bytes=0-499 gives from 0, to 499 and length 500.
                length = to - from + 1;
                response.StatusCode = 206;
                response.AppendHeader("Content-Range", "bytes " + from + "-" + to + "/" + fileSize);
            }

            // With a threshold of 1000, a 1000-byte body goes without Content-Length, while a
            // 999-byte body gets it.
            if (_chunkedTransferThreshold == null || length < _chunkedTransferThreshold)
                response.AppendHeader("Content-Length", length.ToString(CultureInfo.InvariantCulture));

            if (request.HttpMethod == "HEAD")
                return;

            Skip(stream, from);
            Copy(stream, response, length);
        }

        /// <summary>
        /// Sends a stream whose size and date are not known: no validators, no ranges.
        /// </summary>
        public void Transmit(Stream stream, string fileName, bool forceSave = false)
        {
            WriteHeaders(fileName, forceSave, null, false);
            // Copies until the end of the stream, since a count of long.MaxValue never runs out
            // first.
            if (_context.Request.HttpMethod != "HEAD")
                Copy(stream, _context.Response, long.MaxValue);
        }

        /// <summary>
        /// Sends a file on disk as an attachment.
        /// </summary>
        public void Transmit(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            using (var stream = fileInfo.OpenRead())
                Transmit(stream, fileInfo.Name, fileInfo.LastWriteTimeUtc, fileInfo.Length, true);
        }

        private void WriteHeaders(string fileName, bool forceSave, string contentType, bool neverExpires)
        {
            var response = _context.Response;

            response.ClearHeaders();
            response.ClearContent();
            response.BufferOutput = false;
            response.ContentType = contentType ?? (forceSave ? "application/octet-stream" : System.Web.MimeMapping.GetMimeMapping(fileName));
            // Non-expiring responses may be cached publicly for a year. The others are private
            // with a zero max age.
            response.SetCacheControl(neverExpires ? "Public" : "Private", neverExpires ? TimeSpan.FromDays(365) : TimeSpan.Zero);

            // Control characters, non-ASCII characters, quotes and backslashes become '_' in the
            // plain filename. The filename* parameter carries the exact name, percent-encoded as
            // UTF-8.
            var asciiName = new string(fileName.Select(c => c < 32 || c > 126 || c == '"' || c == '\\' ? '_' : c).ToArray());
            response.AppendHeader("Content-Disposition", (forceSave ? "attachment" : "inline")
                + "; filename=\"" + asciiName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName));
        }

        private static bool IsNotModified(IHttpRequest request, string eTag, DateTime lastModified)
        {
            var ifNoneMatch = request.Headers["If-None-Match"];
            // When If-None-Match is present, If-Modified-Since is not consulted. Matching is
            // exact, so only "*" or this quoted tag match, and a W/ tag never does.
            if (ifNoneMatch != null)
                return ifNoneMatch.Trim() == "*" || ifNoneMatch.Split(',').Any(t => t.Trim() == eTag);

            return DateTime.TryParse(request.Headers["If-Modified-Since"], CultureInfo.InvariantCulture,
                       DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var since)
                   && lastModified <= since;
        }

        private static bool IsRangeCurrent(string ifRange, string eTag, DateTime lastModified)
        {
            if (ifRange == null)
                return true;
            // A quoted or W/ value is an entity tag compared exactly. Anything else is parsed as a
            // date and must equal the truncated modification time.
            if (ifRange.Trim().StartsWith("\"") || ifRange.Trim().StartsWith("W/"))
                return ifRange.Trim() == eTag;
            return DateTime.TryParse(ifRange, CultureInfo.InvariantCulture,
                       DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                   && date == lastModified;
        }

        /// <summary>
        /// One range "bytes=from-to", "bytes=from-" or "bytes=-suffix" within the file.
        /// </summary>
        private static bool TryParseRange(string range, long fileSize, out long from, out long to)
        {
            from = to = 0;
            range = range.Trim();
            // Multiple ranges are refused, which leads to 416 rather than a multipart response.
            if (!range.StartsWith("bytes=") || range.Contains(","))
                return false;

            var parts = range.Substring(6).Split('-');
            if (parts.Length != 2)
                return false;

            if (parts[0].Length == 0)
            {
                // Suffix form: for a 1000-byte file, bytes=-300 gives 700-999. A suffix larger
                // than the file starts at 0, and an empty file fails.
                if (!long.TryParse(parts[1], out var suffix) || suffix <= 0)
                    return false;
                from = Math.Max(0, fileSize - suffix);
                to = fileSize - 1;
                return fileSize > 0;
            }

            // A start at or past the end cannot be satisfied. An end past the file is clamped
            // below, so bytes=500-5000 on 1000 bytes gives 500-999.
            if (!long.TryParse(parts[0], out from) || from >= fileSize)
                return false;
            if (parts[1].Length == 0)
                to = fileSize - 1;
            else if (!long.TryParse(parts[1], out to) || to < from)
                return false;

            to = Math.Min(to, fileSize - 1);
            return true;
        }

        private static void Skip(Stream stream, long count)
        {
            if (count == 0)
                return;
            if (stream.CanSeek)
            {
                stream.Seek(count, SeekOrigin.Current);
                return;
            }

            var buffer = new byte[BufferSize];
            int read;
            // A non-seekable stream is read and discarded. Reaching the end of the stream early
            // simply stops the skip.
            while (count > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) > 0)
                count -= read;
        }

        private static void Copy(Stream stream, IHttpResponse response, long count)
        {
            var buffer = new byte[BufferSize];
            int read;
            while (count > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) > 0)
            {
                // Stops silently once the client disconnects, leaving the rest unsent.
                if (!response.IsClientConnected)
                    return;
                response.OutputStream.Write(buffer, 0, read);
                count -= read;
            }
        }
    }
}
