using System;
using System.Web.UI;
using GleamTech.AspNet;
using GleamTech.DocumentUltimate.AspNet.UI;
using GleamTech.DocumentUltimate.AspNet.WebForms;
using GleamTech.FileProviders;

namespace DocumentUltimate.Examples
{
    /// <summary>
    /// Shows the sample document beside this page. The permissions to deny can be given in the
    /// query string (e.g. ?denied=Download,DownloadAsPdf).
    /// </summary>
    public class ViewerPage : Page
    {
        protected DocumentViewerControl documentViewer;

        protected void Page_Load(object sender, EventArgs e)
        {
            documentViewer.Document = new LocationFileProvider((string)Hosting.ResolvePhysicalPath("~/Examples/Viewer"), "Sample.docx");

            var denied = Request.QueryString["denied"];
            if (!string.IsNullOrEmpty(denied))
                documentViewer.DeniedPermissions = (DocumentViewerPermissions)Enum.Parse(typeof(DocumentViewerPermissions), denied);
        }
    }
}
