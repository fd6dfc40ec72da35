/*
 * Serves the login page. A static bundle, built once, combines the login scripts. PageLoad fills
 * the protected fields and the language dropdown. PagePreRender registers the stylesheet, the
 * script bundle and a localization script. The localization URL is built from the Language that
 * PageLoad settles, so that choice must be made before pre-render.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web;
using GleamTech.Globalization;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GleamTech.AspNet;
using System.Web.UI;

namespace GleamTech.FileVista.Web
{
    public class LoginPage : ApplicationPage
    {
        protected string LoginAction;
        protected string LoginImageUrl;
        protected string RememberedUsername;
        protected string DemoInfo;

        /// <summary>
        /// Built once by the static constructor and shared by every request for this page type.
        /// </summary>
        internal static ResourceBundle _scriptBundle;

        protected HtmlForm formLogin;
        protected DropDownList DropDownListLanguages;
        protected Literal Literal1;

        static LoginPage()
        {
            // The scripts are served as one combined resource, in the order Json, Util, then
            // Login.
            var bundle = new ResourceBundle(FileVistaConfiguration.ResManager("login-combined.js"));
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Json.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Util.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Login.js", null);
            _scriptBundle = bundle;
        }

        /// <summary>
        /// Empty override, so a request with no user found gets no extra handling here and can
        /// reach the login form.
        /// </summary>
        protected override void OnUserNotFound()
        {
            
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            LoginAction = (string)FileVistaConfiguration.ActionHandlerPath("Login");
            
            // Encoded for an HTML attribute, so the remembered name can be placed into markup as a
            // value.
            RememberedUsername = HttpUtility.HtmlAttributeEncode(ApplicationContext.AuthenticationManager.GetRememberedUsername());

            // On first load, the language is the remembered one, or failing that the browser's
            // preferred match. If both are empty, Language keeps its existing value. On postback,
            // the language is taken from the dropdown's selected value instead.
            if (!IsPostBack)
            {
                var rememberedLanguage = ApplicationContext.AuthenticationManager.GetRememberedLanguage();
                if (string.IsNullOrEmpty(rememberedLanguage))
                    rememberedLanguage = ApplicationContext.FindMatchingBrowserLanguage(Context);
                if (!string.IsNullOrEmpty(rememberedLanguage))
                    Language = LanguageManager.GetLinkedLanguage(rememberedLanguage);
                
                foreach (var culture in ApplicationContext.AvailableDisplayCultures)
                {
                    var listItem = new ListItem(culture.NativeName, culture.Name);

                    // Preselects the item matching the language's closest culture. For example, if
                    // ClosestCulture is named fr-FR, the fr-FR item is selected.
                    if (culture.Name == Language.ClosestCulture.Name)
                        listItem.Selected = true;

                    DropDownListLanguages.Items.Add(listItem);
                }
            }
            else
                Language = LanguageManager.GetLinkedLanguage(DropDownListLanguages.SelectedValue);

            // Footer markup, with the product URL substituted for {0}.
            Literal1.Text = string.Format(
                @"<div align=""right"" style=""margin-top: 5px; font-size: 9px; color: grey;"">" +
                @"<a href=""{0}"" title=""Web File Manager"" target=""blank"" style=""color: grey; text-decoration:none"">Web File Manager</a>" +
                @" &copy GleamTech" +
                @"</div>"
                ,(object)FileVistaConfiguration.AssemblyInfo.ProductUrl);

            if (FileVistaConfiguration.Current.DemoMode.Enabled)
            {
                var userName = FileVistaConfiguration.Current.DemoMode.AdministratorName;
                // The demo administrator name is shown as both the user name and the password.
                DemoInfo = "<div align=\"center\">Live Demo Administrator Credentials:<br />User name: <b>" + userName + "</b><br />Password: <b>" + userName + "</b></div>";
            }
            else
                DemoInfo = "";
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"), false);
            IncludeJsFile(ResourceManager.GetUrl(_scriptBundle), false, false);
            // The display and format culture names are passed as URL parameters, so the
            // localization script matches the Language chosen in PageLoad.
            IncludeJsFile(ResourceManager.GetUrl(FileVistaConfiguration.LocalizationBundle, new Dictionary<string, string>
            {
                { "display", Language.Culture.Name },
                { "format", FormatCulture.Name },
            }), true, false);

            // Image URL resolved from the assembly resource store.
            LoginImageUrl = ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Images\filevista48.png");
        }
    }
}
