/*
 * Abstracts an outgoing HTTP response: status, content type, charset and encoding, headers,
 * buffering, text and binary output, and cookies, with one AddCookie overload taking
 * HttpCookieOptions. The GetException overloads return an Exception for the caller to throw, built
 * from an HTTP code, a message and an optional inner exception.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace GleamTech.AspNet
{
    public interface IHttpResponse
    {
        Object OriginalResponse { get; }

        Int32 StatusCode { get; set; }

        String ContentType { get; set; }

        String Charset { get; set; }

        Encoding ContentEncoding { get; set; }

        NameValueCollection Headers { get; }

        Boolean BufferOutput { get; set; }

        TextWriter Output { get; }

        System.IO.Stream OutputStream { get; }

        Boolean IsClientConnected { get; }

        Boolean SuppressContent { get; set; }

        void AppendHeader(String name, String value);

        void ClearHeaders();

        /// <summary>
        /// maxAge is nullable, so a cacheability can be set without an age.
        /// </summary>
        void SetCacheControl(String cacheability, TimeSpan? maxAge);

        void AddCookie(String key, String value);

        void AddCookie(String key, String value, HttpCookieOptions cookieOptions);

        void DeleteCookie(String key);

        void ClearCookies();

        void ClearContent();

        Exception GetException(Int32 httpCode, String message);

        Exception GetException(Int32 httpCode, String message, Exception innerException);

        Exception GetException(String message, Exception innerException);

        void EnsureNoFilter();
    }
}
