/*
 * Handles the user settings dialog, where a signed-in user picks display and format cultures and
 * can change their password. PageLoad fills the controls on the first request. When the query
 * string sets ChangePasswordOnly to 1, it shows just the password fields, or a logout message if
 * the user may not change the password. Button1_Click saves the changes and returns the outcome in
 * the ClientMessage and OnLoadCommand hidden fields.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GleamTech.AspNet;
using GleamTech.FileVista.Models;
using GleamTech.Globalization;
using GleamTech.IO;

namespace GleamTech.FileVista.Web
{
	public class UserSettingsDialogPage : DialogPage
	{
		protected bool ChangePasswordOnly;
		/// <summary>
		/// Built once by the static constructor, which combines three scripts into one resource.
		/// </summary>
		internal static ResourceBundle ScriptBundle;
		
		protected HtmlForm form1;
		protected HiddenField ClientMessage;
		protected HiddenField OnLoadCommand;
		protected HiddenField CommandUrl;
		protected ValidationSummary ValidationSummary1;
		protected DropDownList DisplayLanguagesDropDownList;
		protected DropDownList FormatLanguagesDropDownList;
		protected CheckBox CheckBoxChangePassword;
		protected Label LabelPassword;
		protected TextBox Password;
		protected RequiredFieldValidator RequiredFieldValidator2;
		protected Label LabelPasswordConfirm;
		protected TextBox PasswordConfirm;
		protected CompareValidator CompareValidator1;
		protected Button Button1;
		protected Button Button2;

		static UserSettingsDialogPage()
		{
			var bundle = new ResourceBundle(FileVistaConfiguration.ResManager("usersettingsdialog-combined.js"));
			bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Util.js");
			bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js");
			bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\UserSettingsDialog.js");
			ScriptBundle = bundle;
		}

		protected override void PageLoad(object sender, EventArgs e)
		{
			// Read on every request, including postbacks, so that Button1_Click sees the same
			// mode.
			ChangePasswordOnly = (Request.QueryString["ChangePasswordOnly"] == "1");

			if (!Page.IsPostBack)
			{
				CommandUrl.Value = FileVistaConfiguration.ActionHandlerPath(null).AppendTrailingSlash();

				// The numeric keys look up localized text in the user's language.
				Button1.Text = Language.GetEntry("551");
				Button2.Text = Language.GetEntry("552");
				CheckBoxChangePassword.Text = Language.GetEntry("602");
				CompareValidator1.ErrorMessage = Language.GetEntry("605");
				RequiredFieldValidator2.ErrorMessage = Language.GetEntry("606");

				if (ChangePasswordOnly)
				{
					// A user who may not change the password gets a message and a logout command,
					// and the rest of the setup is skipped.
					if (User.CannotChangePassword)
					{
						ClientMessage.Value = Language.GetEntry("598") + "\n" + Language.GetEntry("525");
						OnLoadCommand.Value = "MessageLogout";
						return;
					}

					// In this mode the password always changes, so the checkbox is hidden and
					// ticked and the required-field validation is switched on. The culture lists
					// stay empty because they are not saved in this mode.
					CheckBoxChangePassword.Visible = false;
					CheckBoxChangePassword.Checked = true;
					Password.Enabled = true;
					PasswordConfirm.Enabled = true;
					RequiredFieldValidator2.Enabled = true;
					OnLoadCommand.Value = "ChangePasswordOnly";

					return;
				}
				// In normal mode, the password fields start disabled and the client click handler
				// toggles them.
				CheckBoxChangePassword.Attributes["onclick"] = "onChangePasswordClick()";
				CheckBoxChangePassword.Enabled = !User.CannotChangePassword;
				Password.Enabled = false;
				PasswordConfirm.Enabled = false;
				LabelPassword.CssClass = "disabled";
				LabelPasswordConfirm.CssClass = "disabled";
				RequiredFieldValidator2.Enabled = false;

				foreach (var cultureInfo in ApplicationContext.AvailableDisplayCultures)
				{
					var listItem = new ListItem(cultureInfo.NativeName, cultureInfo.Name);

					// Preselects the entry matching the user's closest display culture. The format
					// list below is matched against the current format culture.
					if (cultureInfo.Name == Language.ClosestCulture.Name)
						listItem.Selected = true;

					DisplayLanguagesDropDownList.Items.Add(listItem);
				}

				foreach (CultureInfo cultureInfo in CultureManager.SystemFormatCultures)
				{
					var listItem = new ListItem(cultureInfo.NativeName, cultureInfo.Name);

					if (cultureInfo.Name == FormatCulture.Name)
						listItem.Selected = true;

					FormatLanguagesDropDownList.Items.Add(listItem);
				}
			}

			// Reached only when neither early return was taken, so the command is cleared on
			// normal first loads and on every postback. A command set by a click handler therefore
			// fires once, while the early returns keep the command they set.
			OnLoadCommand.Value = "";
		}

		protected override void PagePreRender(Object sender, EventArgs e)
		{
			IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"));

			IncludeJsFile(ResourceManager.GetUrl(ScriptBundle));
		}

		protected void Button1_Click(Object sender, EventArgs e)
		{
			bool messageIsError = false;
			string messageText = String.Empty;

			try 
			{
				#region Updating the Details

				// In demo mode, the configured demo administrator is refused any change.
				if (FileVistaConfiguration.Current.DemoMode.Enabled && User.ModelId == FileVistaConfiguration.Current.DemoMode.AdministratorId)
				{
					//Allow only if the user is not admin
					messageIsError = true;
					messageText = "You can not change the settings for the administrator in Demo Mode!";
				}
				else
				{
					//Do not allow changing of password if there is no password.
					if (Password.Text != String.Empty && !this.User.CannotChangePassword)
					{
						// An empty password box keeps the current password. After a save, the
						// existing never-expires and cannot-change flags are kept, the third flag
						// is cleared and the timestamp is set to now.
						ApplicationContext.DataContext.SetUserPassword(this.User.ModelId, Password.Text, false);
						this.User.SetPasswordState(this.User.PasswordNeverExpires, this.User.CannotChangePassword, false, DateTime.Now);
					}

					//In ChangePasswordOnly mode display and format cultures can not be changed.
					if (!ChangePasswordOnly)
					{
						// Saves the culture choice to the database, applies it to the current user
						// object and records the display culture name with the authentication
						// manager.
						ApplicationContext.DataContext.UpdateUserSettings(this.User.ModelId, DisplayLanguagesDropDownList.SelectedValue, FormatLanguagesDropDownList.SelectedValue);
						this.User.ChangeCulture(DisplayLanguagesDropDownList.SelectedValue, FormatLanguagesDropDownList.SelectedValue);
						ApplicationContext.AuthenticationManager.SetRememberedLanguage(Context, User.DisplayCulture.Name);
					}
				}

				#endregion
			}
			catch (Exception ex) 
			{
				// Any exception becomes the error message shown to the user.
				messageIsError = true;
				messageText = ex.Message;
			}
			finally 
			{
				// The finally block always writes a result: "Message" on error, otherwise a
				// completion command that depends on the mode.
				ClientMessage.Value = messageText;
                if (messageIsError)
                    OnLoadCommand.Value = "Message";
                else
                    OnLoadCommand.Value = (ChangePasswordOnly) ? "PasswordChangeComplete" : "SettingsChangeComplete";
			}
		}
	}
}
