using System.IO;
using GleamTech.AspNet;
using GleamTech.FileSystems.Physical;
using GleamTech.IO;

namespace GleamTech.FileProviders
{
    /// <summary>
    /// Lets engines that work on paths use a provider's file on disk directly.
    /// </summary>
    public static class PhysicalFileHelper
    {
        /// <summary>
        /// True for a file under a physical location that needs no impersonation (with impersonation,
        /// access has to go through the provider's streams).
        /// </summary>
        public static bool TryGetPhysicalPath(FileProvider fileProvider, out PhysicalPath physicalPath)
        {
            var physicalLocation = (fileProvider as LocationFileProvider)?.Location as PhysicalLocation;
            if (physicalLocation == null || physicalLocation.ImpersonationInfo != null)
            {
                physicalPath = null;
                return false;
            }

            physicalPath = Hosting.ResolvePhysicalPath(physicalLocation.Path ?? string.Empty).Append(fileProvider.File);
            return true;
        }

        public static void CreateParentIfNotExists(PhysicalPath physicalPath)
        {
            var parent = physicalPath.Parent().ToString();
            if (parent.Length > 0 && !Directory.Exists(parent))
                Directory.CreateDirectory(parent);
        }
    }
}
