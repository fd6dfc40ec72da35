/*
 * Answers example-explorer requests with four operations: returning the text of content files
 * listed in State.AllowedFiles, transmitting a file whose path arrives in protected form, running
 * a named handler from ExamplesConfiguration.DynamicFileResponseHandlers, and reporting host
 * environment details.
 */
using GleamTech.AspNet;
using GleamTech.AspNet.UI;
using GleamTech.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using GleamTech.Util;

namespace GleamTech.Examples
{
    /// <summary>
    /// This handler is used to process incoming requests of example controls 
    /// which sent by the web browser.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ExampleExplorerHandler : ComponentHandler<ExampleExplorerState>
    {
        public string GetFileContents(string file)
        {
            // The allow-list check comes before path resolution, so a name missing from
            // State.AllowedFiles never reaches the file system.
            if (!State.AllowedFiles.Contains(file))
            {
                throw new Exception("File \"" + file + "\" is not allowed.");
            }

            PhysicalPath filePhysicalPath = Hosting.ResolveContentPath(file);
            if (!File.Exists(filePhysicalPath))
            {
                throw new Exception("File \"" + file + "\" does not exist.");
            }

            // Any read failure is replaced by a generic message naming only the requested file, so
            // the original exception's details are not passed back.
            try
            {
                return File.ReadAllText(filePhysicalPath);
            }
            catch (Exception)
            {
                throw new Exception("File \"" + file + "\" can not be accessed.");
            }
        }

        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void Download(string path)
        {
            // The incoming path is protected and must be unprotected before use; the result is
            // checked for existence, and a missing file becomes a 404 rather than a transmit
            // error.
            path = ExamplesConfiguration.UnprotectString(path);

            if (System.IO.File.Exists(path))
            {
                FileResponse fileResponse = new FileResponse(Context);
                fileResponse.Transmit(path);
            }
            else
            {
                throw Response.GetException(404, "Not Found");
            }
        }

        [JsonMethodCustomResponse]
        [JsonMethodAllowGet]
        [JsonMethodCustomState]
        public void DynamicDownload(string handler)
        {
            Action<IHttpContext> dynamicFileResponseHandler;
            // An unregistered handler name produces a 404 instead of an exception; a registered
            // handler writes the whole response itself from Context.
            if (!ExamplesConfiguration.DynamicFileResponseHandlers.TryGetValue(handler, out dynamicFileResponseHandler))
            {
                throw Response.GetException(404, "Not Found");
            }

            dynamicFileResponseHandler(Context);
        }

        public object GetSystemInfo()
        {
            Dictionary<string, string> systemInfo = new Dictionary<string, string>();
            // When BuildDateUtc is null, the last-modified time is used instead; the "R" format
            // yields an RFC 1123 date string.
            systemInfo.Add("Build Date",
                (GleamTechConfiguration.AssemblyInfo.BuildDateUtc ??
                 GleamTechConfiguration.AssemblyInfo.LastModifiedTimeUtc).ToString("R"));
            systemInfo.Add("Machine Name", System.Environment.MachineName);
            systemInfo.Add("Operating System", EnvironmentEx.OperatingSystem);
            systemInfo.Add("Runtime Identifier", EnvironmentEx.RuntimeIdentifier);
            systemInfo.Add("Process Memory", EnvironmentEx.ProcessMemory);
            systemInfo.Add("Framework", EnvironmentEx.Framework);
            systemInfo.Add("Web Framework", EnvironmentEx.WebFramework);
            systemInfo.Add("Current Identity", EnvironmentEx.CurrentIdentity);

            return systemInfo;
        }
    }
}
