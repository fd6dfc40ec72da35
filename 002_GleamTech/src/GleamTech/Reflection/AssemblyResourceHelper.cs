/*
 * Finds embedded manifest resources by turning a namespace and a relative path into a dotted
 * resource name and matching it without regard to case. The names for each assembly are read once,
 * then sorted with OrdinalIgnoreCase and cached. FindResourceName can then binary-search them and
 * return the exact stored spelling, which GetResourceStream opens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GleamTech.IO;

namespace GleamTech.Reflection
{
    public class AssemblyResourceHelper
    {
        /// <summary>
        /// Shared by every call, and GetResourceNames hands out this cached array itself, so
        /// changing its order would break the binary search in FindResourceName.
        /// </summary>
        private static readonly ConcurrentDictionary<Assembly, string[]> resourceNamesCache =
            new ConcurrentDictionary<Assembly, string[]>();

        public static string[] GetResourceNames(Assembly resourceAssembly)
        {
            return resourceNamesCache.GetOrAdd(resourceAssembly, newResourceAssembly =>
            {
                var resourceNames = newResourceAssembly.GetManifestResourceNames();
                // This sort must use the same comparer as the BinarySearch in FindResourceName, or
                // lookups can miss names that exist.
                Array.Sort(resourceNames, StringComparer.OrdinalIgnoreCase);
                return resourceNames;
            });
        }

        public static Stream GetResourceStream(Assembly resourceAssembly, string resourceNamespace, string relativeFilePath)
        {
            var resourceName = ConstructResourceName(resourceNamespace, relativeFilePath);
            var foundResourceName = FindResourceName(resourceAssembly, resourceName);

            if (foundResourceName == null)
                throw new Exception(string.Format(CommonResources.AssemblyResourceStoreResourceNotFound, resourceName, resourceAssembly.FullName));

            // The stored spelling is passed because GetManifestResourceStream matches names
            // case-sensitively.
            return resourceAssembly.GetManifestResourceStream(foundResourceName);
        }

        public static string ConstructResourceName(string resourceNamespace, string relativeFilePath)
        {
            var resourceName = string.Empty;

            if (resourceNamespace != null)
                resourceName += resourceNamespace;

            if (relativeFilePath != null)
            {
                relativeFilePath = EncodeRelativeFilePath(relativeFilePath);

                // The dot goes in only when both sides have text: ("App.Res", "logo.png") gives
                // "App.Res.logo.png", and a null or blank namespace gives just "logo.png".
                if (!string.IsNullOrWhiteSpace(resourceName) && !string.IsNullOrWhiteSpace(relativeFilePath))
                    resourceName += ".";

                resourceName += relativeFilePath;
            }

            return resourceName;
        }

        public static IEnumerable<string> EnumerateResourceFileNames(Assembly resourceAssembly, string resourceNamespace, string relativeParentFolderPath, string fileExtension)
        {
            // A placeholder file is appended so that the folder names are encoded as folder parts
            // of a path, since the last part is never encoded; the placeholder is then removed to
            // leave the prefix.
            var dummyFilePath = new BackSlashPath(relativeParentFolderPath).Append("#dummyfile");
            var prefix = ConstructResourceName(resourceNamespace, (string)dummyFilePath).Replace("#dummyfile", "");

            if (prefix.Length > 0 && !prefix.EndsWith("."))
                prefix += ".";

            // An empty extension matches every name under the prefix, and each result has the
            // prefix cut off.
            if (fileExtension.Length > 0 && !fileExtension.StartsWith("."))
                fileExtension = "." + fileExtension;

            foreach (var resourceName in GetResourceNames(resourceAssembly))
            {
                if (resourceName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                    && resourceName.EndsWith(fileExtension, StringComparison.OrdinalIgnoreCase))
                    yield return resourceName.Substring(prefix.Length);
            }
        }

        public static string FindResourceName(Assembly resourceAssembly, string resourceName)
        {
            var resourceNames = GetResourceNames(resourceAssembly);
            var index = Array.BinarySearch(resourceNames, resourceName, StringComparer.OrdinalIgnoreCase);

            if (index > -1)
                return resourceNames[index];

            return null;
        }

        private static string EncodeRelativeFilePath(string relativeFilePath)
        {
            var path = new ForwardSlashPath(relativeFilePath);
            if (path.PartsCount == 1)
                return path[0];

            var parts = path.ToArray();
            for (var i = 0; i < parts.Length - 1; i++)
            {
                var dotIndex = parts[i].IndexOf('.');
                var dashIndex = parts[i].IndexOf('-');

                // This runs on folder parts only; a single-part path and the final file name are
                // left unchanged. In a part that has both a dash and a dot, each dot after the
                // first dash becomes "._". The dashes then become underscores when the part has no
                // underscore, or when its first dot in the original part comes before the first
                // underscore. For example, "jquery-ui.min" becomes "jquery-ui._min", and because
                // the dot at 9 precedes the underscore at 10, it ends as "jquery_ui._min".
                if (dashIndex != -1 && dotIndex != -1)
                    parts[i] = parts[i].Substring(0, dashIndex + 1) + parts[i].Substring(dashIndex + 1).Replace(".", "._");

                var underscoreIndex = parts[i].IndexOf('_');
                if (underscoreIndex == -1 || dotIndex >= 0 && dotIndex < underscoreIndex)
                    parts[i] = parts[i].Replace('-', '_');
            }

            return string.Join(".", parts);
        }
    }
}
