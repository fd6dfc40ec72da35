/*
 * Serves a request either as a registered bundle, looked up by the whole route path, or as a file
 * of a registered assembly resource store addressed as "{store}/{version}/{relative path}".
 * Anything else ends in a 404. The last Transmit argument says whether the URL carries the current
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GleamTech.Reflection;

namespace GleamTech.AspNet
{
    /// <summary>
    /// Serves the resources of ResourceManager: a bundle by its name (with the URL's query
    /// parameters), or a file of a store by "{store}/{version}/{relative path}". A URL with the
    /// current version may be cached for long.
    /// </summary>
    public sealed class ResourceHandler : Handler
    {
        public override void Execute()
        {
            var fileResponse = new FileResponse(Context);

            if (ResourceManager.TryGet(RoutePathInfo, out ResourceBundle bundle))
            {
                // Every query key except the version and null keys is passed to the bundle, so the
                // parameters that ResourceManager.GetUrl put into the URL rebuild the same content
                // and date.
                var parameters = Request.QueryString.AllKeys.Where(k => k != null && k != ResourceManager.VersionParameter)
                    .ToDictionary(k => k, k => Request.QueryString[k], StringComparer.OrdinalIgnoreCase);
                var lastModified = bundle.GetLastModifiedTimeUtc(parameters);

                // The version matches when "v" equals the bundle's modified ticks in lowercase
                // hex, as GetUrl writes it; for example, 255 ticks give "ff".
                using (var content = bundle.GetContent(parameters))
                    fileResponse.Transmit(content, bundle.Name.Split('/').Last(), lastModified, content.Length, false, null,
                        Request.QueryString[ResourceManager.VersionParameter] == lastModified.Ticks.ToString("x"));
                return;
            }

            // At most three parts, so the relative path keeps its own slashes:
            // "WebViewer/8d9/js/app.js" gives "WebViewer", "8d9" and "js/app.js".
            var parts = RoutePathInfo.Split(new[] { '/' }, 3);
            if (parts.Length == 3 && ResourceManager.TryGet(parts[0], out AssemblyResourceStore store))
            {
                // Only the resource lookup uses backslashes; the file name sent in the response
                // comes from the forward-slash part.
                var relativeFilePath = parts[2].Replace('/', '\\');
                var resourceName = AssemblyResourceHelper.ConstructResourceName(store.Namespace, relativeFilePath);
                if (AssemblyResourceHelper.FindResourceName(store.Assembly, resourceName) != null)
                {
                    using (var stream = store.Get(relativeFilePath).GetStream())
                        fileResponse.Transmit(stream, parts[2].Split('/').Last(), ResourceManager.GetLastModifiedTimeUtc(store), stream.Length, false, null,
                            parts[1] == ResourceManager.GetVersion(store));
                    return;
                }
            }

            // Reached when no bundle matches, the path has fewer than three parts, the store is
            // unknown, or the store has no such resource.
            throw Response.GetException(404, "The resource is not found.");
        }
    }
}
