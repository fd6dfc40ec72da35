/*
 * Event arguments for a failed upload, carrying the HTTP context, the exception, and the upload's
 * info and queue, all set in the constructor.
 */
using System;
using System.Web;

namespace GleamTech.Web
{
    public class UploadFailedEventArgs : EventArgs
    {
        public UploadFailedEventArgs(HttpContext context, Exception exception, UploadInfo uploadInfo, UploadQueue uploadQueue)
        {
            Context = context;
            Exception = exception;
            UploadInfo = uploadInfo;
            UploadQueue = uploadQueue;
        }

        public HttpContext Context { get; private set; }
        public Exception Exception { get; private set; }
        public UploadInfo UploadInfo { get; private set; }
        public UploadQueue UploadQueue { get; private set; }
    }
}
