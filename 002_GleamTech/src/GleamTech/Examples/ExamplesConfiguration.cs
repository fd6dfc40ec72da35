using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Security;
using GleamTech.AspNet;

namespace GleamTech.Examples
{
    /// <summary>
    /// Settings of the example explorer: the handler path, the protection of the file paths that
    /// the explorer's Download method takes, and the named responses of DynamicDownload.
    /// </summary>
    public class ExamplesConfiguration
    {
        internal const string HandlerPath = "exampleexplorer.ashx";

        private const string ProtectionPurpose = "GleamTech.Examples";

        /// <summary>
        /// Responses that DynamicDownload writes, by name.
        /// </summary>
        public static IDictionary<string, Action<IHttpContext>> DynamicFileResponseHandlers { get; } =
            new ConcurrentDictionary<string, Action<IHttpContext>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Encrypts and signs a value (with the machine key) for a URL; only UnprotectString reads it.
        /// </summary>
        public static string ProtectString(string value)
        {
            return HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(value), ProtectionPurpose));
        }

        /// <summary>
        /// Throws when the value was not made by ProtectString.
        /// </summary>
        public static string UnprotectString(string value)
        {
            var data = HttpServerUtility.UrlTokenDecode(value ?? string.Empty);
            if (data == null)
                throw new ArgumentException("The value is not protected.", nameof(value));

            return Encoding.UTF8.GetString(MachineKey.Unprotect(data, ProtectionPurpose));
        }

        /// <summary>
        /// The URL at which the explorer's handler sends the file of a path (e.g. a converted file
        /// an example offers).
        /// </summary>
        public static string GetDownloadUrl(string physicalFilePath)
        {
            return HandlerRouter.GetUrl<ExampleExplorerHandler>("Download", null, new Dictionary<string, string> { { "path", ProtectString(physicalFilePath) } });
        }
    }
}
