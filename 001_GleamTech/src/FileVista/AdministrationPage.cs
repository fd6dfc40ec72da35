/*
 * Builds the administration page for a signed-in user after checks on licence, password age and
 * role, each of which can redirect away first. PageLoad fills the protected string fields with
 * user details, JavaScript-encoded section entries and a list of groups the user manages.
 * PagePreRender then registers two composite resources once per process name, includes them as CSS
 * and JavaScript, and sets the image URL fields. PageLoad's redirects come before any field is
 * filled.
 */
using System;
using System.Collections.Generic;
using GleamTech.Util;
using GleamTech.Web;
using GleamTech.Web.UI;

namespace GleamTech.FileVista
{
    public class AdministrationPage : ApplicationPage
    {
        /// <summary>
        /// Every field is a string, so flags such as IsGroupManager and CanLogout hold one of two
        /// string table values rather than booleans.
        /// </summary>
        protected string HeaderBackgroundImageUrl;
        protected string UserImageUrl;
        protected string MenuDownImageUrl;
        protected string UserTitle;
        protected string UserFullName;
        protected string IsGroupManager;
        protected string CanLogout;
        protected string ResourceUrl;
        protected string ActionUrl;
        protected string FileUltimateResourceUrl;
        protected string Sections;
        protected string ManagedGroups;

        protected override void PageLoad(object sender, EventArgs e)
        {
            // The one-argument Response.Redirect ends the response, so the checks and field setup
            // below never run for a redirected request. In evaluation mode the page is reached
            // only once the session holds the named entry.
            if (ApplicationManager.LicenseMode == LicenseMode.None
                || (ApplicationManager.LicenseMode == LicenseMode.Evaluation && Session[StringTable.Get(6248)] == null))
                Response.Redirect(ResolveNormalizedUrl(StringTable.Get(36602)));

            // Whole days since the last password change are compared with a configured limit
            // parsed as an integer. For example, a change 30 days ago against a limit of 30 gives
            // 30 >= 30, which redirects. A non-numeric setting makes int.Parse throw.
            if (User.ForceChangePassword || (!User.PasswordNeverExpires && (DateTime.Now - User.PasswordModifiedTime).Days >= int.Parse(ApplicationManager.Configuration[StringTable.Get(5418)])))
                Response.Redirect(ResolveNormalizedUrl(StringTable.Get(36663)));

            // A user in neither of the two roles is sent away. The first role also decides which
            // sections are built below.
            if (!User.IsInRole(StringTable.Get(1065)) && !User.IsInRole(StringTable.Get(1092)))
                Response.Redirect(StringTable.Get(36738));

            UserTitle = Language.GetString(StringTable.Get(36743), User.Name);
            UserFullName = string.IsNullOrEmpty(User.FullName) ? User.Name : User.FullName;
            IsGroupManager = User.IsInRole(StringTable.Get(1092)) ? StringTable.Get(36807) : StringTable.Get(36796);
            // Uses the same two values as IsGroupManager but reversed: a user logged in externally
            // or through Windows gets the value that IsGroupManager gives non-managers.
            CanLogout = User.LoggedInByExternal || User.LoggedInByWindows ? StringTable.Get(36796) : StringTable.Get(36807);
            ActionUrl = ApplicationManager.ActionUrl;

            ResourceUrl = ApplicationManager.ResourceUrl;
            FileUltimateResourceUrl = ApplicationManager.FileUltimateResourceUrl;

            // Sections is framed by an opening string here and a closing string appended after the
            // branch. Each entry's label is localized and JavaScript-encoded before it is
            // formatted in.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(StringTable.Get(36816));
            if (User.IsInRole(StringTable.Get(1065)))
            {
                sb.AppendFormat(StringTable.Get(36819), System.Web.HttpUtility.JavaScriptStringEncode(Language.GetString(StringTable.Get(36848))));
                sb.AppendFormat(StringTable.Get(36855), System.Web.HttpUtility.JavaScriptStringEncode(Language.GetString(StringTable.Get(36884))));
                sb.AppendFormat(StringTable.Get(36891), System.Web.HttpUtility.JavaScriptStringEncode(Language.GetString(StringTable.Get(36920))));
                sb.AppendFormat(StringTable.Get(36927), System.Web.HttpUtility.JavaScriptStringEncode(Language.GetString(StringTable.Get(36952))));
                // Users in the first role get four section entries and a fixed ManagedGroups
                // value, with no per-group list.
                ManagedGroups = StringTable.Get(36959);
            }
            else
            {
                // Other users get three entries, without the second one, and a list built from
                // their groups.
                sb.AppendFormat(StringTable.Get(36819), System.Web.HttpUtility.JavaScriptStringEncode(Language.GetString(StringTable.Get(36848))));
                sb.AppendFormat(StringTable.Get(36891), System.Web.HttpUtility.JavaScriptStringEncode(Language.GetString(StringTable.Get(36920))));
                sb.AppendFormat(StringTable.Get(36927), System.Web.HttpUtility.JavaScriptStringEncode(Language.GetString(StringTable.Get(36952))));

                List<Group> manageableGroups = new List<Group>();
                // Keeps only groups where the user is a manager, in the dictionary's enumeration
                // order.
                foreach (KeyValuePair<int, Group> pair in User.Groups)
                {
                    if (pair.Value.IsManager)
                        manageableGroups.Add(pair.Value);
                }

                System.Text.StringBuilder managedGroups = new System.Text.StringBuilder();
                managedGroups.Append(StringTable.Get(36816));

                // The separator goes between items only. Three groups give two separators, and no
                // groups give just the opening and closing strings.
                for (int i = 0; i < manageableGroups.Count; i++)
                {
                    managedGroups.AppendFormat(StringTable.Get(36964), System.Web.HttpUtility.JavaScriptStringEncode(manageableGroups[i].Name), manageableGroups[i].ID);
                    if (i < manageableGroups.Count - 1)
                        managedGroups.Append(StringTable.Get(35303));
                }
                managedGroups.Append(StringTable.Get(36993));

                ManagedGroups = managedGroups.ToString();
            }
            sb.Append(StringTable.Get(36993));

            Sections = sb.ToString();
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            // Each composite resource is built and registered only when the handler has none under
            // that name. Later requests reuse the registered one and skip the AddResource calls.
            string compositeResourceName = ApplicationManager.GetCompositeResourceName(StringTable.Get(36996));

            if (GleamTech.Web.ResourceHandler.GetCompositeResource(compositeResourceName) == null)
            {
                var compositeResource = new GleamTech.Web.CompositeResource(compositeResourceName);
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(597));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37051));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(8386));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37082));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37115));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(2669));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37154));
                compositeResource.AddResource(ApplicationManager.ResourceStore, StringTable.Get(597));
                compositeResource.AddResource(ApplicationManager.ResourceStore, StringTable.Get(37189));

                GleamTech.Web.ResourceHandler.RegisterCompositeResource(compositeResource);
            }

            // The first composite is included as a stylesheet, the second as a script.
            IncludeCssFile(ResourceHandler.GetResourceUrl(compositeResourceName));

            string compositeResourceName2 = ApplicationManager.GetCompositeResourceName(StringTable.Get(37234));

            if (GleamTech.Web.ResourceHandler.GetCompositeResource(compositeResourceName2) == null)
            {
                var compositeResource = new GleamTech.Web.CompositeResource(compositeResourceName2);

                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(4231));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(687));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37287));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(8476));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37330));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37375));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(2753));
                compositeResource.AddResource(FileManager.ResourceStore, StringTable.Get(37426));

                compositeResource.AddResource(ApplicationManager.ResourceStore, StringTable.Get(37473));
                // These three entries are passed through XmlToJson.Convert with their own
                // argument, so their XML content is turned into JSON when added.
                compositeResource.AddResource(ApplicationManager.ResourceStore, StringTable.Get(37530),
                    (stream) => XmlToJson.Convert(stream, StringTable.Get(37852)));
                compositeResource.AddResource(ApplicationManager.ResourceStore, StringTable.Get(37589),
                    (stream) => XmlToJson.Convert(stream, StringTable.Get(37951)));
                compositeResource.AddResource(ApplicationManager.ResourceStore, StringTable.Get(37658),
                    (stream) => XmlToJson.Convert(stream, StringTable.Get(38060)));

                GleamTech.Web.ResourceHandler.RegisterCompositeResource(compositeResource);
            }

            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(compositeResourceName2));
            // The language resource name comes from formatting the current Language.Name into the
            // application's format string.
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(string.Format(ApplicationManager.LanguageResourceNameFormat, Language.Name)), true);

            // Image URLs are resolved against the application resource store only, unlike the
            // composites, which also draw from the file manager store.
            HeaderBackgroundImageUrl = ResourceHandler.GetResourceUrl(ApplicationManager.ResourceStore, StringTable.Get(37711));
            UserImageUrl = ResourceHandler.GetResourceUrl(ApplicationManager.ResourceStore, StringTable.Get(37766));

            MenuDownImageUrl = ResourceHandler.GetResourceUrl(ApplicationManager.ResourceStore, StringTable.Get(37813));
        }
    }
}
