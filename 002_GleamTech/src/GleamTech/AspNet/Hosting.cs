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
            var basePath = new PhysicalPath(HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory);
            return PathResolver.ResolvePath(basePath, appRelativePath, overrideBaseForNonRooted);
        }
    }
}
