/*
 * Prepares the login page. On first load it picks the language from the remembered language or the
 * default culture and fills the language list; on postback it takes the language from that list.
 * It also builds the demo-account text from application settings. Before rendering it registers,
 * once, a combined script of jQuery, message and login code, then adds the stylesheet, that
 * script, the language script and the login image URL.
 */
using System;
using GleamTech.Web;
using GleamTech.Web.UI;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;

namespace GleamTech.FileVista
{
    public class LoginPage : ApplicationPage
    {
        protected HtmlForm formLogin;
        protected DropDownList DropDownListLanguages;

        protected Literal Literal1;

        protected string LoginAction;
        protected string LoginImageUrl;
        protected string RememberedUsername;
        protected string DemoInfo;

        /// <summary>
        /// Left empty, so the login page does nothing when the base page reports that no user is
        /// found.
        /// </summary>
        protected override void OnUserNotFound()
        {
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            LoginAction = ApplicationManager.ActionUrl + "/login";
            RememberedUsername = ApplicationManager.AuthenticationManager.GetRememberedUsername();

            if (!Page.IsPostBack)
            {
                string culture = ApplicationManager.AuthenticationManager.GetRememberedLanguage();

                if (string.IsNullOrEmpty(culture))
                {
                    culture = ApplicationManager.DefaultCulture.TwoLetterISOLanguageName;
                    Language = ApplicationManager.DefaultLanguage;
                }
                else
                {
                    Language = ApplicationManager.LanguageManager.GetLanguage(culture);
                }

                foreach (KeyValuePair<string, string> language in ApplicationManager.AvailableLanguages)
                {
                    DropDownListLanguages.Items.Add(new ListItem(language.Key, language.Value));
                }

                // If the culture is not in the list, FindByValue returns null, IndexOf gives -1
                // and the selection is cleared.
                DropDownListLanguages.SelectedIndex = DropDownListLanguages.Items.IndexOf(
                    DropDownListLanguages.Items.FindByValue(culture));
            }
            else
            {
                // On postback the language comes from the list, so a language picked before
                // posting applies to this response.
                Language = ApplicationManager.LanguageManager.GetLanguage(DropDownListLanguages.SelectedValue);
            }

            Literal1.Text = "<b><font color=red>Demo Accounts:</font></b>";

            // Demo text appears only when the DemoMode setting is exactly "true"; other casing or
            // values give an empty DemoInfo.
            if (WebConfigurationManager.AppSettings["DemoMode"] == "true")
            {
                string demoAccounts = WebConfigurationManager.AppSettings["DemoAccounts"];
                if (demoAccounts == null) demoAccounts = "admin;admin";
                string[] demoAccountsArray = demoAccounts.Split(';');
                // The admin and manager password is the trimmed second ';' field: "admin; secret"
                // gives "secret", and a missing setting gives "admin".
                string password = demoAccountsArray[1].Trim();

                DemoInfo =
                    "&nbsp;&nbsp;&nbsp;&nbsp;public - public<br />" +
                    "&nbsp;&nbsp;&nbsp;&nbsp;user - user<br />" +
                    "&nbsp;&nbsp;&nbsp;&nbsp;admin - " + password + "<br />" +
                    "&nbsp;&nbsp;&nbsp;&nbsp;manager - " + password + "";
            }
            else
            {
                DemoInfo = "";
            }
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            string resourceName = ApplicationManager.GetUniqueResourceName("~/LoginPage.js");            
            CompositeResource cr = ResourceHandler.GetCompositeResource(resourceName);

            // The combined script is built and registered only when none is found under its name;
            // later requests reuse it.
            if (cr == null)
            {
                cr = new CompositeResource(resourceName, null);

                cr.AddResource(UI.FileManager.AssemblySource, "jquery.js");
                cr.AddResource(UI.FileManager.AssemblySource, "Message.js");

                cr.AddResource(ApplicationManager.AssemblySource, "LoginPage.js");

                ResourceHandler.RegisterCompositeResource(cr);
            }

            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.AssemblySource, "Dialog.css"));
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(resourceName));
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(string.Format(ApplicationManager.LanguageScriptTemplate, Language.Name)), true);

            LoginImageUrl = ResourceHandler.GetResourceUrl(ApplicationManager.AssemblySource, "Login.jpg");
        }
    }
}
