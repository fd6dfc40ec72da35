/*
 * Serves the administration page. PageLoad first redirects unlicensed users, trial users not yet
 * reminded, and application users whose password must change, each to the matching dialog; it
 * sends users lacking both the Administrator and GroupManager roles to "./". It then fills
 * protected string fields with JSON-style text: the sections menu, the groups a manager runs,
 * event names and event icons. PagePreRender adds the CSS and script bundles, built once in the
 * static constructor, plus a localization script keyed by the display and format cultures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using GleamTech.AspNet;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.FileVista.Web
{
    public class AdministrationPage : ApplicationPage
    {
        /// <summary>
        /// These fields carry text out of PageLoad. Sections, ManagedGroups and EventIcons hold
        /// JSON-like arrays or objects, while IsGroupManager and CanLogout hold the literal text
        /// "true" or "false".
        /// </summary>
        protected string UserTitle;
        protected string UserFullName;
        protected string IsGroupManager;
        protected string CanLogout;
        protected string ResourceBasePath;
        protected string ActionBasePath;
        protected string FileUltimateResourceBasePath;
        protected string Sections;
        protected string ManagedGroups;
        protected string EventNames;
        protected string EventIcons;

        /// <summary>
        /// These are static, so every request shares the two bundles the static constructor fills.
        /// </summary>
        internal static ResourceBundle _cssBundle;
        internal static ResourceBundle _jsBundle;

        protected override void PageLoad(object sender, EventArgs e)
        {
            // && binds tighter than ||, so Unlicensed always redirects, while Trial redirects only
            // until the user has been reminded. In System.Web, Response.Redirect(url) ends the
            // response, so the later checks are skipped for a redirected request.
            if (ApplicationContext.Settings.LicenseMode == LicenseMode.Unlicensed || ApplicationContext.Settings.LicenseMode == LicenseMode.Trial &&
                !User.IsTrialReminded)
            {
                Response.Redirect(FileVistaConfiguration.GetUrl("showdialog.aspx?dialog=License"));
            }

            if (User.Type == Models.UserType.Application)
            {
                // TimeSpan.Days counts whole days only. With MaximumPasswordAge 30, a password
                // changed 29.9 days ago gives 29 and passes, while one changed 30.1 days ago gives
                // 30 and redirects. Only application-type users reach this check.
                if (User.ForceChangePassword || (!User.PasswordNeverExpires && 
                    (DateTime.Now - User.PasswordModifiedTime).Days >= ApplicationContext.Settings.MaximumPasswordAge))
                {
                    Response.Redirect(FileVistaConfiguration.GetUrl("showdialog.aspx?dialog=ChangePassword"));
                }
            }

            if (!User.IsInRole("Administrator") && 
                !User.IsInRole("GroupManager"))
            {
                // Users in neither role are sent to "./", which resolves relative to the current
                // URL.
                Response.Redirect("./");
            }

            Title += " - " + Language.GetEntry("FileVista.Action.Administration");
            UserTitle = Language.GetEntry("FileVista.Label.LoggedInAs", User.Name);
            UserFullName = string.IsNullOrEmpty(User.FullName) ? User.Name : User.FullName;
            IsGroupManager = User.IsInRole("GroupManager") ? "true" : "false";
            // Logout is offered only to users who signed in neither externally nor through
            // Windows.
            CanLogout = (User.LoggedInByExternal || User.LoggedInByWindows) ? "false" : "true";
            ActionBasePath = (string)FileVistaConfiguration.ActionHandlerPath(null).AppendTrailingSlash();
            ResourceBasePath = FileVistaConfiguration.ResourceBasePath;
            FileUltimateResourceBasePath = FileVistaConfiguration.FileUltimateResourceBasePath;

            var builder = new StringBuilder();

            // Sections becomes an array of [label, id] pairs, with labels escaped for JavaScript
            // string literals. Administrators get ids 1, 2, 3, 4 and 6; group managers get the
            // same list without 2. Only the last pair has no trailing comma, which keeps the text
            // valid JSON.
            builder.Append("[");
            if (User.IsInRole("Administrator"))
            {
                builder.AppendFormat("[\"{0}\", \"1\"], ", HttpUtility.JavaScriptStringEncode(Language.GetEntry("506")));
                builder.AppendFormat("[\"{0}\", \"2\"], ", HttpUtility.JavaScriptStringEncode(Language.GetEntry("507")));
                builder.AppendFormat("[\"{0}\", \"3\"], ", HttpUtility.JavaScriptStringEncode(Language.GetEntry("508")));
                builder.AppendFormat("[\"{0}\", \"4\"], ", HttpUtility.JavaScriptStringEncode(Language.GetEntry("615")));
                builder.AppendFormat("[\"{0}\", \"6\"]", HttpUtility.JavaScriptStringEncode(Language.GetEntry("FileVista.Label.PublicLinks")));

                ManagedGroups = "[]";
            }
            else //Group Manager
            {
                builder.AppendFormat("[\"{0}\", \"1\"], ", HttpUtility.JavaScriptStringEncode(Language.GetEntry("506")));
                builder.AppendFormat("[\"{0}\", \"3\"], ", HttpUtility.JavaScriptStringEncode(Language.GetEntry("508")));
                builder.AppendFormat("[\"{0}\", \"4\"], ", HttpUtility.JavaScriptStringEncode(Language.GetEntry("615")));
                builder.AppendFormat("[\"{0}\", \"6\"]", HttpUtility.JavaScriptStringEncode(Language.GetEntry("FileVista.Label.PublicLinks")));

                List<Group> managedGroups = new List<Group>();

                // Keeps only the groups whose entry value has IsManager set, in the order
                // User.Groups yields them.
                foreach (var group in User.Groups)
                {
                    if (group.Value.IsManager)
                        managedGroups.Add(group.Value);
                }

                var managedGroupsBuilder = new StringBuilder();

                managedGroupsBuilder.Append("[");
                // Separators go between entries only: two groups give [["A", "5"], ["B", "7"]],
                // and no groups give []. Group names are escaped, and ModelId is written as its
                // string form inside quotes.
                for (int i = 0; i < managedGroups.Count; i++)
                {
                    managedGroupsBuilder.AppendFormat("[\"{0}\", \"{1}\"]", HttpUtility.JavaScriptStringEncode(managedGroups[i].Name), managedGroups[i].ModelId);

                    if (i < managedGroups.Count - 1)
                        managedGroupsBuilder.Append(", ");
                }
                managedGroupsBuilder.Append("]");

                ManagedGroups = managedGroupsBuilder.ToString();
            }
            builder.Append("]");

            Sections = builder.ToString();

            // EventNames holds the EventTypes enum as serialized by EnumUtil, and EventIcons below
            // is keyed by the same enum's integer values.
            EventNames = EnumUtil.Serialize<EventTypes>(null, false, true);

            // Dictionary.Add throws ArgumentException on a repeated key, so two EventTypes members
            // sharing one value would make this method throw. Event types left out of this list
            // simply have no icon entry.
            var eventIcons = new Dictionary<int, string>();
            eventIcons.Add((int)EventTypes.Login, "login.png");
            eventIcons.Add((int)EventTypes.Logout, "logout.png");
            eventIcons.Add((int)EventTypes.Failure, "failure.png");
            eventIcons.Add((int)EventTypes.Browse, "explore.png");
            eventIcons.Add((int)EventTypes.Create, "newfolder.png");
            eventIcons.Add((int)EventTypes.Delete, "delete.png");
            eventIcons.Add((int)EventTypes.Rename, "rename.png");
            eventIcons.Add((int)EventTypes.Copy, "copy.png");
            eventIcons.Add((int)EventTypes.Move, "cut.png");
            eventIcons.Add((int)EventTypes.Compress, "compress.png");
            eventIcons.Add((int)EventTypes.Extract, "extractall.png");
            eventIcons.Add((int)EventTypes.Upload, "upload.png");
            eventIcons.Add((int)EventTypes.Download, "download.png");
            eventIcons.Add((int)EventTypes.PublicLink, "publiclink.png");
            eventIcons.Add((int)EventTypes.Preview, "preview.png");

            EventIcons = SerializeToJson(eventIcons);
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(_cssBundle, null), false);
            IncludeJsFile(ResourceManager.GetUrl(_jsBundle, null), false, false);

            // Passes the UI language's culture name as "display" and the format culture's name as
            // "format" to ResourceManager.GetUrl for the localization bundle.
            var localizationParameters = new Dictionary<string, string>
            {
                { "display", Language.Culture.Name },
                { "format", FormatCulture.Name }
            };
            IncludeJsFile(ResourceManager.GetUrl(FileVistaConfiguration.LocalizationBundle, localizationParameters), true, false);
        }

        /// <summary>
        /// Runs once, before the class is first used, so the bundle contents stay fixed for the
        /// life of the application domain. Files are added to each bundle in the order listed.
        /// </summary>
        static AdministrationPage()
        {
            _cssBundle = new ResourceBundle(FileVistaConfiguration.ResManager("administration-combined.css"));
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\Common.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\ToolBar.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\TreeView.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\GridView.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\ContextMenu.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\ModalDialog.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\Separator.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\Header.css");
            _cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Css\Administration.css");

            _jsBundle = new ResourceBundle(FileVistaConfiguration.ResManager("administration-combined.js"));
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Json.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Util.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\ToolBar.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\IScroll.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\TreeView.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\GridView.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\ContextMenu.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\ModalDialog.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Separator.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Header.js");
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Administration.js");
            // These two entries pass a callback that receives the XML resource stream. It returns
            // what XmlToJson.Convert gives for that stream, with a fully qualified name as the
            // second argument.
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"UI\Administration.ToolBar.xml", stream =>
            {
                return XmlToJson.Convert(stream, "GleamTech.FileVista.AdministrationPageToolBarData");
            });
            _jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"UI\Administration.ContextMenus.xml", stream =>
            {
                return XmlToJson.Convert(stream, "GleamTech.FileVista.AdministrationPageContextMenusData");
            });
        }
    }
}
