/*
 * Adapts a System.Web HttpResponse to IHttpResponse: status, headers, caching, cookies and output
 * forward to the wrapped response, and errors are produced as HttpException so callers such as
 * JsonMethodHandler can read the intended status code back with GetHttpCode.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;

namespace GleamTech.AspNet.NetFramework
{
    /// <summary>
    /// IHttpResponse over System.Web's HttpResponse.
    /// </summary>
    public class AspNetResponse : IHttpResponse
    {
        private readonly HttpResponse _response;

        public AspNetResponse(HttpResponse response)
        {
            _response = response;
        }

        public object OriginalResponse => _response;

        public int StatusCode
        {
            get => _response.StatusCode;
            set => _response.StatusCode = value;
        }

        public string ContentType
        {
            get => _response.ContentType;
            set => _response.ContentType = value;
        }

        public string Charset
        {
            get => _response.Charset;
            set => _response.Charset = value;
        }

        public Encoding ContentEncoding
        {
            get => _response.ContentEncoding;
            set => _response.ContentEncoding = value;
        }

        public NameValueCollection Headers => _response.Headers;

        public bool BufferOutput
        {
            get => _response.BufferOutput;
            set => _response.BufferOutput = value;
        }

        public TextWriter Output => _response.Output;

        public Stream OutputStream => _response.OutputStream;

        public bool IsClientConnected => _response.IsClientConnected;

        public bool SuppressContent
        {
            get => _response.SuppressContent;
            set => _response.SuppressContent = value;
        }

        public void AppendHeader(string name, string value)
        {
            _response.AppendHeader(name, value);
        }

        public void ClearHeaders()
        {
            _response.ClearHeaders();
        }

        /// <summary>
        /// The cacheability is a name of HttpCacheability ("Public", "Private", "NoCache", ...).
        /// </summary>
        public void SetCacheControl(string cacheability, TimeSpan? maxAge)
        {
            // Parsing ignores case, so "nocache" and "NoCache" both work; a name that is not an
            // HttpCacheability member throws. ("Public", one hour) gives a public response with a
            // max age of 3600 seconds; without maxAge only the cacheability is set.
            _response.Cache.SetCacheability((HttpCacheability)Enum.Parse(typeof(HttpCacheability), cacheability, true));
            if (maxAge.HasValue)
                _response.Cache.SetMaxAge(maxAge.Value);
        }

        public void AddCookie(string key, string value)
        {
            _response.Cookies.Add(new HttpCookie(key, value));
        }

        public void AddCookie(string key, string value, HttpCookieOptions cookieOptions)
        {
            // Secure and HttpOnly are always copied from the options, while Path and Expires are
            // set only when given, so null values leave HttpCookie's defaults and a missing
            // Expires keeps it a session cookie.
            var cookie = new HttpCookie(key, value) { Secure = cookieOptions.Secure, HttpOnly = cookieOptions.HttpOnly };
            if (cookieOptions.Path != null)
                cookie.Path = cookieOptions.Path;
            if (cookieOptions.Expires.HasValue)
                cookie.Expires = cookieOptions.Expires.Value;
            _response.Cookies.Add(cookie);
        }

        public void DeleteCookie(string key)
        {
            // A cookie cannot be removed from the client directly, so an empty one with the same
            // name and an expiry a year in the past is sent, which makes the browser discard it.
            _response.Cookies.Add(new HttpCookie(key, string.Empty) { Expires = DateTime.Now.AddYears(-1) });
        }

        public void ClearCookies()
        {
            // This clears only the cookies queued on this response, not those the client holds.
            _response.Cookies.Clear();
        }

        public void ClearContent()
        {
            _response.ClearContent();
        }

        public Exception GetException(int httpCode, string message)
        {
            // An HttpException carries the status, so JsonMethodHandler's catch writes e.g. 404 or
            // 405 instead of a plain 500.
            return new HttpException(httpCode, message);
        }

        public Exception GetException(int httpCode, string message, Exception innerException)
        {
            return new HttpException(httpCode, message, innerException);
        }

        public Exception GetException(string message, Exception innerException)
        {
            // Without a status code the exception is given 500.
            return new HttpException(500, message, innerException);
        }

        /// <summary>
        /// Throws when a filter other than the host's own output sink is installed on the response.
        /// </summary>
        public void EnsureNoFilter()
        {
            var filter = _response.Filter;
            // Filters whose types belong to System.Web's own namespace are accepted as the host's
            // own output sink; a filter of any other namespace, such as one added by a module for
            // compression, throws, naming its type.
            if (filter != null && filter.GetType().Namespace != typeof(HttpResponse).Namespace)
                throw new InvalidOperationException("A response filter is installed: " + filter.GetType().FullName);
        }
    }
}
