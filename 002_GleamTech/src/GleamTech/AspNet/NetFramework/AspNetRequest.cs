/*
 * Adapts a System.Web HttpRequest to IHttpRequest, mostly by forwarding each member, so handlers
 * such as JsonMethodHandler read methods, form, query string, body and uploads without depending
 * on System.Web.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace GleamTech.AspNet.NetFramework
{
    /// <summary>
    /// IHttpRequest over System.Web's HttpRequest.
    /// </summary>
    public class AspNetRequest : IHttpRequest
    {
        private readonly HttpRequest _request;

        public AspNetRequest(HttpRequest request)
        {
            _request = request;
        }

        public object OriginalRequest => _request;

        public string HttpMethod => _request.HttpMethod;

        /// <summary>
        /// This is the full virtual path including the application path (e.g.
        /// "/app/action.ashx/Login"), not a path relative to the application.
        /// </summary>
        public string Path => _request.Path;

        public NameValueCollection QueryString => _request.QueryString;

        public Uri Url => _request.Url;

        public Uri UrlReferrer => _request.UrlReferrer;

        public string RemoteIp => _request.UserHostAddress;

        public string LocalIp => _request.ServerVariables["LOCAL_ADDR"];

        public bool IsLocal => _request.IsLocal;

        /// <summary>
        /// HttpRequest.ContentLength is 0 both for an empty body and for no header, so a missing
        /// Content-Length header gives null instead.
        /// </summary>
        public long? ContentLength => _request.Headers["Content-Length"] == null ? (long?)null : _request.ContentLength;

        public string ContentType => _request.ContentType;

        public Encoding ContentEncoding => _request.ContentEncoding;

        public string[] AcceptTypes => _request.AcceptTypes;

        public NameValueCollection Headers => _request.Headers;

        /// <summary>
        /// A new wrapper is made on each read; it holds no state of its own.
        /// </summary>
        public IHttpCookieCollection Cookies => new AspNetCookieCollection(_request.Cookies);

        public NameValueCollection Form => _request.Form;

        /// <summary>
        /// Files are taken by position, not by key, because several files posted under the same
        /// field name repeat that key in AllKeys and a lookup by key would return only the first.
        /// </summary>
        public IHttpFormFile[] Files => _request.Files.AllKeys.Select((key, i) => (IHttpFormFile)new AspNetFormFile(key, _request.Files[i])).ToArray();

        public Stream InputStream => _request.InputStream;

        /// <summary>
        /// Uses HttpRequest's combined lookup over query string, form, cookies and server
        /// variables.
        /// </summary>
        public string this[string key] => _request[key];

        /// <summary>
        /// GetBufferlessInputStream can lift the runtime's request size limit on this host.
        /// </summary>
        public bool CanDisableRuntimeMaxRequestSize => true;

        public Stream GetBufferlessInputStream(bool disableMaxRequestSize)
        {
            return _request.GetBufferlessInputStream(disableMaxRequestSize);
        }
    }
}
