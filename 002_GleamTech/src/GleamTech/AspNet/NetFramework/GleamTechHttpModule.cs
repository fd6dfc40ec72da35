using System;
using System.Web;

namespace GleamTech.AspNet.NetFramework
{
    /// <summary>
    /// Registered by WebActivation. Its first Init (after Application_Start) raises
    /// GleamTechWebConfiguration.ApplicationStarted; then each request whose path matches a
    /// HandlerRouter route is given that route's handler, in place of the handler its extension
    /// maps to.
    /// </summary>
    public sealed class GleamTechHttpModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            GleamTechWebConfiguration.OnApplicationStarted();

            application.PostResolveRequestCache += OnPostResolveRequestCache;
        }

        private static void OnPostResolveRequestCache(object sender, EventArgs e)
        {
            var context = ((HttpApplication)sender).Context;
            var request = context.Request;

            var relativePath = request.Path.Substring(request.ApplicationPath.TrimEnd('/').Length).TrimStart('/');
            var route = HandlerRouter.Match(relativePath, out var routePathInfo);
            if (route != null)
                context.RemapHandler(RoutedHttpHandler.Create(route, routePathInfo));
        }

        public void Dispose()
        {
        }
    }
}
