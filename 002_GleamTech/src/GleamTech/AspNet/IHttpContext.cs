using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// The context of one request. OriginalContext is the host's own context object.
    /// </summary>
    public interface IHttpContext
    {
        Object OriginalContext { get; }

        IHttpRequest Request { get; }

        IHttpResponse Response { get; }
    }
}
