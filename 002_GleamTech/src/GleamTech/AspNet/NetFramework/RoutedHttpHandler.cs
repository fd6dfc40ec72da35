using System.Web;
using System.Web.SessionState;

namespace GleamTech.AspNet.NetFramework
{
    /// <summary>
    /// The ASP.NET handler of a routed request: it creates the registered Handler, gives it the
    /// request and runs it. The session state it asks for follows the handler's
    /// HandlerSessionAttribute (through the marker interfaces, which every host honours).
    /// </summary>
    public class RoutedHttpHandler : IHttpHandler
    {
        private HandlerRoute _route;
        private string _routePathInfo;
        private SessionStateBehavior _sessionStateBehavior;

        internal static RoutedHttpHandler Create(HandlerRoute route, string routePathInfo)
        {
            var mode = Handler.GetSessionMode(route.HandlerType, routePathInfo);
            var handler = mode == null ? new RoutedHttpHandler()
                : mode == HandlerSessionMode.ReadOnly ? new ReadOnlySessionRoutedHttpHandler()
                : new SessionRoutedHttpHandler();

            handler._route = route;
            handler._routePathInfo = routePathInfo;
            handler._sessionStateBehavior = mode == null ? SessionStateBehavior.Disabled
                : mode == HandlerSessionMode.ReadOnly ? SessionStateBehavior.ReadOnly
                : SessionStateBehavior.Required;
            return handler;
        }

        public bool IsReusable => false;

        public SessionStateBehavior GetSessionStateBehavior()
        {
            return _sessionStateBehavior;
        }

        public void ProcessRequest(HttpContext context)
        {
            var handler = _route.CreateHandler();
            handler.RoutePathInfo = _routePathInfo;
            handler.SetContext(new AspNetContext(context));
            handler.Execute();
        }

        private sealed class SessionRoutedHttpHandler : RoutedHttpHandler, IRequiresSessionState
        {
        }

        private sealed class ReadOnlySessionRoutedHttpHandler : RoutedHttpHandler, IReadOnlySessionState
        {
        }
    }
}
