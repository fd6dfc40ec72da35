/*
 * Wraps one System.Web HttpContext as the library's IHttpContext; the request and response
 * wrappers are built once here, so every read of Request or Response gets the same instances.
 */
using System;
using System.Web;

namespace GleamTech.AspNet.NetFramework
{
    /// <summary>
    /// IHttpContext over System.Web's HttpContext.
    /// </summary>
    public class AspNetContext : IHttpContext
    {
        private readonly HttpContext _context;

        public AspNetContext(HttpContext context)
        {
            // A null context fails at construction instead of at the first request or response
            // access.
            _context = context ?? throw new ArgumentNullException(nameof(context));
            Request = new AspNetRequest(context.Request);
            Response = new AspNetResponse(context.Response);
        }

        public object OriginalContext => _context;

        public IHttpRequest Request { get; }

        public IHttpResponse Response { get; }
    }
}
