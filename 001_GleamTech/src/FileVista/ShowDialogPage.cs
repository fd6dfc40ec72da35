/*
 * Prepares a dialog page. It passes the requested navigation target, the action URL and the
 * resource URL to the page. Before rendering it adds the tree stylesheet and a combined script of
 * message, tree and page code, which is built and registered once.
 */
using System;
using GleamTech.Drawing;
using GleamTech.Web;
using GleamTech.Web.UI;
using GleamTech.VistaDB;
using VistaDB.DDA;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;

namespace GleamTech.FileVista
{
    public class ShowDialogPage : ApplicationPage
    {
        protected string InsertDialog;
        protected string ActionUrl;
        protected string InsertFileUltimateResourceUrl;

        protected override void PageLoad(object sender, EventArgs e)
        {
            // The navigateTo value is JavaScript-string-encoded so it can sit inside a script
            // string; a missing value gives an empty string.
            InsertDialog = HttpUtility.JavaScriptStringEncode(Request.QueryString["navigateTo"]);
            ActionUrl = ApplicationManager.ActionUrl;
            InsertFileUltimateResourceUrl = ApplicationManager.FileUltimateResourceUrl;
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceHandler.GetResourceUrl(UI.FileManager.AssemblySource, "ui.fancytree.css"));

            string resourceName = ApplicationManager.GetUniqueResourceName("~/ShowDialogPage.js");
            CompositeResource cr = ResourceHandler.GetCompositeResource(resourceName);

            // Built only when no resource is registered under this name yet; later requests reuse
            // the registered one.
            if (cr == null)
            {
                cr = new CompositeResource(resourceName, null);

                cr.AddResource(UI.FileManager.AssemblySource, "Message.js");
                cr.AddResource(UI.FileManager.AssemblySource, "jquery.fancytree.js");
                cr.AddResource(ApplicationManager.AssemblySource, "ShowDialogPage.js");

                ResourceHandler.RegisterCompositeResource(cr);
            }

            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(resourceName));
        }
    }
}
