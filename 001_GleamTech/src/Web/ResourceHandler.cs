/*
 * Serves embedded assembly resources and composite resources over HTTP. A file placed under an
 * override folder in the application root takes the place of the embedded resource with the same
 * path. Resource stores, composite resources and stream converters live in static case-insensitive
 * dictionaries shared by all requests, so they must be registered before a URL is generated or a
 * request is served. GetResourceUrl stamps each URL with the newest last-modified time of its
 * target. ProcessRequest parses such a URL, tries it as a composite key and then as a store key,
 * and transmits the stream with that time as its validator.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Web;
using GleamTech.IO;

namespace GleamTech.Web
{
    public sealed class ResourceHandler : IHttpHandler
    {
        private static ConcurrentDictionary<string, ResourceStore> resourceStoresByKey;
        private static ConcurrentDictionary<string, CompositeResource> compositeResourcesByKey;
        /// <summary>
        /// The key is the assembly's simple name, then '@', then the constructed resource name, and
        /// a null converter stored here is skipped when the resource is served.
        /// </summary>
        private static ConcurrentDictionary<string, Func<Stream, Stream>> resourceConvertersByVirtualPath;

        /// <summary>
        /// Override files are looked up under a Resources folder in the application's physical
        /// root, with one subfolder for each resource store key.
        /// </summary>
        static ResourceHandler()
        {
            ResourceOverrideBasePath = Path.Combine(HttpRuntime.AppDomainAppPath, "Resources");

            resourceStoresByKey = new ConcurrentDictionary<string, ResourceStore>(StringComparer.OrdinalIgnoreCase);
            compositeResourcesByKey = new ConcurrentDictionary<string, CompositeResource>(StringComparer.OrdinalIgnoreCase);

            resourceConvertersByVirtualPath = new ConcurrentDictionary<string, Func<Stream, Stream>>(StringComparer.OrdinalIgnoreCase);
        }

        public ResourceHandler()
        {
        }

        /// <summary>
        /// No per-request state is kept in instance fields, so ASP.NET may reuse one instance for
        /// many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public static string ResourceOverrideBasePath { get; private set; }

        /// <summary>
        /// Composite keys take precedence: the store key is looked up only when the resource
        /// identifier matches no composite, and an identifier matching neither raises
        /// HttpException.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            var resourceUrl = ResourceUrl.Parse(context);

            CompositeResource compositeResource;
            if (compositeResourcesByKey.TryGetValue(resourceUrl.ResourceIdentifier, out compositeResource))
            {
                // The stream is created before the try block so that the finally block can dispose
                // it even if an element fails to open or convert partway through.
                var compositeStream = new CompositeStream();

                try
                {
                    // The time starts at MinValue so the newest element wins: elements at 10:00
                    // and 10:05 give 10:05, and a composite with no elements keeps MinValue.
                    var lastModifiedTimeUtc = DateTime.MinValue;
                    foreach (var compositeResourceFile in compositeResource.Elements)
                    {
                        Stream stream;
                        DateTime streamLastModifiedTimeUtc;

                        if (compositeResourceFile.IsAssemblyResource)
                        {
                            stream = GetAssemblyResourceStream(compositeResourceFile.ResourceStore, compositeResourceFile.FilePath);
                            streamLastModifiedTimeUtc = GetAssemblyResourceLastModifiedTimeUtc(compositeResourceFile.ResourceStore, compositeResourceFile.FilePath);
                        }
                        else if (compositeResourceFile.IsDynamicResource)
                        {
                            stream = compositeResourceFile.GetDynamicStream();
                            streamLastModifiedTimeUtc = compositeResourceFile.GetDynamicLastModifiedTimeUtc();
                        }
                        else
                        {
                            stream = GetDiskResourceStream(compositeResourceFile.FilePath);
                            streamLastModifiedTimeUtc = GetDiskResourceLastModifiedTimeUtc(compositeResourceFile.FilePath);
                        }

                        // The converter wraps the stream after its source is chosen, so an
                        // override file is converted in the same way as the embedded resource.
                        if (compositeResourceFile.Converter != null)
                            stream = compositeResourceFile.Converter(stream);

                        compositeStream.AddStream(stream);

                        if (streamLastModifiedTimeUtc > lastModifiedTimeUtc)
                            lastModifiedTimeUtc = streamLastModifiedTimeUtc;
                    }

                    var fileResponse = new FileResponse(context);
                    var contentType = compositeResource.ContentType;
                    // The ETag is the tick count of the newest element time, so it changes
                    // whenever any element becomes newer.
                    fileResponse.Transmit(compositeStream, resourceUrl.ResourceFileName, lastModifiedTimeUtc, lastModifiedTimeUtc.Ticks.ToString(), compositeStream.Length, false, contentType, true);
                }
                finally
                {
                    if (compositeStream != null)
                        compositeStream.Dispose();
                }
            }
            else
            {
                ResourceStore resourceStore;
                if (resourceStoresByKey.TryGetValue(resourceUrl.ResourceStoreKey, out resourceStore))
                {
                    var resourceStream = GetAssemblyResourceStream(resourceStore, resourceUrl.ResourceFilePath);
                    var resourceLastModifiedTimeUtc = GetAssemblyResourceLastModifiedTimeUtc(resourceStore, resourceUrl.ResourceFilePath);

                    Func<Stream, Stream> resourceConverter;
                    // This lookup key is built the same way as in RegisterResourceConverter: the
                    // assembly's simple name, then '@', then the resource name.
                    if (resourceConvertersByVirtualPath.TryGetValue(resourceStore.SourceAssembly.GetName().Name + "@" + AssemblyResource.GetExistingResourceName(resourceStore.SourceAssembly, resourceStore.SourceNamespace, resourceUrl.ResourceFilePath), out resourceConverter))
                    {
                        if (resourceConverter != null)
                            resourceStream = resourceConverter(resourceStream);
                    }

                    // The using block disposes the stream that is actually transmitted, which is
                    // the converter's output when a converter applied.
                    using (resourceStream)
                    {
                        var fileResponse = new FileResponse(context);
                        fileResponse.Transmit(resourceStream, resourceUrl.ResourceFileName, resourceLastModifiedTimeUtc, resourceLastModifiedTimeUtc.Ticks.ToString(), resourceStream.Length, false, null, true);
                    }
                }
                else
                    throw new HttpException(string.Format(Texts.ResourceHandler_ResourceIdentifierNotRegistered, resourceUrl.ResourceIdentifier));
            }
        }

        /// <summary>
        /// An override file under the store's folder wins over the embedded resource. Otherwise the
        /// embedded stream is returned, and HttpException is thrown when the assembly has no such
        /// resource.
        /// </summary>
        public static Stream GetAssemblyResourceStream(ResourceStore resourceStore, string resourceFilePath)
        {
            var filePath = GetAssemblyResourceFilePath(resourceStore, resourceFilePath);

            // A null path from GetAssemblyResourceFilePath makes File.Exists return false, so the
            // lookup falls back to the embedded resource.
            if (File.Exists(filePath))
                return GetDiskResourceStream(filePath);
            else
            {
                var resourceName = AssemblyResource.ConstructResourceName(resourceStore.SourceNamespace, resourceFilePath);
                Stream resourceStream = AssemblyResource.GetResourceStream(resourceStore.SourceAssembly, resourceName);

                if (resourceStream == null)
                    throw new HttpException(string.Format(Texts.ResourceHandler_AssemblyResourceNotFound, resourceName, resourceStore.SourceAssembly.FullName));

                return resourceStream;
            }
        }

        /// <summary>
        /// Returns the assembly file's write time, or a value derived from both times when an
        /// override file exists. For example, an assembly written at 12:00 with an override from
        /// 11:00 gives 12:00 plus 1h, which is 13:00. An override from 13:00 gives 13:00.
        /// </summary>
        public static DateTime GetAssemblyResourceLastModifiedTimeUtc(ResourceStore resourceStore, string resourceFilePath)
        {
            var filePath = GetAssemblyResourceFilePath(resourceStore, resourceFilePath);
            DateTime assemblyLastModifiedTimeUtc;
            try
            {
                var name = resourceStore.SourceAssembly.GetName();
                // The assembly's CodeBase URI is turned into a local file path, and any failure in
                // this step leaves the time at MinValue.
                assemblyLastModifiedTimeUtc = File.GetLastWriteTimeUtc(new Uri(name.CodeBase).LocalPath);
            }
            catch
            {
                assemblyLastModifiedTimeUtc = DateTime.MinValue;
            }

            if (File.Exists(filePath))
            {
                var overridenLastModifiedTimeUtc = GetDiskResourceLastModifiedTimeUtc(filePath);
                if (assemblyLastModifiedTimeUtc > overridenLastModifiedTimeUtc)
                    return assemblyLastModifiedTimeUtc + (assemblyLastModifiedTimeUtc - overridenLastModifiedTimeUtc);
                else
                    return overridenLastModifiedTimeUtc;
            }
            else
                return assemblyLastModifiedTimeUtc;
        }

        /// <summary>
        /// Builds the override path as ResourceOverrideBasePath, then the store key, then the
        /// resource file path, normalized. It returns null if that path falls outside the store
        /// folder. For example, store key "Scripts" with path "..\x.js" resolves to Resources\x.js,
        /// which doesn't start with Resources\Scripts\, so the result is null.
        /// </summary>
        private static string GetAssemblyResourceFilePath(ResourceStore resourceStore, string resourceFilePath)
        {
            var baseFolder = Path.GetFullPath(Path.Combine(ResourceOverrideBasePath, resourceStore.Key));
            var filePath = Path.GetFullPath(Path.Combine(baseFolder, resourceFilePath));

            // The trailing separator keeps a sibling folder such as "ScriptsOld" from passing the
            // prefix check for "Scripts".
            var baseFolderPrefix = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!filePath.StartsWith(baseFolderPrefix, StringComparison.OrdinalIgnoreCase))
                return null;

            return filePath;
        }

        public static Stream GetDiskResourceStream(string filePath)
        {
            try
            {
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                return File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch
            {
                // Any open failure is reported as "not found", and the message names only the
                // file, not its full path.
                throw new HttpException(string.Format(Texts.ResourceHandler_DiskResourceNotFound, Path.GetFileName(filePath)));
            }
        }

        public static DateTime GetDiskResourceLastModifiedTimeUtc(string filePath)
        {
            try
            {
                // Errors such as an invalid path give MinValue, which loses every newest-time
                // comparison.
                return File.GetLastWriteTimeUtc(filePath);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public static string GetResourceUrl(ResourceStore resourceStore, string resourceFilePath)
        {
            return GetResourceUrl(resourceStore.Key, resourceFilePath);
        }

        /// <summary>
        /// When the store key isn't registered, the URL carries MinValue instead of a resource
        /// time.
        /// </summary>
        public static string GetResourceUrl(string resourceStoreKey, string resourceFilePath)
        {
            var lastModifiedTimeUtc = DateTime.MinValue;
            ResourceStore resourceStore;
            if (resourceStoresByKey.TryGetValue(resourceStoreKey, out resourceStore))
                lastModifiedTimeUtc = GetAssemblyResourceLastModifiedTimeUtc(resourceStore, resourceFilePath);

            return ResourceUrl.Format(lastModifiedTimeUtc, resourceStoreKey, resourceFilePath);
        }

        public static string GetResourceUrl(CompositeResource compositeResource)
        {
            return GetResourceUrl(compositeResource.Key);
        }

        /// <summary>
        /// The newest time is picked from the same three sources as in ProcessRequest, so the time
        /// in the URL matches the time the served response reports. An unknown key or an empty
        /// composite gives MinValue.
        /// </summary>
        public static string GetResourceUrl(string compositeResourceKey)
        {
            var lastModifiedTimeUtc = DateTime.MinValue;
            CompositeResource compositeResource;
            if (compositeResourcesByKey.TryGetValue(compositeResourceKey, out compositeResource))
            {
                foreach (var resourceElement in compositeResource.Elements)
                {
                    DateTime elementLastModifiedTimeUtc;

                    if (resourceElement.IsAssemblyResource)
                        elementLastModifiedTimeUtc = GetAssemblyResourceLastModifiedTimeUtc(resourceElement.ResourceStore, resourceElement.FilePath);
                    else if (resourceElement.IsDynamicResource)
                        elementLastModifiedTimeUtc = resourceElement.GetDynamicLastModifiedTimeUtc();
                    else
                        elementLastModifiedTimeUtc = GetDiskResourceLastModifiedTimeUtc(resourceElement.FilePath);

                    if (elementLastModifiedTimeUtc > lastModifiedTimeUtc)
                        lastModifiedTimeUtc = elementLastModifiedTimeUtc;
                }
            }

            return ResourceUrl.Format(lastModifiedTimeUtc, compositeResourceKey);
        }

        /// <summary>
        /// TryAdd keeps the first registration for a key and silently ignores later ones, so the
        /// old composite must be unregistered before it can be replaced.
        /// </summary>
        public static void RegisterCompositeResource(CompositeResource compositeResource)
        {
            compositeResourcesByKey.TryAdd(compositeResource.Key, compositeResource);
        }

        /// <summary>
        /// Removing a key that isn't registered does nothing.
        /// </summary>
        public static void UnRegisterCompositeResource(string compositeResourceKey)
        {
            CompositeResource compositeResource;
            compositeResourcesByKey.TryRemove(compositeResourceKey, out compositeResource);
        }

        /// <summary>
        /// Returns null when no composite is registered under the key.
        /// </summary>
        public static CompositeResource GetCompositeResource(string compositeResourceKey)
        {
            CompositeResource compositeResource;
            compositeResourcesByKey.TryGetValue(compositeResourceKey, out compositeResource);
            return compositeResource;
        }

        public static void RegisterResourceStore(ResourceStore resourceStore)
        {
            // A duplicate store key is ignored, and the first registered store stays in place.
            resourceStoresByKey.TryAdd(resourceStore.Key, resourceStore);
        }

        public static void UnRegisterResourceStore(ResourceStore resourceStore)
        {
            UnRegisterResourceStore(resourceStore.Key);
        }

        public static void UnRegisterResourceStore(string resourceStoreKey)
        {
            ResourceStore resourceStore;
            resourceStoresByKey.TryRemove(resourceStoreKey, out resourceStore);
        }

        public static void RegisterResourceConverter(Assembly resourceAssembly, string resourceNamespace, string resourceFilePath, Func<Stream, Stream> converter)
        {
            var resourceName = AssemblyResource.ConstructResourceName(resourceNamespace, resourceFilePath);
            // A converter for a resource that already has one is ignored.
            resourceConvertersByVirtualPath.TryAdd(resourceAssembly.GetName().Name + "@" + resourceName, converter);
        }
    }
}
