using System.Web;
using System.Web.Configuration;

namespace GleamTech.Web
{
    /// <summary>
    /// Where the file manager's handlers are served, as absolute URLs of this application, and how
    /// large an upload may be. Web.config registers the handlers at these paths (see README).
    /// </summary>
    public static class ConfigurationSettings
    {
        public static string FileManagerActionHandlerUrl
        {
            get { return VirtualPathUtility.ToAbsolute("~/FileManager.ashx"); }
        }

        public static string FileUploaderFormBasedHandlerUrl
        {
            get { return VirtualPathUtility.ToAbsolute("~/FileManagerUpload.ashx"); }
        }

        public static string ResourceHandlerUrl
        {
            get { return VirtualPathUtility.ToAbsolute("~/FileManagerResource.ashx"); }
        }

        /// <summary>
        /// The request size ASP.NET accepts (httpRuntime maxRequestLength, in KB), in bytes.
        /// </summary>
        public static long FileUploaderFormBasedHandlerMaxUploadSize
        {
            get { return ((HttpRuntimeSection)WebConfigurationManager.GetSection("system.web/httpRuntime")).MaxRequestLength * 1024L; }
        }
    }
}
