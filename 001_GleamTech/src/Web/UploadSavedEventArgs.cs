/*
 * Event arguments for a saved upload, carrying the HTTP context together with the upload's info
 * and queue, all set in the constructor.
 */
using System;
using System.Web;

namespace GleamTech.Web
{
    public class UploadSavedEventArgs : EventArgs
    {
        public UploadSavedEventArgs(HttpContext context, UploadInfo uploadInfo, UploadQueue uploadQueue)
        {
            Context = context;
            UploadInfo = uploadInfo;
            UploadQueue = uploadQueue;
        }

        public HttpContext Context { get; private set; }
        public UploadInfo UploadInfo { get; private set; }
        public UploadQueue UploadQueue { get; private set; }
    }
}
