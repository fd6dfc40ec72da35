/*
 * Drives the user settings dialog, which either changes only the password or also edits the
 * culture, as chosen by the changepassword query value. Page load sets texts, enables or hides the
 * password controls and fills the culture list. The OK click saves, and both page load and the
 * click pass results to client script through the ClientMessage and OnLoadCommand hidden fields.
 * Before rendering, a combined script of message and dialog code is registered once and included.
 */
using System;
using GleamTech.Web;
using GleamTech.Web.UI;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;

namespace GleamTech.FileVista
{
    public class UserSettingsDialogPage : DialogPage
    {
        protected HtmlForm form1;
        protected HiddenField ClientMessage;
        protected HiddenField OnLoadCommand;
        protected HiddenField CommandUrl;
        protected ValidationSummary ValidationSummary1;
        protected DropDownList DropDownListCultures;
        protected CheckBox CheckBoxChangePassword;
        protected Label LabelPassword;
        protected TextBox Password;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected Label LabelPasswordConfirm;
        protected TextBox PasswordConfirm;
        protected CompareValidator CompareValidator1;
        protected Button Button1;
        protected Button Button2;

        protected bool changePasswordOnly;

        protected override void PageLoad(object sender, EventArgs e)
        {
            // Read on every request, including postbacks, so Button1_Click knows which mode it is
            // saving.
            changePasswordOnly = Request.QueryString["changepassword"] == "true";

            if (!Page.IsPostBack)
            {
                CommandUrl.Value = ApplicationManager.ActionUrl;

                Button1.Text = Language.GetString("Okay");
                Button2.Text = Language.GetString("Cancel");
                CheckBoxChangePassword.Text = Language.GetString("Change password");
                CompareValidator1.ErrorMessage = Language.GetString("Password and confirmation does not match");
                RequiredFieldValidator2.ErrorMessage = Language.GetString("Password for confirmation is required");

                if (changePasswordOnly)
                {
                    // A user barred from changing the password gets a question and the
                    // confirmOnSave command instead of password fields.
                    if (User.CannotChangePassword)
                    {
                        ClientMessage.Value = Language.GetString("You are using a demo version of the software. You cannot change password for a non-demo user.") +
                            "\n\n" + Language.GetString("Do you want to continue?");

                        OnLoadCommand.Value = "confirmOnSave";
                        // These returns skip filling the culture list, which password-only mode
                        // does not use, and skip the clear at the end, which would wipe the
                        // command just set.
                        return;
                    }
                    else
                    {
                        // Password-only mode hides the checkbox but keeps it checked, and enables
                        // both fields and the confirmation validator.
                        CheckBoxChangePassword.Visible = false;
                        CheckBoxChangePassword.Checked = true;
                        Password.Enabled = true;
                        PasswordConfirm.Enabled = true;
                        RequiredFieldValidator2.Enabled = true;

                        OnLoadCommand.Value = "changepassword";
                        return;
                    }
                }
                else
                {
                    CheckBoxChangePassword.Attributes["onclick"] = "UserSettings__ChangePasswordClick()";
                    // In full mode the password fields and validator start disabled, and the
                    // checkbox is disabled for users who cannot change the password.
                    CheckBoxChangePassword.Enabled = !User.CannotChangePassword;

                    Password.Enabled = false;
                    PasswordConfirm.Enabled = false;
                    LabelPassword.CssClass = "c_disabled";
                    LabelPasswordConfirm.CssClass = "c_disabled";
                    RequiredFieldValidator2.Enabled = false;
                }

                foreach (KeyValuePair<string, string> language in ApplicationManager.AvailableCultures)
                {
                    DropDownListCultures.Items.Add(new ListItem(language.Key, language.Value));
                }

                // The list values are LCIDs as text, so a user culture with LCID 1033 selects the
                // item whose value is "1033".
                DropDownListCultures.SelectedIndex = DropDownListCultures.Items.IndexOf(
                    DropDownListCultures.Items.FindByValue(User.Culture.LCID.ToString()));
            }

            // Page load runs before the click handler, so on postback this clears the last command
            // before Button1_Click sets a new one.
            OnLoadCommand.Value = string.Empty;
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.AssemblySource, "Dialog.css"));

            string resourceName = ApplicationManager.GetUniqueResourceName("~/UserSettingsDialogPage.js");
            CompositeResource cr = ResourceHandler.GetCompositeResource(resourceName);

            if (cr == null)
            {
                cr = new CompositeResource(resourceName, null);

                cr.AddResource(UI.FileManager.AssemblySource, "Message.js");
                cr.AddResource(ApplicationManager.AssemblySource, "UserSettingsDialogPage.js");
                cr.AddResource(ApplicationManager.AssemblySource, "UserSettingsDialogPage.Client.js");

                ResourceHandler.RegisterCompositeResource(cr);
            }

            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(resourceName));
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            bool isError = false;
            string errorMessage = string.Empty;

            try
            {
                // The return still runs the finally block, so demo mode reports this message with
                // okayerror and saves nothing.
                if (WebConfigurationManager.AppSettings["DemoMode"] == "true")
                {
                    isError = true;
                    errorMessage = Language.GetString("You are using a demo version of the software. You cannot change password or settings for a non-demo user.");
                    return;
                }

                // An empty password field, or a user who cannot change the password, leaves the
                // stored password as it is.
                if (Password.Text != string.Empty && !User.CannotChangePassword)
                {
                    // The password is saved before the culture, so if the culture step fails, the
                    // new password stays stored while an error is shown.
                    ApplicationManager.DataManager.SetUserPassword(User.ID, Password.Text, false);
                    User.SetPasswordState(User.PasswordNeverExpires, User.CannotChangePassword, false, DateTime.Now);
                }

                if (!changePasswordOnly)
                {
                    // A SelectedValue that is not a number or not a known LCID throws here or at
                    // new CultureInfo, and the catch turns it into an error message.
                    int lcid = int.Parse(DropDownListCultures.SelectedValue);
                    ApplicationManager.DataManager.UpdateUserSettings(User.ID, lcid);

                    User.Culture = new CultureInfo(lcid);

                    // The remembered language is the two-letter name, so LCID 1033 stores "en".
                    ApplicationManager.AuthenticationManager.SetRememberedLanguage(Context, User.Culture.TwoLetterISOLanguageName);
                }
            }
            catch (Exception ex)
            {
                isError = true;
                errorMessage = ex.Message;
            }
            finally
            {
                ClientMessage.Value = errorMessage;

                // Success sends okaydirty after a settings save and okaysuccess after a
                // password-only save; any error sends okayerror with the message.
                if (isError)
                {
                    OnLoadCommand.Value = "okayerror";
                }
                else
                {
                    OnLoadCommand.Value = (!changePasswordOnly)
                        ? "okaydirty"
                        : "okaysuccess";
                }
            }
        }
    }
}
