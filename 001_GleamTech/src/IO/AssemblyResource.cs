using System.IO;
using System.Reflection;
using GleamTech.Reflection;

namespace GleamTech.IO
{
    /// <summary>
    /// Embedded resources by name, matched without regard to case (through the library's
    /// AssemblyResourceHelper). A folder path such as "Icons/FileTypes/" gives a name ending in ".",
    /// so that it is the prefix of the names of the files in that folder.
    /// </summary>
    public static class AssemblyResource
    {
        public static string ConstructResourceName(string resourceNamespace, string resourcePath)
        {
            var resourceName = AssemblyResourceHelper.ConstructResourceName(resourceNamespace.TrimEnd('.'), resourcePath);

            if (resourcePath.EndsWith("/") || resourcePath.EndsWith("\\"))
                resourceName += ".";

            return resourceName;
        }

        public static string[] GetResourceNames(Assembly assembly)
        {
            return AssemblyResourceHelper.GetResourceNames(assembly);
        }

        /// <summary>
        /// Returns null when the assembly has no resource of that name.
        /// </summary>
        public static Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            var existingResourceName = AssemblyResourceHelper.FindResourceName(assembly, resourceName);

            return existingResourceName == null ? null : assembly.GetManifestResourceStream(existingResourceName);
        }

        public static string GetExistingResourceName(Assembly assembly, string resourceNamespace, string resourcePath)
        {
            return AssemblyResourceHelper.FindResourceName(assembly, ConstructResourceName(resourceNamespace, resourcePath));
        }
    }
}
