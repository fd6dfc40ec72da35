using System.Linq;
using System.Reflection;

namespace GleamTech.AspNet
{
    /// <summary>
    /// A request handler registered with HandlerRouter. RoutePathInfo is the part of the request
    /// path after the registered path, without leading slash ("action.ashx/Login" gives "Login").
    /// </summary>
    public abstract class Handler
    {
        public IHttpContext Context { get; private set; }

        public IHttpRequest Request { get; private set; }

        public IHttpResponse Response { get; private set; }

        public string RoutePathInfo { get; internal set; } = string.Empty;

        /// <summary>
        /// Sets the context information of the current request.
        /// </summary>
        public virtual void SetContext(IHttpContext context)
        {
            Context = context;
            Request = context.Request;
            Response = context.Response;
        }

        public abstract void Execute();

        /// <summary>
        /// The session access a request needs: the attribute of the JSON method named by the route
        /// path info, else the class's, else none (null).
        /// </summary>
        internal static HandlerSessionMode? GetSessionMode(System.Type handlerType, string routePathInfo)
        {
            var method = typeof(JsonMethodHandler).IsAssignableFrom(handlerType)
                ? JsonMethodHandler.FindMethod(handlerType, routePathInfo)
                : null;

            var attribute = (HandlerSessionAttribute)method?.GetCustomAttributes(typeof(HandlerSessionAttribute), true).FirstOrDefault()
                            ?? handlerType.GetCustomAttribute<HandlerSessionAttribute>(true);

            return attribute?.Mode;
        }
    }
}
