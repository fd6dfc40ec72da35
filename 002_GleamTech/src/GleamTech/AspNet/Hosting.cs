using System;
using System.Web.Hosting;
using GleamTech.IO;

namespace GleamTech.AspNet
{
    /// <summary>
    /// The host of the application: paths starting with "~" resolve under the web application's
    /// folder, or under the application base folder outside a web host.
    /// </summary>
    public static class Hosting
    {
        public static PhysicalPath ResolvePhysicalPath(ForwardSlashPath appRelativePath, PhysicalPath overrideBaseForNonRooted = null)
        {
            // ASP.NET keeps the application's folder in the domain data ".appPath"; reading it does not
            // start System.Web's configuration system outside a web host.
            var basePath = new PhysicalPath(AppDomain.CurrentDomain.GetData(".appPath") as string ?? AppDomain.CurrentDomain.BaseDirectory);
            return PathResolver.ResolvePath(basePath, appRelativePath, overrideBaseForNonRooted);
        }

        /// <summary>
        /// Resolves "~" to the application's virtual path ("/" outside a web host), so "~/a.aspx"
        /// becomes "/app/a.aspx".
        /// </summary>
        public static ForwardSlashPath ResolveVirtualPath(ForwardSlashPath appRelativePath, ForwardSlashPath overrideBaseForNonRooted = null)
        {
            var basePath = new ForwardSlashPath(AppDomain.CurrentDomain.GetData(".appVPath") as string ?? "/");
            return PathResolver.ResolvePath(basePath, appRelativePath, overrideBaseForNonRooted);
        }

        /// <summary>
        /// The physical path of a content file of the application; a relative path is taken from
        /// the application's folder.
        /// </summary>
        public static PhysicalPath ResolveContentPath(string path)
        {
            return ResolvePhysicalPath(path);
        }
    }
}
