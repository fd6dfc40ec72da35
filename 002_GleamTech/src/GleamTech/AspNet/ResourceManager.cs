using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GleamTech.Reflection;

namespace GleamTech.AspNet
{
    /// <summary>
    /// The web resources of the components: registered assembly resource stores and bundles, and
    /// their URLs under the resource handler ("resource.ashx/{store}/{version}/{path}" and
    /// "resource.ashx/{bundle}?v={version}&amp;..."). The version in a URL changes with the
    /// resources, so they are served to be cached for long.
    /// </summary>
    public static class ResourceManager
    {
        internal const string HandlerPath = "resource.ashx";
        internal const string VersionParameter = "v";

        private static readonly ConcurrentDictionary<string, AssemblyResourceStore> Stores =
            new ConcurrentDictionary<string, AssemblyResourceStore>(StringComparer.OrdinalIgnoreCase);

        private static readonly ConcurrentDictionary<string, ResourceBundle> Bundles =
            new ConcurrentDictionary<string, ResourceBundle>(StringComparer.OrdinalIgnoreCase);

        public static void Register(AssemblyResourceStore assemblyResourceStore)
        {
            Stores[assemblyResourceStore.Name] = assemblyResourceStore;
        }

        public static void Register(ResourceBundle resourceBundle)
        {
            Bundles[resourceBundle.Name] = resourceBundle;
        }

        public static bool TryGet(string name, out AssemblyResourceStore assemblyResourceStore)
        {
            return Stores.TryGetValue(name, out assemblyResourceStore);
        }

        public static bool TryGet(string name, out ResourceBundle resourceBundle)
        {
            return Bundles.TryGetValue(name, out resourceBundle);
        }

        /// <summary>
        /// The URL of a folder of a store's resources (e.g. "WebViewer"), without trailing slash;
        /// a client appends the relative paths of the files.
        /// </summary>
        public static string GetBaseUrl(AssemblyResourceStore assemblyResourceStore, string relativeFolderPath = null)
        {
            var url = (string)HandlerRouter.GetUrl<ResourceHandler>(assemblyResourceStore.Name + "/" + GetVersion(assemblyResourceStore));
            if (!string.IsNullOrEmpty(relativeFolderPath))
                url += "/" + relativeFolderPath.Replace('\\', '/').Trim('/');
            return url;
        }

        public static string GetUrl(AssemblyResourceStore assemblyResourceStore, string relativeFilePath)
        {
            return GetBaseUrl(assemblyResourceStore) + "/" + relativeFilePath.Replace('\\', '/').TrimStart('/');
        }

        public static string GetUrl(ResourceBundle resourceBundle, IDictionary<string, string> parameters = null)
        {
            var query = new Dictionary<string, string>
            {
                { VersionParameter, resourceBundle.GetLastModifiedTimeUtc(parameters ?? new Dictionary<string, string>()).Ticks.ToString("x") }
            };
            if (parameters != null)
                foreach (var parameter in parameters.Where(p => p.Value != null))
                    query[parameter.Key] = parameter.Value;

            return HandlerRouter.GetUrl<ResourceHandler>(resourceBundle.Name, null, query);
        }

        /// <summary>
        /// The resources of a store change with its assembly, so the assembly file's date stands for
        /// theirs.
        /// </summary>
        internal static DateTime GetLastModifiedTimeUtc(AssemblyResourceStore assemblyResourceStore)
        {
            var location = assemblyResourceStore.Assembly.Location;
            return string.IsNullOrEmpty(location) ? DateTime.MinValue : File.GetLastWriteTimeUtc(location);
        }

        internal static string GetVersion(AssemblyResourceStore assemblyResourceStore)
        {
            return GetLastModifiedTimeUtc(assemblyResourceStore).Ticks.ToString("x");
        }
    }
}
