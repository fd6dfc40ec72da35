/*
 * Shows and manages the public links for a folder or file chosen in a file manager session.
 * PageLoad resolves the root folder id, path and file name from the query string through the
 * stored file manager state, and demands share permission and discovery of the file. It then
 * fetches the existing links through an ActionHandler and serializes everything into one JSON
 * array for the page script. The static constructor builds combined CSS and script bundles,
 * including context menu XML converted to script data. PagePreRender includes these together with
 * a localization bundle keyed by the display and format cultures.
 */
using GleamTech.AspNet;
using GleamTech.AspNet.NetFramework;
using GleamTech.AspNet.UI;
using GleamTech.Web.UI;
using GleamTech.FileVista.Models;
using GleamTech.Globalization;
using GleamTech.IO;
using GleamTech.Util;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace GleamTech.FileVista.Web
{
    public class ManagePublicLinksDialogPage : DialogPage
    {
        protected string SerializedParameters;

        protected override void PageLoad(object sender, EventArgs e)
        {
            int rootFolderId;
            string path;
            string fileName;
            // If the state lookup fails, the out values stay at 0, null and null.
            GetParametersFromQueryString(out rootFolderId, out path, out fileName);

            var actionHandler = new ActionHandler();
            // The handler needs its context before GetPublicLinks can run for the current request.
            actionHandler.SetContext(new AspNetContext(Context));

            var publicLinkResult = actionHandler.GetPublicLinks(null, rootFolderId, path, fileName);

            // The array is positional, so reordering it changes what each slot holds for its
            // reader. The action handler path gets a trailing slash so that relative action names
            // can be appended to it.
            SerializedParameters = SerializeToJson(
                new object[]
                {
                    "managePublicLinksDialog",
                    Language.Culture.Name,
                    FileVistaConfiguration.ResourceBasePath,
                    FileVistaConfiguration.FileUltimateResourceBasePath,
                    FileVistaConfiguration.ActionHandlerPath(null).AppendTrailingSlash().ToString(),
                    rootFolderId,
                    path,
                    fileName,
                    publicLinkResult.PublicLinks
                });
        }

        private void GetParametersFromQueryString(out int rootFolderId, out string path, out string fileName)
        {
            rootFolderId = 0;
            path = null;
            fileName = null;
            FileManagerState state;
            // The stateId query value selects a stored file manager state. OnUserNotFound is
            // called and the method returns early when no state matches.
            if (!FileManager.TryGetState(Request.QueryString["stateId"], out state))
            {
                OnUserNotFound();
                return;
            }

            var folder = state.RootFolders.GetFolder(Request.QueryString["path"]);

            // The folder's root name maps to the user's root folder entry, and that entry's model
            // id is what GetPublicLinks receives.
            rootFolderId = User.RootFolders[folder.RootName].ModelId;
            path = folder.Path;
            fileName = Request.QueryString["fileName"];

            // Both demands run after the out values are set. A failing demand throws out of
            // PageLoad before any links are fetched.
            folder.DemandPermissions(FileManagerPermissions.Share);
            folder.DemandFileDiscovery(fileName);
        }

        #region ResourceBundles
        internal static ResourceBundle _cssBundle;
        internal static ResourceBundle _jsBundle;

        static ManagePublicLinksDialogPage()
        {
            var cssBundle = new ResourceBundle(FileVistaConfiguration.ResManager("managepubliclinksdialog-combined.css"));

            cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\Common.css");
            cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\GridView.css");
            cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\ContextMenu.css");
            cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\ModalDialog.css");
            cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\Page.css");

            ManagePublicLinksDialogPage._cssBundle = cssBundle;

            var jsBundle = new ResourceBundle(FileVistaConfiguration.ResManager("managepubliclinksdialog-combined.js"));

            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Json.js");
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Util.js");
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\IScroll.js");
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\GridView.js");
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\ContextMenu.js");
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\ModalDialog.js");
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Common.js");
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\ManagePublicLinksDialog.js");

            // The context menu XML is converted by XmlToJson.Convert under the given name, so the
            // menu data ships inside the same combined script.
            jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "UI\\Administration.ContextMenus.xml", xmlFileContents =>
                XmlToJson.Convert(xmlFileContents, "GleamTech.FileVista.ManagePublicLinksDialogContextMenusData"));

            ManagePublicLinksDialogPage._jsBundle = jsBundle;
        }
        #endregion

        #region Page Events
        protected override void PagePreRender(object sender, System.EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(ManagePublicLinksDialogPage._cssBundle));

            IncludeJsFile(ResourceManager.GetUrl(ManagePublicLinksDialogPage._jsBundle));

            // The display and format culture names are passed as URL parameters, so each culture
            // pair gets its own localization URL.
            IncludeJsFile(ResourceManager.GetUrl(FileVistaConfiguration.LocalizationBundle, new Dictionary<string, string>
            {
                { "display", Language.Culture.Name },
                { "format", FormatCulture.Name }
            }), true);
        }
        #endregion
    }
}
