/*
 * Abstracts an incoming HTTP request: method, path, URLs, client and server addresses, headers,
 * cookies, form fields, uploaded files as IHttpFormFile, and the raw body stream. OriginalRequest
 * returns the underlying object typed as Object, so using it requires a cast.
 */
using System;
using System.Collections.Specialized;
using System.Text;

namespace GleamTech.AspNet
{
    public interface IHttpRequest
    {
        Object OriginalRequest { get; }

        String HttpMethod { get; }

        String Path { get; }

        NameValueCollection QueryString { get; }

        Uri Url { get; }

        Uri UrlReferrer { get; }

        String RemoteIp { get; }

        String LocalIp { get; }

        Boolean IsLocal { get; }

        /// <summary>
        /// The type is nullable, so callers must handle a request that reports no length.
        /// </summary>
        Int64? ContentLength { get; }

        String ContentType { get; }

        Encoding ContentEncoding { get; }

        String[] AcceptTypes { get; }

        NameValueCollection Headers { get; }

        IHttpCookieCollection Cookies { get; }

        NameValueCollection Form { get; }

        IHttpFormFile[] Files { get; }

        System.IO.Stream InputStream { get; }

        String this[String key] { get; }

        Boolean CanDisableRuntimeMaxRequestSize { get; }

        /// <summary>
        /// Sits alongside CanDisableRuntimeMaxRequestSize; the flag asks for the request size limit
        /// to be lifted for this stream.
        /// </summary>
        System.IO.Stream GetBufferlessInputStream(Boolean disableMaxRequestSize);
    }
}
