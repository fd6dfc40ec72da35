/*
 * Serves the viewer's requests for a document identified by a cache info key. Each method turns
 * the state's WebConfigurationId back into a configuration, takes its cache and loads the cache
 * info from the parsed key. PrepareDocument creates the converted xpz cache file if needed, and
 * DownloadDocument then streams that existing file. DownloadSource and DownloadAsPdf check a
 * permission and stream the original document or a PDF conversion. Failures in DownloadDocument
 * are kept in a static dictionary for a later GetLastError call, while the other two download
 * methods render an HTML error page instead.
 */
using System;
using GleamTech.AspNet;
using GleamTech.AspNet.UI;
using GleamTech.IO;
using System.Collections.Generic;
using System.ComponentModel;
using GleamTech.Util;
using GleamTech.Caching;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <exclude/>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class DocumentViewerHandler : ComponentHandler<DocumentViewerState>
    {
        internal const string StateIdParameterName = "StateId";

        /// <summary>
        /// Errors from DownloadDocument, keyed by state id and shared by all requests because the
        /// field is static. GetLastError hands each one out once and removes it. Every read and
        /// write takes a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, Exception> _lastErrors = new Dictionary<string, Exception>();

        /// <exclude/>
        public object PrepareDocument(string cacheInfoKey, string attachment)
        {
            try
            {
                // TryGetConfiguration discards the real cause, so every lookup failure surfaces as
                // this one generic message.
                if (!State.TryGetConfiguration(out var webConfiguration))
                    throw new Exception("Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo = cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));
                // GetOrAddXpz creates the cached file when it is absent, so this call may carry
                // the cost of converting the document.
                var xpz = cache.GetOrAddXpz(cacheInfo, attachment);

                var dateModifiedTicks = xpz.DateModified;
                // Converted to UTC so the Ticks value sent back does not depend on the server's
                // time zone.
                dateModifiedTicks = dateModifiedTicks.ToUniversalTime();

                return new
                {
                    Ticks = dateModifiedTicks.Ticks,
                    cacheInfo.Attachments
                };
            }
            catch (Exception ex)
            {
                // Every failure, including a missing configuration or a bad key, reaches the
                // caller wrapped in DocumentViewerException.
                throw new DocumentViewerException(ex);
            }
        }

        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void DownloadDocument(string stateId, string cacheInfoKey, string attachment)
        {
            try
            {
                // The state comes from the explicit stateId argument rather than the request's
                // usual state, which matches the JsonMethodCustomState attribute.
                SetState(stateId);

                if (!State.TryGetConfiguration(out var webConfiguration))
                    throw new Exception("Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo = cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));
                // GetExistingXpz does not create the file, so this download fails unless an
                // earlier call such as PrepareDocument has already produced it.
                var cacheFile = cache.GetExistingXpz(cacheInfo, attachment);
                if (cacheFile is null)
                    throw new Exception("Cache file does not exist.");

                var fileResponse = new FileResponse(Context);

                using (System.IO.Stream stream = cacheFile.OpenRead())
                    fileResponse.Transmit(stream, cacheFile.Key.Value, cacheFile.DateModified, cacheFile.Size, false, null, true, false, false);
            }
            catch (Exception ex)
            {
                ex = new DocumentViewerException(ex);
                // The state id is the dictionary key and Dictionary rejects null keys, so errors
                // without a state id are not recorded.
                if (stateId != null)
                {
                    lock (_lastErrors)
                        _lastErrors[stateId] = ex;
                }

                // The stored copy is what a later GetLastError call with the same state id
                // returns.
                throw Response.GetException(ex.Message, ex);
            }
        }

        [JsonMethodCustomState]
        public Exception GetLastError(string stateId)
        {
            lock (_lastErrors)
            {
                // Each error is handed out once: a second call for the same id returns null. A
                // null stateId throws ArgumentNullException from the dictionary lookup.
                if (_lastErrors.TryGetValue(stateId, out var ex))
                {
                    _lastErrors.Remove(stateId);
                    return ex;
                }

                return null;
            }
        }

        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void DownloadSource(string stateId, string cacheInfoKey, string attachment)
        {
            // If the state cannot be restored, a session-expired page is sent and the cache is
            // never touched.
            if (!TrySetState(stateId))
            {
                SendSessionExpiredPage();
                return;
            }

            try
            {
                if (!State.TryGetConfiguration(out var webConfiguration))
                    throw new Exception("Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo = cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));

                // The permission is checked after the cache info is loaded, so a bad key reports
                // its own error before any permission error.
                if (!State.HasPermission(DocumentViewerPermissions.Download))
                    throw new Exception("Downloading of this file is not allowed.");

                var fileResponse = new FileResponse(Context);

                // The download name comes from the last "|" segment of the attachment, or, if
                // there is no attachment, from DownloadFileName, falling back to DocumentFileName
                // when that is blank. For example, "a.zip|docs|b.pdf" gives "b.pdf".
                var fileName = !String.IsNullOrWhiteSpace(attachment) ? GetName(attachment) :
                    String.IsNullOrWhiteSpace(cacheInfo.DownloadFileName) ? cacheInfo.DocumentFileName :
                    cacheInfo.DownloadFileName;
                fileName = new PhysicalPath(fileName).FileName;

                using (var stream = cache.OpenDocumentStream(cacheInfo, attachment, out var dateModified, out var size))
                {
                    // The overload that takes a date and a size is used only when the cache
                    // reports both; otherwise the shorter overload is used.
                    if (dateModified.HasValue && size.HasValue)
                        fileResponse.Transmit(stream, fileName, dateModified.Value, size.Value, true, null, false, false, false);
                    else
                        fileResponse.Transmit(stream, fileName, true);
                }
            }
            catch (Exception ex)
            {
                ex = new DocumentViewerException(ex);
                SendExceptionPage(ex);
            }
        }

        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void DownloadAsPdf(string stateId, string cacheInfoKey, string attachment)
        {
            if (!TrySetState(stateId))
            {
                SendSessionExpiredPage();
                return;
            }

            try
            {
                if (!State.TryGetConfiguration(out var webConfiguration))
                    throw new Exception("Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo = cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));

                if (!State.HasPermission(DocumentViewerPermissions.DownloadAsPdf))
                    throw new Exception("Downloading of this file is not allowed.");

                // GetOrAddPdf reuses a cached PDF or produces one, so the first request for a
                // document can be slow.
                var cachedPdf = cache.GetOrAddPdf(cacheInfo, attachment);

                var fileResponse = new FileResponse(Context);

                var fileName = !String.IsNullOrWhiteSpace(attachment) ? GetName(attachment) :
                    String.IsNullOrWhiteSpace(cacheInfo.DownloadFileName) ? cacheInfo.DocumentFileName :
                    cacheInfo.DownloadFileName;
                // The extension is replaced, so "report.docx" is sent as "report.pdf".
                fileName = new PhysicalPath(fileName).FileNameWithoutExtension + ".pdf";

                using (var stream = cachedPdf.OpenRead())
                    fileResponse.Transmit(stream, fileName, cachedPdf.DateModified, cachedPdf.Size, true, null, false, false, false);
            }
            catch (Exception ex)
            {
                ex = new DocumentViewerException(ex);
                SendExceptionPage(ex);
            }
        }

        private string GetName(string name)
        {
            // Empty entries are dropped, so "a||b|" yields "b".
            var names = name.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            return names[names.Length - 1];
        }
        
        private void SendSessionExpiredPage()
        {
            SendErrorPage(DocumentUltimateWebConfiguration.AssemblyResourceStore,
                "Html\\SessionExpired.html");
        }

        private void SendExceptionPage(Exception exception)
        {
            var exceptionResultJson = new JsonMethodExceptionResult(exception, DebugMode).ToJsonString();

            // $TextExceptionResult turns the JSON's escaped "\r\n" sequences into real newlines
            // for a plain-text copy of the same result.
            SendErrorPage(DocumentUltimateWebConfiguration.AssemblyResourceStore,
                "Html\\DownloadError.html",
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "$ExceptionResult", exceptionResultJson },
                    { "$TextExceptionResult", exceptionResultJson.Replace("\\r\\n", "\n") }
                });
        }
    }
}
