/*
 * Intercepts ASP.NET requests whose query string names an upload method and saves the posted file
 * before the page handler runs. BeginRequest tags each request in HttpContext.Items with the
 * method and, for Flash, restores cookies held in a static cache. PreRequestHandlerExecute then
 * sends Browser and Flash requests through the form-based path and Ajax requests through a path
 * that reads the raw body via a worker request and tracks progress. Both paths report through the
 * same static events, and a handler can stop either path by cancelling its event arguments, which
 * ends in UploadFailed.
 */
using System;

using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Web;
using GleamTech.IO;
using GleamTech.Util;
using GleamTech.Web.AjaxUpload;

namespace GleamTech.Web
{
    public sealed class UploadModule : IDisposable, IHttpModule
    {
        private const string ValidFormContentType = "multipart/form-data";

        public static class ContextParameter
        {
            public const string IsActive = "GleamTech.Web.UploadModule.IsActive";
            public const string UploadMethod = "GleamTech.Web.UploadModule.UploadMethod";
        }

        public static class QueryStringParameter
        {
            public const string UploadMethod = "UploadMethod";
            public const string ProgressID = "ProgressID";
            public const string CookieCollectionID = "CookieCollectionID";
            public const string QueueID = "QueueID";
            public const string IsLastInQueue = "IsLastInQueue";
        }


        /// <summary>
        /// Cached result of the permission check: -1 means not yet checked, 1 means available, 0
        /// means a demand failed.
        /// </summary>
        static int _ajaxUploadAvailable = -1;
        public static bool IsAjaxUploadAvailable
        {
            get
            {
                if (_ajaxUploadAvailable == -1)
                {
                    try
                    {
                        // A failed Demand throws, so reaching the next line means both permissions
                        // are granted for this code.
                        new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();
                        new ReflectionPermission(ReflectionPermissionFlag.MemberAccess).Demand();
                        _ajaxUploadAvailable = 1;
                    }
                    catch
                    {
                        _ajaxUploadAvailable = 0;
                    }
                }

                return _ajaxUploadAvailable == 1;
            }
        }

        public static bool IsActive
        {
            // Reads the current request's Items, so it needs a current request; it is true once
            // OnBeginRequest has run for that request.
            get { return HttpContext.Current.Items[ContextParameter.IsActive] != null; }
        }

        public static UploadMethod ActiveUploadMethod
        {
            get
            {
                // Requests without a recognised UploadMethod query value have no entry here, so
                // the enum's zero value is returned for them.
                var activeUploadMethodValue = HttpContext.Current.Items[ContextParameter.UploadMethod];
                if (activeUploadMethodValue == null)
                    return default(UploadMethod);

                return (UploadMethod)activeUploadMethodValue;
            }
        }

        /// <summary>
        /// Shared by all requests; entries stay until RemoveCookieCollection is called, since
        /// LoadCookies only reads them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, HttpCookieCollection> _cookieCollections
            = new ConcurrentDictionary<string, HttpCookieCollection>();
        public static void BackupCookieCollection(string cookieCollectionID, HttpCookieCollection cookieCollection)
        {
            // TryAdd leaves an existing entry in place, so a second backup under the same ID is
            // ignored rather than replacing the first.
            _cookieCollections.TryAdd(cookieCollectionID, cookieCollection);
        }

        public static void RemoveCookieCollection(string cookieCollectionID)
        {
            HttpCookieCollection cookieCollection;
            // A missing ID makes TryRemove return false with no error.
            _cookieCollections.TryRemove(cookieCollectionID, out cookieCollection);
        }


        public void Init(HttpApplication application)
        {
            // BeginRequest comes before authentication and session in the pipeline, so cookies
            // restored there are visible to them; PreRequestHandlerExecute comes after, just
            // before the handler reads the request.
            application.BeginRequest += OnBeginRequest;
            application.PreRequestHandlerExecute += OnPreRequestHandlerExecute;
        }


        public void Dispose()
        {
        }


        private static void OnBeginRequest(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var context = application.Context;

            // Set on every request, upload or not.
            context.Items[ContextParameter.IsActive] = true;

            // A missing value becomes empty and matches none of the methods below, so no
            // UploadMethod entry is stored and OnPreRequestHandlerExecute does nothing.
            string uploadMethod = context.Request.QueryString[QueryStringParameter.UploadMethod] ?? string.Empty;
            if (uploadMethod.Equals(ValidUploadMethods.Browser, StringComparison.OrdinalIgnoreCase))
            {
                context.Items[ContextParameter.UploadMethod] = UploadMethod.Browser;
            }
            else if (uploadMethod.Equals(ValidUploadMethods.Ajax, StringComparison.OrdinalIgnoreCase))
            {
                context.Items[ContextParameter.UploadMethod] = UploadMethod.Ajax;
            }
            else if (uploadMethod.Equals(ValidUploadMethods.Flash, StringComparison.OrdinalIgnoreCase))
            {
                context.Items[ContextParameter.UploadMethod] = UploadMethod.Flash;
                // Only Flash requests get cookies restored from the cache, keyed by the
                // CookieCollectionID query value.
                LoadCookies(context);
            }
        }

        private static void OnPreRequestHandlerExecute(object sender, EventArgs e)
        {
            var application = (HttpApplication)sender;
            var context = application.Context;

            // Requests served by DefaultHttpHandler are left untouched.
            if (context.Handler is DefaultHttpHandler)
                return;

            if (context.Items[ContextParameter.UploadMethod] == null)
                return;

            switch ((UploadMethod)context.Items[ContextParameter.UploadMethod])
            {
                case UploadMethod.Browser:
                case UploadMethod.Flash:
                    HandleFormBasedRequest(context);
                    break;

                case UploadMethod.Ajax:
                    HandleAjaxBasedRequest(context);
                    break;
            }
        }

        private static void HandleFormBasedRequest(HttpContext context)
        {
            var request = context.Request;

            UploadInfo uploadInfo = null;
            UploadQueue uploadQueue = null;
            var isLastInStandardUploadQueue = false;

            try
            {
                // A cancelled UploadInitializing throws inside RaiseEvent, so it lands in the
                // catch below and raises UploadFailed.
                RaiseEvent(UploadInitializing, new UploadInitializingEventArgs(context));

                if (!request.ContentType.StartsWith(ValidFormContentType,
                    StringComparison.OrdinalIgnoreCase))
                    throw new ApplicationException("Invalid form content type.");

                // long.Parse throws if CONTENT_LENGTH is missing or not numeric; the catch turns
                // that into UploadFailed.
                var contentLength = long.Parse(request.ServerVariables["CONTENT_LENGTH"]);
                if (contentLength <= 0)
                    throw new ApplicationException(string.Format("Invalid content length: {0}.", contentLength));

                context.Server.ScriptTimeout = 86400; //1 Day

                // Reading Request.Files makes ASP.NET read and parse the whole multipart body, so
                // the timeout above has to be raised first.
                var fileCount = request.Files.Count;
                // No file, or an empty file below, ends the request quietly with no Saving, Saved
                // or Failed event.
                if (fileCount < 1)
                    return;

                // Only the first posted file is handled; any others are ignored.
                var postedFile = request.Files[0];

                uploadInfo = new UploadInfo(
                    (UploadMethod)context.Items[ContextParameter.UploadMethod],
                    Path.GetFileName(postedFile.FileName),
                    postedFile.InputStream.Length,
                    postedFile.ContentType);

                if (uploadInfo.FileSize <= 0)
                    return;

                uploadQueue = UploadQueue.Get(context.Request.QueryString[QueryStringParameter.QueueID]);
                // Set right after the queue lookup, so whenever it is true in the catch, the queue
                // was already fetched.
                isLastInStandardUploadQueue =
                    context.Request.QueryString[QueryStringParameter.IsLastInQueue] == "true";

                RaiseEvent(UploadSaving, new UploadSavingEventArgs(context, uploadInfo, uploadQueue));
                // An UploadSaving handler supplies the target stream by setting
                // uploadInfo.FileStream.
                if (uploadInfo.FileStream == null)
                    return; //If no OutputStream supplied, go with fileUpload.saveAs

                using (var fileDataStream = uploadInfo.FileStream)
                {
                    // The hash stream writes to Stream.Null, so each chunk is hashed as it is
                    // copied, and the data is read only once.
                    using (var sha256 = (HashAlgorithm)CryptoConfig.CreateFromName("System.Security.Cryptography.SHA256"))
                    using (var hashStream = new CryptoStream(Stream.Null, sha256, CryptoStreamMode.Write))
                    {
                        sha256.Initialize();

                        byte[] buffer = new byte[32768];
                        // A 100,000-byte file is read as 32768, 32768, 32768 and 1696 bytes; the
                        // next Read returns 0 and ends the loop.
                        while (true)
                        {
                            int readBytes = postedFile.InputStream.Read(buffer, 0, buffer.Length);
                            if (readBytes <= 0)
                                break;

                            uploadInfo.FileStream.Write(buffer, 0, readBytes);
                            hashStream.Write(buffer, 0, readBytes);
                        }
                        // Closing flushes the final block into the hash, which sha256.Hash needs
                        // before it can be read.
                        hashStream.Close();

                        uploadInfo.FileHash = CryptoManager.ToHex(sha256.Hash);
                        // The size is reset from what was written to the target stream, not from
                        // the posted stream's length.
                        uploadInfo.FileSize = uploadInfo.FileStream.Length;
                    }
                }

                // The using block has already disposed the target stream, so queue consumers get
                // the saved file, not an open stream.
                uploadQueue.Add(uploadInfo);
                if (isLastInStandardUploadQueue)
                    uploadQueue.Complete();

                RaiseEvent(UploadSaved, new UploadSavedEventArgs(context, uploadInfo, uploadQueue));
            }
            catch (Exception ex)
            {
                // The queue is dropped only when the last file fails; earlier files keep it so
                // later ones can still join.
                if (isLastInStandardUploadQueue)
                    UploadQueue.Remove(uploadQueue);

                RaiseEvent(UploadFailed, new UploadFailedEventArgs(context, ex, uploadInfo, uploadQueue));
            }
        }


        private static void HandleAjaxBasedRequest(HttpContext context)
        {
            var request = context.Request;

            TempReadEnabledHttpInputStream tempInputStream = null;
            AjaxSaveUploadDataBuffer saveUploadDataBuffer = null;

            // Used both as the progress key and, in the finally block, to remove that entry.
            var ajaxUploadID = context.Request.QueryString[QueryStringParameter.ProgressID];

            UploadProgress uploadProgress = null;
            var isLastInStandardUploadQueue = false;

            try
            {
                RaiseEvent(UploadInitializing, new UploadInitializingEventArgs(context));

                if (!request.ContentType.StartsWith(ValidFormContentType,
                    StringComparison.OrdinalIgnoreCase))
                    throw new ApplicationException("Invalid form content type.");

                var contentLength = long.Parse(request.ServerVariables["CONTENT_LENGTH"]);
                if (contentLength <= 0)
                    throw new ApplicationException(string.Format("Invalid content length: {0}.", contentLength));

                if (string.IsNullOrEmpty(ajaxUploadID))
                    throw new ApplicationException("Progress ID must not be empty.");

                isLastInStandardUploadQueue =
                    context.Request.QueryString[QueryStringParameter.IsLastInQueue] == "true";

                // Saving and Saved are not raised directly here; the progress object calls these
                // callbacks while the data is saved. It is registered before the checks that
                // follow so that the catch can still report its UploadInfo and UploadQueue.
                uploadProgress = UploadProgress.Add(
                    ajaxUploadID,
                    context.Request.QueryString[QueryStringParameter.QueueID],
                    isLastInStandardUploadQueue,
                    (uploadInfo, uploadQueue) => RaiseEvent(UploadSaving,
                        new UploadSavingEventArgs(context, uploadInfo, uploadQueue)),
                    (uploadInfo, uploadQueue) => RaiseEvent(UploadSaved,
                        new UploadSavedEventArgs(context, uploadInfo, uploadQueue)));

                context.Server.ScriptTimeout = 86400; //1 Day

                if (!IsAjaxUploadAvailable)
                    throw new ApplicationException("Upload data preparation facility is not available currently.");

                // This limit applies only to the Ajax path; the form-based path has no such check.
                if (contentLength
                    > ConfigurationSettings.FileUploaderFormBasedHandlerMaxUploadSize)
                    throw new ApplicationException("Maximum allowed request limit is exceeded.");

                // Prepare infrastructure that will provide us ways to manupulate upload request data
                var workerRequest = AjaxUploadMarshaller.GetWorkerRequest(context);

                var encoding = request.ContentEncoding;
                var contentType = request.ContentType;
                // ToLowerInvariant keeps the string's length, so the index found in the lowered
                // copy is valid in the original, and the Substring below keeps the boundary's own
                // case.
                var boundaryTokenIndex = contentType.ToLowerInvariant().IndexOf(Constants.BoundaryToken);
                if (boundaryTokenIndex < 0)
                    throw new ApplicationException("Ajax upload header is invalid.");

                // boundaryTokenValue will hold per request specific value like- '3fbed8a0853bd767'.
                var boundaryTokenValue = "--" + contentType.Substring(boundaryTokenIndex + Constants.BoundaryToken.Length);

                // Build data preparation buffer
                tempInputStream = new TempReadEnabledHttpInputStream(workerRequest);
                // The buffer reads the body through tempInputStream and reports to uploadProgress
                // as data arrives.
                saveUploadDataBuffer = new AjaxSaveUploadDataBuffer(tempInputStream, contentLength, encoding, boundaryTokenValue, uploadProgress);

                // Save file content at server side
                var uploadDataSaver = new AjaxUploadDataSaver(saveUploadDataBuffer);
                uploadDataSaver.SaveUploadData();

                // Submit file content from server side
                var requestBuffer = saveUploadDataBuffer.Encoding.GetBytes(saveUploadDataBuffer.LoadFormCode);
                AjaxUploadMarshaller.SubmitSaveUploadData(context.ApplicationInstance, workerRequest, requestBuffer);

                // Any status other than Completed counts as a failure even when no step threw.
                if (uploadProgress.UploadStatus != UploadStatus.Completed)
                    throw new ApplicationException("Ajax-based upload is not completed succesfully.");
            }
            catch (Exception ex)
            {
                // uploadProgress is null if the exception came before or inside
                // UploadProgress.Add, and then Failed gets null info and queue.
                var uploadInfo = uploadProgress != null ? uploadProgress.UploadInfo : null;

                var uploadQueue = uploadProgress != null ? uploadProgress.UploadQueue : null;

                if (isLastInStandardUploadQueue)
                    UploadQueue.Remove(uploadQueue);

                RaiseEvent(UploadFailed, new UploadFailedEventArgs(context, ex, uploadInfo, uploadQueue));
            }
            finally
            {
                // Runs on success and on failure so the progress entry does not outlive the
                // request; the buffer is disposed before the stream it reads from.
                if (!string.IsNullOrEmpty(ajaxUploadID))
                    UploadProgress.Remove(ajaxUploadID);

                if (saveUploadDataBuffer != null)
                    saveUploadDataBuffer.Dispose();

                if (tempInputStream != null)
                    tempInputStream.Dispose();
            }
        }


        private static void LoadCookies(HttpContext context)
        {
            HttpRequest request = context.Request;

            string cookieCollectionID = request.QueryString[QueryStringParameter.CookieCollectionID];
            if (!string.IsNullOrEmpty(cookieCollectionID))
            {
                HttpCookieCollection cookieCollection;
                if (_cookieCollections.TryGetValue(cookieCollectionID, out cookieCollection))
                {
                    // Enumerating an HttpCookieCollection yields cookie names, hence the lookup by
                    // name.
                    foreach (string cookieName in cookieCollection)
                    {
                        var cookie = cookieCollection[cookieName];
                        var httpCookie = request.Cookies[cookie.Name];
                        if (httpCookie == null)
                        {
                            // A cached cookie that the request lacks is added; one it already has
                            // keeps its object but takes the cached value.
                            request.Cookies.Add(cookie);
                        }
                        else
                        {
                            httpCookie.Value = cookie.Value;
                            request.Cookies.Set(httpCookie);
                        }
                    }
                }
            }
        }

        public static event EventHandler<UploadInitializingEventArgs> UploadInitializing;
        public static event EventHandler<UploadSavingEventArgs> UploadSaving;
        public static event EventHandler<UploadSavedEventArgs> UploadSaved;
        public static event EventHandler<UploadFailedEventArgs> UploadFailed;

        /// <summary>
        /// Handlers get a null sender because the events are static and shared by all requests.
        /// </summary>
        internal static void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> eventHandler, TEventArgs eventArgs)
            where TEventArgs : EventArgs
        {
            if (eventHandler == null)
                return;

            eventHandler(null, eventArgs);
            // When a handler cancels, this throws with the handler's message; callers catch it and
            // raise UploadFailed, so cancelling aborts the upload.
            var ev = eventArgs as CancelEventArgs;
            if (ev != null && ev.IsCanceled)
                throw new ApplicationException(ev.Message);
        }
    }
}
