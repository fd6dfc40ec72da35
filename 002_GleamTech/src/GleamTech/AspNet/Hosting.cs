using System;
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
    }
}
