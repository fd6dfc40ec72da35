using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// The cookies of a request, by name; a missing cookie gives null.
    /// </summary>
    public interface IHttpCookieCollection
    {
        String this[String key] { get; }
    }
}
