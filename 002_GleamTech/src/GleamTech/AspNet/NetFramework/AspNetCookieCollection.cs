/*
 * Gives the library a request's cookies by name, exposing only each cookie's value.
 */
using System.Web;

namespace GleamTech.AspNet.NetFramework
{
    /// <summary>
    /// IHttpCookieCollection over System.Web's HttpCookieCollection.
    /// </summary>
    public class AspNetCookieCollection : IHttpCookieCollection
    {
        private readonly HttpCookieCollection _cookies;

        public AspNetCookieCollection(HttpCookieCollection cookies)
        {
            _cookies = cookies;
        }

        /// <summary>
        /// When the collection has no cookie of that name, the null-conditional turns it into a
        /// null value instead of an exception.
        /// </summary>
        public string this[string key] => _cookies[key]?.Value;
    }
}
