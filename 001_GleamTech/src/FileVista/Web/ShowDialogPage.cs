/*
 * Serves a page that opens a modal dialog. PageLoad captures the requested dialog name and base
 * paths, and PagePreRender registers the dialog stylesheet and a script bundle built once by the
 * static constructor.
 */
using GleamTech.IO;
using System;
using Newtonsoft.Json;
using System.Web;
using GleamTech.AspNet;

namespace GleamTech.FileVista.Web
{
    public class ShowDialogPage : ApplicationPage
    {
        protected string InsertDialog;
        protected string ActionBasePath;
        protected string InsertFileUltimateResourceBasePath;

        /// <summary>
        /// Combines the Util, ModalDialog and ShowDialog scripts, in that order, into one resource
        /// shared by all requests.
        /// </summary>
        internal static ResourceBundle _scriptBundle;

        static ShowDialogPage()
        {
            var bundle = new ResourceBundle(FileVistaConfiguration.ResManager("showdialog-combined.js"));
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Util.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\ModalDialog.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\ShowDialog.js", null);
            _scriptBundle = bundle;
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            // The dialog query value is encoded so it can sit inside an HTML attribute.
            InsertDialog = HttpUtility.HtmlAttributeEncode(Request.QueryString["dialog"]);
            // Action handler path with no action name, given a trailing slash so an action name
            // can be appended directly.
            ActionBasePath = (string)FileVistaConfiguration.ActionHandlerPath(null).AppendTrailingSlash();
            InsertFileUltimateResourceBasePath = FileVistaConfiguration.FileUltimateResourceBasePath;
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\ModalDialog.css"), false);
            IncludeJsFile(ResourceManager.GetUrl(_scriptBundle), false, false);
        }
    }
}
