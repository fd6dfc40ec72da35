using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace GleamTech.Web.AjaxUpload
{
    /// <summary>
    /// Reaches the request below ASP.NET: the worker request whose body an Ajax upload reads itself,
    /// and the request's input, which is then replaced by the form without the file's data.
    /// </summary>
    public static class AjaxUploadMarshaller
    {
        public static HttpWorkerRequest GetWorkerRequest(HttpContext context)
        {
            return (HttpWorkerRequest)((IServiceProvider)context).GetService(typeof(HttpWorkerRequest));
        }

        /// <summary>
        /// After the upload module has read the body from the worker request, Request.InputStream and
        /// Request.Form would find nothing; this gives them the remaining form instead. Mono's
        /// HttpRequest keeps its input in the fields set here (the module demands MemberAccess
        /// reflection for this; Mono reads the form from the stream's buffer, so it is visible); where
        /// they are missing, the request is left as it is.
        /// </summary>
        public static void SubmitSaveUploadData(HttpApplication application, HttpWorkerRequest workerRequest, byte[] requestBuffer)
        {
            var request = application.Context.Request;
            var inputStreamField = typeof(HttpRequest).GetField("input_stream", BindingFlags.Instance | BindingFlags.NonPublic);
            var contentLengthField = typeof(HttpRequest).GetField("content_length", BindingFlags.Instance | BindingFlags.NonPublic);
            if (inputStreamField == null || contentLengthField == null)
                return;

            inputStreamField.SetValue(request, new MemoryStream(requestBuffer, 0, requestBuffer.Length, false, true));
            contentLengthField.SetValue(request, requestBuffer.Length);
        }
    }
}
