/*
 * Serves the viewer's server calls for one document: preparing the cached viewer package,
 * downloading that package, the source document or a PDF, and reporting the last download error.
 * Each call parses the cache info key, gets the web configuration from the component state, and
 * reads or fills the cache through it. The source and PDF downloads first restore state from
 * stateId, answer an unrestorable state with a session-expired page, and turn errors into an HTML
 * error page. DownloadDocument instead stores its error in a process-wide dictionary, which
 * GetLastError empties one state id at a time.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using GleamTech.AspNet;
    using GleamTech.AspNet.UI;
    using GleamTech.IO;
    using GleamTech.FileSystems;
    using GleamTech.Caching;
    using GleamTech.Util;
    
    internal sealed class DocumentViewerHandler : 
        ComponentHandler<DocumentViewerState>
    {
        internal const string StateIdKey = "StateId";

        /// <summary>
        /// Shared by every request in the process, keyed by state id; access goes through a lock
        /// on this dictionary, and each entry lives until GetLastError takes it out.
        /// </summary>
        private static readonly Dictionary<string, Exception> LastErrors 
            = new Dictionary<string, Exception>();

        /// <summary>
        /// Makes sure the XPZ entry for the cache info exists, creating it when needed, and returns
        /// its modification time converted to UTC, as ticks.
        /// </summary>
        public long PrepareDocument(string cacheInfoKey)
        {
            try
            {
                DocumentUltimateWebConfiguration webConfiguration;
                if (!State.TryGetWebConfiguration(out webConfiguration))
                    throw new Exception(
                        "Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo = 
                    cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));

                // Raised to 3600 seconds before GetOrAddXpz, which may build the entry during this
                // request.
                Context.ScriptTimeout = 3600; /* 1 hour */

                var lastModified = 
                    cache.GetOrAddXpz(cacheInfo).DateModified;

                // Converting before reading Ticks makes the result independent of the server's
                // time zone; a local DateTime would give a different tick count for the same
                // instant.
                lastModified = lastModified.ToUniversalTime();

                return lastModified.Ticks;
            }
            catch (Exception exception)
            {
                // Every failure, including the missing configuration, reaches the caller wrapped
                // in DocumentViewerException.
                throw new DocumentViewerException(exception);
            }
        }

        /// <summary>
        /// Streams the cached XPZ file under its cache key value. Unlike PrepareDocument, it fails
        /// on a missing entry rather than creating one.
        /// </summary>
        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void DownloadDocument(
            string stateId,
            string cacheInfoKey)
        {
            try
            {
                // Runs inside the try, so any exception from restoring state is stored and
                // rethrown like the others.
                SetState(stateId);

                DocumentUltimateWebConfiguration webConfiguration;
                if (!State.TryGetWebConfiguration(out webConfiguration))
                    throw new Exception(
                        "Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo =
                    cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));

                var cacheFile = cache.Get(cacheInfo.CacheXpzKey);

                if (cacheFile == null)
                    throw new Exception("Cache file does not exist.");

                var fileResponse = new FileResponse(Context);
                using (var fileStream = cacheFile.OpenRead())
                    fileResponse.Transmit(
                        fileStream,
                        cacheFile.Key.Value,
                        cacheFile.DateModified,
                        cacheFile.Size,
                        false,
                        null,
                        true,
                        false,
                        false);
            }
            catch (Exception exception)
            {
                exception = new DocumentViewerException(exception);

                // The wrapped error is kept under stateId for a later GetLastError call and is
                // then thrown as the response exception; with a null stateId it is only thrown.
                if (stateId != null)
                    lock (LastErrors)
                        LastErrors[stateId] = exception;
                
                throw Response.GetException(
                    exception.Message, exception);
            }
        }

        /// <summary>
        /// Returns and removes the stored error under the shared lock, so a second call for the
        /// same id gets null until a new failure is stored.
        /// </summary>
        [JsonMethodCustomState]
        public Exception GetLastError(string stateId)
        {
            lock (LastErrors)
            {
                Exception exception;

                if (LastErrors.TryGetValue(stateId, out exception))
                {
                    LastErrors.Remove(stateId);

                    return exception;
                }
                else
                {
                    return null;
                }
            }
        }
        
        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void DownloadSource(
            string stateId,
            string cacheInfoKey)
        {
            // A state that cannot be restored ends with the session-expired page and no exception.
            if (!TrySetState(stateId))
            {
                SendSessionExpiredPage();

                return;
            }

            try
            {
                DocumentUltimateWebConfiguration webConfiguration;
                if (!State.TryGetWebConfiguration(out webConfiguration))
                    throw new Exception(
                        "Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo =
                    cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));

                // Requires every bit of Download in the effective permissions. The check comes
                // after the cache info is loaded, so a bad key fails before it.
                if (!State.HasPermission(
                    DocumentViewerPermissions.Download))
                    throw new Exception(
                        "Downloading of this file is not allowed.");

                var fileResponse = new FileResponse(Context);
                // State.DownloadFileName is used unless it is null, empty or whitespace, in which
                // case the document's own file name is used.
                string downloadFileName =
                    String.IsNullOrWhiteSpace(State.DownloadFileName)
                        ? cacheInfo.DocumentFileName
                        : State.DownloadFileName;
                
                // Tries three sources in order: a copy kept in the cache, then a document handler
                // type, then the document location's file system.
                if (cacheInfo.CacheCopyKey != null)
                {
                    var copyFile = cache.Get(cacheInfo.CacheCopyKey);

                    if (copyFile == null)
                        throw new Exception(
                            "Copy of original document stream does not exist in cache folder.");

                    using (Stream fileStream = copyFile.OpenRead())
                        fileResponse.Transmit(
                            fileStream,
                            downloadFileName,
                            copyFile.DateModified,
                            copyFile.Size,
                            true,
                            null,
                            false,
                            false,
                            false);
                }
                else if (cacheInfo.DocumentHandlerType != null)
                {
                    // Activator needs a parameterless constructor on the handler type; a null
                    // stream result is reported as a null-parameter error.
                    var documentHandler =
                        (IDocumentHandler)Activator.CreateInstance(
                            cacheInfo.DocumentHandlerType);

                    var streamResult = documentHandler.OpenRead(
                        cacheInfo.Document,
                        cacheInfo.InputOptions,
                        cacheInfo.DocumentHandlerParameters);

                    if (streamResult == null)
                        throw ExceptionUtil.ParameterNull(
                            "streamResult");

                    // The handler's stream is disposed once Transmit returns.
                    using (streamResult.Stream)
                        fileResponse.Transmit(
                            streamResult.Stream,
                            downloadFileName,
                            true,
                            null);
                }
                else
                {
                    // Key passed to CreateFileSystem; the file system is disposed when its using
                    // block ends, after the transfer.
                    const string disposeKey = "[DocumentLocation]:";

                    using (var fileSystem = 
                        cacheInfo.DocumentLocation.CreateFileSystem(disposeKey))
                    {
                        // The file's metadata supplies the date and size for the response, and a
                        // separate OpenFile call supplies the content.
                        var sourceFile =
                            fileSystem.GetFile(cacheInfo.Document);
                        
                        using (Stream fileStream = 
                            fileSystem.OpenFile(
                                cacheInfo.Document,
                                FileAccessOption.Read))
                            fileResponse.Transmit(
                                fileStream,
                                downloadFileName,
                                sourceFile.DateModified,
                                sourceFile.Size,
                                true,
                                null,
                                false,
                                false,
                                false);
                    }
                }
            }
            catch (Exception ex)
            {
                // The wrapped error is rendered into the download error page rather than rethrown.
                ex = new DocumentViewerException(ex);

                SendErrorPageAndStoreException(ex);
            }
        }

        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void DownloadAsPdf(
            string stateId,
            string cacheInfoKey)
        {
            if (!TrySetState(stateId))
            {
                SendSessionExpiredPage();

                return;
            }
            
            try
            {
                DocumentUltimateWebConfiguration webConfiguration;
                if (!State.TryGetWebConfiguration(out webConfiguration))
                    throw new Exception(
                        "Configuration not found.");

                var cache = webConfiguration.GetCache();
                var cacheInfo =
                    cache.LoadCacheInfo(FileCacheKey.Parse(cacheInfoKey));

                // Checks DownloadAsPdf rather than Download, so each kind of download can be
                // allowed on its own.
                if (!State.HasPermission(
                    DocumentViewerPermissions.DownloadAsPdf))
                    throw new Exception(
                        "Downloading of this file is not allowed.");
                
                // Returns the cached PDF, creating it from the cache info when it is absent.
                var pdfFile = cache.GetOrAddPdf(cacheInfo);

                var fileResponse = new FileResponse(Context);
                string downloadFileName =
                    String.IsNullOrWhiteSpace(State.DownloadFileName)
                        ? cacheInfo.DocumentFileName
                        : State.DownloadFileName;

                // The sent name keeps only the base of the download name and adds .pdf.
                using (Stream fileStream = pdfFile.OpenRead())
                    fileResponse.Transmit(
                        fileStream,
                        new BackSlashPath(downloadFileName).
                            FileNameWithoutExtension + ".pdf",
                        pdfFile.DateModified,
                        pdfFile.Size,
                        true,
                        null,
                        false,
                        false,
                        false);
            }
            catch (Exception ex)
            {
                ex = new DocumentViewerException(ex);
                
                SendErrorPageAndStoreException(ex);
            }
        }

        /// <summary>
        /// The page is read from the assembly's resource store, not from the web folder.
        /// </summary>
        private void SendSessionExpiredPage()
        {
            SendHtmlPage(
                DocumentUltimateWebConfiguration.AssemblyResourceStore,
                @"Html\SessionExpired.html");
        }
        
        /// <summary>
        /// If the headers cannot be set, the request is completed and nothing more is sent.
        /// Otherwise the exception is serialized, with detail depending on DebugMode, into the
        /// page's $ExceptionResult placeholder. Both callers here leave textOnly false, so the full
        /// page and the plain JSON string are used.
        /// </summary>
        private void SendErrorPageAndStoreException(
            Exception exception, bool textOnly = false)
        {
            try
            {
                Response.AppendHeader(
                    "Error-Occured", "true");
                Response.SetCacheControl("no-cache");
            }
            catch
            {
                Context.CompleteRequest();
                
                return;
            }
                
            var exceptionResult = new JsonMethodExceptionResult(
                exception, DebugMode);

            SendHtmlPage(
                DocumentUltimateWebConfiguration.AssemblyResourceStore,
                textOnly
                    ? @"Html\DownloadErrorTextOnly.html" 
                    : @"Html\DownloadError.html", 
                new Dictionary<string, string>(
                    StringComparer.OrdinalIgnoreCase)
                    {
                        { "$ExceptionResult", textOnly 
                            ? exceptionResult.ToJsonDisplayString() 
                            : exceptionResult.ToJsonString() }
                    });
        }
    }
}
