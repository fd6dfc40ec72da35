/*
 * Serves a file or stream through an ASP.NET HttpResponse, with support for HTTP conditional
 * requests and byte ranges. The stream-based Transmit clears the response and calls
 * EvalOutgoingHeaders. That method parses Range and checks If-Modified-Since, If-Unmodified-Since,
 * If-None-Match and If-Match; it either sets up a 304, throws a 400 or 412 HttpException, or lets
 * processing continue. EvalIncomingHeaders then picks 200 or 206, computes Content-Length and adds
 * caching headers, and WriteContent copies the selected byte ranges. The range arrays and flags
 * are instance state that EvalRangeValues and EvalIncomingHeaders write and WriteContent reads, so
 * these calls must run in that order. The callback-based Transmit skips conditional handling and
 * lets the caller write through a copy helper.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;

namespace GleamTech.Web
{
	/// <summary>
	/// Holds per-request state taken from one HttpContext, so each request needs its own instance.
	/// </summary>
	public sealed class FileResponse
	{
		/// <summary>
		/// Chunk size for each read and write; WriteContent caps each read at the bytes left in the
		/// current range.
		/// </summary>
		private const int WriteBufferSize = 81920; //80K

		private const string HeaderNameContentDisposition = "Content-Disposition";
		private const string HeaderNameContentLength = "Content-Length";
		private const string HeaderNameContentRange = "Content-Range";
		private const string HeaderNameContentType = "Content-Type";
		private const string HeaderNameETag = "ETag";
		private const string HeaderNameLastModified = "Last-Modified";
		private const string HeaderNameAcceptRanges = "Accept-Ranges";
		private const string HeaderNameIfModifiedSince = "If-Modified-Since";
		private const string HeaderNameIfUnmodifiedSince = "If-Unmodified-Since";
		private const string HeaderNameUnlessModifiedSince = "Unless-Modified-Since";
		private const string HeaderNameIfMatch = "If-Match";
		private const string HeaderNameIfNoneMatch = "If-None-Match";
		private const string HeaderNameIfRange = "If-Range";
		private const string HeaderNameRange = "Range";

		private const string HeaderValueAllBytes = "bytes";
		/// <summary>
		/// Separates the parts of a multipart/byteranges body; its length is added to the computed
		/// Content-Length per part and once more for the closing line.
		/// </summary>
		private const string HeaderValueBoundary = "<q1w2e3r4t5y6u7i8o9p0zaxscdvfbgnhmjklkl>";

		/// <summary>
		/// {0} receives the file name, URL-path-encoded for the browser matched in Transmit and
		/// EvalIncomingHeaders.
		/// </summary>
		private const string HeaderValueContentDispositionAttachment = "attachment; filename=\"{0}\"";
		private const string HeaderValueContentDispositionInline = "inline; filename=\"{0}\"";
		private const string HeaderValueContentTypeMultipart = "multipart/byteranges; boundary=" + HeaderValueBoundary;

		private const string HttpMethodHead = "HEAD";
		private const string HttpMethodPost = "POST";

		private HttpContext _context;
		private HttpRequest _request;
		private HttpResponse _response;
		private bool _isRange;
		private bool _isMultipart;
		/// <summary>
		/// Parallel arrays of inclusive start and end byte offsets, always of equal length; entry i
		/// is one requested range.
		/// </summary>
		private long[] _rangeFromArray;
		private long[] _rangeToArray;

		public FileResponse(HttpContext context)
		{
			_context = context;
			_request = context.Request;
			_response = context.Response;
			_isRange = false;
			_isMultipart = false;
		}

		/// <summary>
		/// When contentType is null, a forced save gets MimeMapping's generic type, and otherwise
		/// the type is looked up from the file name.
		/// </summary>
		public void Transmit(Stream sourceStream, string fileName, DateTime lastModifiedTimeUtc, string eTag,
							long fileSize, bool forceSave = false, string contentType = null, bool neverExpires = false)
		{
			if (contentType == null)
				contentType = forceSave ? MimeMapping.GetGenericMimeType() : MimeMapping.GetMimeType(fileName);

			_response.ClearHeaders();
			_response.ClearContent();
			// Unbuffered output sends bytes to the client as they are written instead of holding
			// the whole file in memory.
			_response.BufferOutput = false;

			// A false result means a 304 is already set up, so no body headers or content are
			// written; thrown 400/412 exceptions skip CompleteRequest.
			if (EvalOutgoingHeaders(fileSize, lastModifiedTimeUtc, eTag))
			{
				EvalIncomingHeaders(fileName, lastModifiedTimeUtc, eTag, fileSize, contentType, forceSave, neverExpires);
				WriteContent(sourceStream, contentType, fileSize);
			}

			// Ends the request here so later pipeline stages add nothing to the streamed body.
			_context.ApplicationInstance.CompleteRequest();
		}

		public void Transmit(string filePath, bool forceSave = false, string fileName = null, bool neverExpires = false)
		{
			// FileShare.ReadWrite lets the file be read while other writers hold it open; the
			// stream is disposed only after the whole transfer.
			using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				fileName = !string.IsNullOrEmpty(fileName) ? fileName : Path.GetFileName(filePath);
				var fileWriteTime = File.GetLastWriteTimeUtc(filePath);

				// The ETag is the last write time's tick count as a decimal string, so any change
				// to the write time produces a new ETag.
				Transmit(fileStream, fileName, fileWriteTime, fileWriteTime.Ticks.ToString(), fileStream.Length,
						forceSave, null, neverExpires);
			}
		}

		/// <summary>
		/// The caller receives the output stream and a copy helper; no conditional or range headers
		/// are evaluated on this path.
		/// </summary>
		public void Transmit(Action<Stream, Func<Stream, Stream, bool>> writeCallback, string fileName, long fileSize,
							string contentType = null)
		{
			if (contentType == null)
				contentType = MimeMapping.GetMimeType(fileName);

			_response.ClearHeaders();
			_response.ClearContent();
			_response.BufferOutput = false;

			if (_context.Request.Browser.Browser == "IE")
				fileName = HttpUtility.UrlPathEncode(fileName);

			_response.ContentType = contentType;
			_response.AppendHeader(HeaderNameContentDisposition, string.Format(HeaderValueContentDispositionAttachment, fileName));
			_response.AppendHeader(HeaderNameContentLength, fileSize.ToString());

			_context.Server.ScriptTimeout = 86400; //1 day in seconds (24 * 60 * 60)

			var buffer = new byte[WriteBufferSize];

			// Copies Length bytes from the source's current position, for example 200,000 bytes as
			// reads of 81920, 81920 and 36160; returns false as soon as the client is gone.
			Func<Stream, Stream, bool> continueCallback = (sourceStream, targetStream) =>
			{
				long byteCounter = sourceStream.Length;
				while (byteCounter > 0)
				{
					var read = sourceStream.Read(buffer, 0, WriteBufferSize);

					if (!_response.IsClientConnected)
						return false;

					targetStream.Write(buffer, 0, read);
					byteCounter -= read;
				}

				return true;
			};

			try
			{
				writeCallback(_response.OutputStream, continueCallback);
			}
			catch
			{
				// Errors are rethrown only while the client is still connected; failures caused by
				// a dropped client are swallowed and the request completes.
				if (_response.IsClientConnected)
					throw;
			}

			_context.ApplicationInstance.CompleteRequest();
		}

		private bool EvalOutgoingHeaders(long fileSize, DateTime lastModifiedTimeUtc, string eTag)
		{
			// Range is parsed first so the range arrays are filled before any later check; a
			// malformed or out-of-bounds Range becomes a 400.
			if (!EvalRangeValues(fileSize))
				throw new HttpException(400, LocText.FileResponse_InvalidRange);

			// An If-Modified-Since equal to the last-modified time at whole-second precision
			// yields 304 with no body.
			if (!EvalIfModifiedSince(lastModifiedTimeUtc))
			{
				_response.StatusCode = 304;
				_response.SuppressContent = true;

				return false; //request is processed
			}

			if (!EvalIfUnmodifiedSince(lastModifiedTimeUtc))
				throw new HttpException(412, string.Format(LocText.FileResponse_PreconditionFailed, HeaderNameIfUnmodifiedSince));

			// A listed ETag matching the current one gives POST a 412 and every other method a 304
			// that repeats the ETag.
			if (!EvalIfNoneMatch(eTag))
			{
				if (_request.HttpMethod == HttpMethodPost)
					throw new HttpException(412, string.Format(LocText.FileResponse_PreconditionFailed, HeaderNameIfNoneMatch));

				_response.StatusCode = 304;
				_response.AppendHeader(HeaderNameETag, string.Format("\"{0}\"", eTag));
				_response.SuppressContent = true;

				return false; //request is processed
			}

			bool result;
			// A matching If-Match tag yields 304; a "*" value reaches the throw because result
			// stays false.
			if (!EvalIfMatch(eTag, out result))
			{
				if (result)
				{
					_response.StatusCode = 304;
					_response.AppendHeader(HeaderNameETag, string.Format("\"{0}\"", eTag));
					_response.SuppressContent = true;

					return false; //request is processed
				}

				throw new HttpException(412, string.Format(LocText.FileResponse_PreconditionFailed, HeaderNameIfMatch));
			}

			return true; //continue to process request
		}

		private void EvalIncomingHeaders(string fileName, DateTime lastModifiedTimeUtc, string eTag,
										long fileSize, string contentType, bool isForced, bool neverExpires)
		{
			// Accumulates the exact Content-Length for whichever response shape is chosen below.
			long length = 0;

			// If-Range with a different ETag falls back to a full 200 response. The arrays are
			// reset to the whole file, which WriteContent iterates.
			if (_isRange && EvalIfRange(eTag))
			{
				_response.StatusCode = 206;
				// More than one range requires a multipart/byteranges body; a single range is sent
				// bare with a Content-Range header.
				_isMultipart = _rangeFromArray.Length > 1;

				if (_isMultipart)
				{
					for (int i = 0; i < _rangeFromArray.Length; i++)
					{
						// Multipart length must match the bytes WriteContent emits exactly. The 50
						// covers the fixed text per part: "--" plus CRLF, "Content-Type: " plus
						// CRLF, "Content-Range: bytes " plus "-", "/", the trailing space and
						// CRLF, the blank line, and the CRLF after the data.
						length += _rangeToArray[i] - _rangeFromArray[i] + 1;
						length += HeaderValueBoundary.Length;
						length += contentType.Length;
						length += _rangeFromArray[i].ToString().Length;
						length += _rangeToArray[i].ToString().Length;
						length += fileSize.ToString().Length;
						length += 50;
					}

					// The closing line adds "--" before and after the boundary plus two CRLFs,
					// which makes the 8.
					length += HeaderValueBoundary.Length;
					length += 8;
				}
				else
				{
					// Example: Range bytes=500-999 on a 10,000-byte file gives length 500 and
					// Content-Range "bytes 500-999/10000".
					length += _rangeToArray[0] - _rangeFromArray[0] + 1;
					_response.AppendHeader(HeaderNameContentRange,
										string.Format("bytes {0}-{1}/{2}", _rangeFromArray[0], _rangeToArray[0], fileSize));
				}
			}
			else
			{
				_response.StatusCode = 200;
				length = fileSize;
				_rangeFromArray = new[] { 0L };
				_rangeToArray = new[] { fileSize - 1 };
			}

			if (_context.Request.Browser.Browser == "IE")
				fileName = HttpUtility.UrlPathEncode(fileName);

			_response.ContentType = _isMultipart ? HeaderValueContentTypeMultipart : contentType;
			_response.AppendHeader(HeaderNameContentDisposition, isForced
											? string.Format(HeaderValueContentDispositionAttachment, fileName)
											: string.Format(HeaderValueContentDispositionInline, fileName));

			_response.AppendHeader(HeaderNameContentLength, length.ToString());

			// Cache, validator and Accept-Ranges headers are added only for methods other than
			// HEAD.
			if (_request.HttpMethod != HttpMethodHead)
			{
				_response.Cache.SetCacheability(HttpCacheability.Public);
				_response.AppendHeader(HeaderNameLastModified, lastModifiedTimeUtc.ToString("r", CultureInfo.InvariantCulture));
				_response.AppendHeader(HeaderNameETag, string.Format("\"{0}\"", eTag));
				_response.AppendHeader(HeaderNameAcceptRanges, HeaderValueAllBytes);

				// neverExpires sets expiry 365 days after the local current time; otherwise the
				// response expires immediately.
				if (neverExpires)
					_response.Cache.SetExpires(DateTime.Now + TimeSpan.FromDays(365));
				else
					_response.Cache.SetExpires(DateTime.Now);
			}
		}

		private void WriteContent(Stream sourceStream, string contentType, long fileSize)
		{
			// HEAD keeps the computed headers, including Content-Length, but sends no body.
			if (_request.HttpMethod == HttpMethodHead)
			{
				_response.SuppressContent = true;
			}
			else
			{
				var buffer = new byte[WriteBufferSize];
				var clientConnected = false;

				// Streaming large files can far exceed the default script timeout, so it is raised
				// to one day.
				_context.Server.ScriptTimeout = 86400; //1 day in seconds (24 * 60 * 60)

				// The multipart lines end with CRLF, as the length counted in EvalIncomingHeaders
				// assumes, also where the platform's new line is LF (Mono).
				_response.Output.NewLine = "\r\n";

				for (var index = 0; index < _rangeFromArray.Length; index++)
				{
					var byteCounter = _rangeToArray[index] - _rangeFromArray[index] + 1;

					// Each range starts with an absolute seek, so the source stream must support
					// seeking.
					var newPosition = sourceStream.Seek(_rangeFromArray[index], SeekOrigin.Begin);

					if (_isMultipart)
					{
						_response.Output.WriteLine(string.Format("--{0}", HeaderValueBoundary));
						_response.Output.WriteLine(string.Format("{0}: {1}", HeaderNameContentType, contentType));
						// The space after the total size is one of the fixed characters counted in
						// the per-part 50.
						_response.Output.WriteLine(string.Format("{0}: bytes {1}-{2}/{3} ",
																HeaderNameContentRange,
																_rangeFromArray[index], _rangeToArray[index], fileSize));

						_response.Output.WriteLine();
					}

					while (byteCounter > 0)
					{
						// Capping the read at the remaining count makes each range stop exactly at
						// its inclusive end offset.
						var read = sourceStream.Read(buffer, 0, (int)Math.Min(WriteBufferSize, byteCounter));

						if (!_response.IsClientConnected)
						{
							// This flag is set when the client has disconnected; it stops both
							// loops and skips the closing boundary.
							clientConnected = true;
							break;
						}

						_response.OutputStream.Write(buffer, 0, read);
						byteCounter -= read;
					}

					if(clientConnected)
						break;

					// The CRLF after each part's data separates it from the next boundary line.
					if (_isMultipart)
						_response.Output.WriteLine();
				}

				if(clientConnected)
					return;

				if (_isMultipart)
				{
					_response.Output.WriteLine(string.Format("--{0}--", HeaderValueBoundary));
					_response.Output.WriteLine();
				}
			}
		}

		private string GetHeaderValue(string headerName, string defaultValue)
		{
			// Double quotes are removed from every returned value, so ETag lists arrive unquoted.
			var headerValue = _request.Headers[headerName];

			if (!string.IsNullOrEmpty(headerValue))
				return headerValue.Replace("\"", string.Empty);

			return defaultValue;
		}

		private bool EvalRangeValues(long fileSize)
		{
			//Accept-Ranges: bytes
			//Range: bytes=500-999, 2500-2999, 9500-

			var header = GetHeaderValue(HeaderNameRange, string.Empty);

			// With no Range header, a single range covers the whole file; for a zero-byte file the
			// end offset is -1.
			if (header == string.Empty) //no range header -> return max range
			{
				_rangeFromArray = new[] { 0L };
				_rangeToArray = new[] { fileSize - 1 };

				_isRange = false;

				return true;
			}

			//parse header
			_isRange = true;

			// Removes the unit prefix and splits on commas, e.g. "bytes=0-99,200-299" gives two
			// entries.
			var list = header.Replace("bytes=", string.Empty).Split(',');

			_rangeFromArray = new long[list.Length];
			_rangeToArray = new long[list.Length];

			long totalLength = 0;

			for (var i = 0; i < list.Length; i++)
			{
				// Each entry must split into exactly two pieces, so "-500" gives an empty start
				// and "500-" gives an empty end.
				var range = list[i].Split('-');

				if (range.Length != 2)
					return false;

				long value;

				//find start-end of range
				if (string.IsNullOrEmpty(range[1]))
					_rangeToArray[i] = fileSize - 1;
				else if (long.TryParse(range[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
					_rangeToArray[i] = value;
				else
					return false;

				// Suffix form: on a 10,000-byte file "-500" reads 500 as the end, then sets start
				// 9500 and end 9999.
				if (string.IsNullOrEmpty(range[0]))
				{
					_rangeFromArray[i] = fileSize - _rangeToArray[i];
					_rangeToArray[i] = fileSize - 1;
				}
				else if (long.TryParse(range[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					_rangeFromArray[i] = value;
				}
				else
				{
					return false;
				}

				//check if range is valid
				if (_rangeFromArray[i] > fileSize - 1 || _rangeToArray[i] > fileSize - 1)
					return false;

				//check if values are not negative
				if (_rangeFromArray[i] < 0 || _rangeToArray[i] < 0)
					return false;

				//check if end - start >= 0
				if (_rangeToArray[i] - _rangeFromArray[i] < 0)
					return false;

				//check if all ranges together do not exceed the file size
				totalLength += _rangeToArray[i] - _rangeFromArray[i] + 1;
				// The summed lengths of all ranges may not exceed the file size, so overlapping
				// ranges that add up past it are rejected.
				if (totalLength > fileSize)
					return false;
			}

			return true;
		}

		private bool EvalIfModifiedSince(DateTime lastModifiedTimeUtc)
		{
			//GET If-Modified-Since: <day-name>, <day> <month> <year> <hour>:<minute>:<second> GMT
			//return true -> continue request

			var headerValue = GetHeaderValue(HeaderNameIfModifiedSince, string.Empty);

			if (headerValue == string.Empty)
				return true;

			DateTime givenTimeUtc;
			// AdjustToUniversal converts the parsed time to UTC so it can be compared with the UTC
			// last-modified time.
			var success = DateTime.TryParse(headerValue, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out givenTimeUtc);

			if (success)
			{
				// Drops sub-second ticks because HTTP dates carry whole seconds; only an exact
				// match yields false.
				lastModifiedTimeUtc = new DateTime(lastModifiedTimeUtc.Year,
													lastModifiedTimeUtc.Month,
													lastModifiedTimeUtc.Day,
													lastModifiedTimeUtc.Hour,
													lastModifiedTimeUtc.Minute,
													lastModifiedTimeUtc.Second);

				if (lastModifiedTimeUtc == givenTimeUtc)
					return false;
			}

			return true;
		}

		private bool EvalIfUnmodifiedSince(DateTime lastModifiedTimeUtc)
		{
			//POST If-Unmodified-Since: <day-name>, <day> <month> <year> <hour>:<minute>:<second> GMT
			//return false -> return error

			var headerValue = GetHeaderValue(HeaderNameIfUnmodifiedSince, string.Empty);

			if (headerValue == string.Empty)
			{
				// Unless-Modified-Since is read only when If-Unmodified-Since is absent or empty.
				headerValue = GetHeaderValue(HeaderNameUnlessModifiedSince, string.Empty);
				if (headerValue == string.Empty)
					return true;
			}

			DateTime givenTimeUtc;
			var success = DateTime.TryParse(headerValue, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out givenTimeUtc);

			if (success)
			{
				lastModifiedTimeUtc = new DateTime(lastModifiedTimeUtc.Year,
													lastModifiedTimeUtc.Month,
													lastModifiedTimeUtc.Day,
													lastModifiedTimeUtc.Hour,
													lastModifiedTimeUtc.Minute,
													lastModifiedTimeUtc.Second);

				// A parsed date that differs from last-modified fails the precondition; an
				// unparsable date lets the request continue.
				if (lastModifiedTimeUtc != givenTimeUtc)
					return false;
			}
			else
			{
				return true;
			}

			return true;
		}

		private bool EvalIfNoneMatch(string eTag)
		{
			//POST If-None-Match: "etag"
			//return false -> not modified

			var headerValue = GetHeaderValue(HeaderNameIfNoneMatch, "*");

			// A missing header defaults to "*" and passes. Otherwise the request passes unless
			// one listed ETag equals the current one.
			if (headerValue == "*")
				return true;

			// Each comma-separated tag is trimmed before the comparison, so "a, b" matches the
			// ETag "b".
			var valueArray = headerValue.Replace("\"", string.Empty).Split(',');

			foreach (var t in valueArray)
			{
				if (t.Trim() == eTag)
					return false;
			}

			return true;
		}

		private bool EvalIfMatch(string eTag, out bool isSameETag)
		{
			//POST If-Match: "etag"
			//return false -> return error

			isSameETag = false;

			var headerValue = GetHeaderValue(HeaderNameIfMatch, string.Empty);

			if (headerValue == string.Empty)
				return true;

			// The "*" value returns false with isSameETag false, which the caller turns into a
			// 412.
			if (headerValue == "*")
				return false;

			var valueArray = headerValue.Replace("\"", string.Empty).Split(',');

			foreach (var t in valueArray)
			{
				if (t.Trim() == eTag)
				{
					isSameETag = true;
					return false;
				}
			}

			return true;
		}

		private bool EvalIfRange(string eTag)
		{
			//GET If-Range: "etag"
			//GET If-Range: <day-name>, <day> <month> <year> <hour>:<minute>:<second> GMT

			//1. previous ETag of resource is received
			//2. previous LastModified of resource is received

			//return true -> continue request
			//return false -> reset range values

			var headerValue = GetHeaderValue(HeaderNameIfRange, eTag);

			return headerValue == eTag;
		}
	}
}
