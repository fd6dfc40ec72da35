/*
 * Cancelable event arguments for an upload about to be saved, carrying the context, upload info
 * and queue, and a handler may call Cancel with a message.
 */
using System.Web;

namespace GleamTech.Web
{
    public class UploadSavingEventArgs : CancelEventArgs
    {
        public UploadSavingEventArgs(HttpContext context, UploadInfo uploadInfo, UploadQueue uploadQueue)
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
