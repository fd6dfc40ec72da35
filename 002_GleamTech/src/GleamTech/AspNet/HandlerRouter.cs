using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GleamTech.IO;

namespace GleamTech.AspNet
{
    /// <summary>
    /// Routes requests to handlers by path under the application ("action.ashx",
    /// "action.ashx/Login", or an extensionless "public/..."), without entries in Web.config:
    /// the module that WebActivation registers maps each matching request to its handler.
    /// </summary>
    public static class HandlerRouter
    {
        private static readonly List<HandlerRoute> Routes = new List<HandlerRoute>();

        /// <summary>
        /// Registers a path for a handler type. A handler type may have several paths; the one
        /// registered without a name is its default for GetUrl.
        /// </summary>
        public static void Register<T>(string path, string name = null) where T : Handler, new()
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("The handler path is empty.", nameof(path));

            lock (Routes)
            {
                Routes.RemoveAll(r => r.HandlerType == typeof(T) && r.Name == name);
                Routes.Add(new HandlerRoute(path, name, typeof(T), () => new T()));
            }
        }

        /// <summary>
        /// The URL of a handler's path (of the route registered under the name, or its default
        /// route), with the path info and query parameters appended.
        /// </summary>
        public static ForwardSlashPath GetUrl<T>(string pathInfo = null, string name = null, IDictionary<string, string> queryParameters = null) where T : Handler
        {
            HandlerRoute route;
            lock (Routes)
                route = Routes.FirstOrDefault(r => r.HandlerType == typeof(T) && r.Name == name);

            if (route == null)
                throw new InvalidOperationException("No route is registered for handler " + typeof(T).Name + (name != null ? " under the name \"" + name + "\"" : "") + ".");

            var url = (string)Hosting.ResolveVirtualPath("~/" + route.Path);
            if (!string.IsNullOrEmpty(pathInfo))
                url += "/" + pathInfo.TrimStart('/');
            if (queryParameters != null && queryParameters.Count > 0)
                url += "?" + string.Join("&", queryParameters.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));

            return new ForwardSlashPath(url);
        }

        /// <summary>
        /// Finds the route of a request path relative to the application (no leading slash).
        /// </summary>
        internal static HandlerRoute Match(string relativePath, out string routePathInfo)
        {
            routePathInfo = null;
            lock (Routes)
            {
                foreach (var route in Routes)
                {
                    if (route.TryMatch(relativePath, out routePathInfo))
                        return route;
                }
            }

            return null;
        }
    }
}
