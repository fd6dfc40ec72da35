/*
 * Cancelable event arguments that carry only the HTTP context, and a handler can call Cancel with
 * a message.
 */
using System.Web;

namespace GleamTech.Web
{
    public class UploadInitializingEventArgs : CancelEventArgs
    {
        public UploadInitializingEventArgs(HttpContext context)
        {
            Context = context;
        }

        public HttpContext Context { get; private set; }
    }
}
