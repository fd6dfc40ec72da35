/*
 * Names a set of resources embedded in an assembly, pairing a lookup key with the resource-name
 * prefix built from a namespace and an optional folder path.
 */
using System.Reflection;

using GleamTech.IO;

namespace GleamTech.Web
{
    public class ResourceStore
    {
        public ResourceStore(string key, Assembly assembly, string baseNamespace, string basePath = "")
        {
            Key = key;
            SourceAssembly = assembly;
            SourceNamespace = AssemblyResource.ConstructResourceName(baseNamespace, basePath);
        }

        public string Key { get; private set; }
        public Assembly SourceAssembly { get; private set; }
        public string SourceNamespace { get; private set; }
    }
}
