/*
 * Lets an administrator, or any user while the mode is Trial, view and switch the license mode
 * between free, trial and purchased, and apply a license key. PageLoad checks access, derives the
 * remaining trial days from the stored trial status, and on the first load sets the radio buttons,
 * labels and help text for the current mode. ButtonOK_Click writes the chosen mode into the
 * in-memory configuration, reloads the license and saves the three license settings, restoring the
 * old values if any step throws. The result goes to client script through the ClientMessage and
 * OnLoadCommand hidden fields.
 */
using System;
using System.Web.Configuration;
using System.Globalization;
using GleamTech.AspNet.UI;
using GleamTech.Web;

namespace GleamTech.FileVista
{
	public partial class LicenseDialogPage : DialogPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.HiddenField ClientMessage;
		protected System.Web.UI.WebControls.HiddenField OnLoadCommand;
		protected System.Web.UI.WebControls.Label LabelLicenseType;
		protected System.Web.UI.WebControls.Label LicenseType;
		protected System.Web.UI.WebControls.Label LabelLicensedTo;
		protected System.Web.UI.WebControls.Label LicensedTo;
		protected System.Web.UI.WebControls.Label LabelLicenseDate;
		protected System.Web.UI.WebControls.Label LicenseDate;
		protected System.Web.UI.WebControls.RadioButton RadioButtonFreeLicenseMode;
		protected System.Web.UI.WebControls.RadioButton RadioButtonTrialLicenseMode;
		protected System.Web.UI.WebControls.RadioButton RadioButtonPurchasedLicenseMode;
		protected System.Web.UI.WebControls.CheckBox CheckBoxApplyLicenseKey;
		protected System.Web.UI.WebControls.TextBox LicenseKey;
		protected System.Web.UI.WebControls.Literal LiteralLicenceAction;
		protected System.Web.UI.WebControls.Button ButtonOK;

		/// <summary>
		/// Set by CalculateRemainingTrial to a value from 0 to 30.
		/// </summary>
		private int RemainingTrialDays = 0;
		/// <summary>
		/// True only when the trial status says the trial has not started and the current mode is
		/// not Trial. ButtonOK_Click then stamps a start date.
		/// </summary>
		private bool PreviousMode = false;
		/// <summary>
		/// Read from the query string. After a successful OK that shows no message, it decides
		/// whether OnLoadCommand tells the client "true" or "false".
		/// </summary>
		private bool JustClosePage = false;

        public LicenseDialogPage(): base()
		{
		}

		protected override void PageLoad(object sender, EventArgs e)
		{
			this.JustClosePage = Request.QueryString[NameOf(()=>Parameters.MCLOSE)] == BooleanToStr(true);

			if (!User.IsInRole(RoleNames.Administrators) && ApplicationManager.LicenseMode != LicenseMode.Trial)
			{
				Response.Write(Language.GetString(MessageTexts.FileVistaMessageAdminR));
				
				Response.End();
			}

			// Runs on every request, postbacks included, because ButtonOK_Click relies on
			// RemainingTrialDays and PreviousMode. Instance fields do not survive between
			// requests.
			this.CalculateRemainingTrial();

			// The session flag is set whenever trial days remain, whatever the current mode.
			if (this.RemainingTrialDays > 0)
				Session[Parameters.SIGNLTRIALON] = true;
	
			if (!Page.IsPostBack)
			{
				switch (ApplicationManager.LicenseMode)
				{
					case LicenseMode.Purchased:
						RadioButtonPurchasedLicenseMode.Checked = true;
						LicenseType.Text = ApplicationManager.LicenseTypeName;
						LicensedTo.Text = ApplicationManager.License.LicensedTo;
						// PurchaseDate is parsed with a fixed culture (LCID 1033), so the stored
						// text is read the same way whatever the server culture is. An empty date
						// leaves the label blank.
						if(ApplicationManager.License.PurchaseDate != "")
							LicenseDate.Text = DateTime.Parse(ApplicationManager.License.PurchaseDate, CultureInfo.GetCultureInfo(1033)).ToShortDateString();
						else
							LicenseDate.Text = "";
						// In purchased mode the free and trial options are disabled, so this
						// dialog cannot switch away from purchased.
						RadioButtonFreeLicenseMode.Enabled = false;
						RadioButtonFreeLicenseMode.CssClass = CssClassNames.Disabled;
						RadioButtonTrialLicenseMode.Enabled = false;
						RadioButtonTrialLicenseMode.CssClass = CssClassNames.Disabled;
						break;
					case LicenseMode.Trial:
						RadioButtonTrialLicenseMode.Checked = true;
						break;
					case LicenseMode.Free:
						RadioButtonFreeLicenseMode.Checked = true;
						break;
				}

				if (ApplicationManager.LicenseMode != LicenseMode.Purchased)
				{
					LabelLicenseType.CssClass = CssClassNames.Disabled;
					LabelLicensedTo.CssClass = CssClassNames.Disabled;
					LabelLicenseDate.CssClass = CssClassNames.Disabled;
				}

				// With no trial days left, the trial option is unchecked and disabled even when it
				// is the current mode. In that case no radio button is shown as checked.
				if (this.RemainingTrialDays <= 0)
				{
					RadioButtonTrialLicenseMode.Checked = false;
					RadioButtonTrialLicenseMode.Enabled = false;
					RadioButtonTrialLicenseMode.CssClass = CssClassNames.Disabled;
				}

				CheckBoxApplyLicenseKey.Text = Language.GetString(MessageTexts.FileVistaLabelApplyKe) + ":";
				ButtonOK.Text = Language.GetString(MessageTexts.CommonButtonOK);

				RadioButtonFreeLicenseMode.Text = Language.GetString(MessageTexts.LicensingLicenseTypeFree);
				// The remaining day count is formatted into the trial option's text.
				RadioButtonTrialLicenseMode.Text = Language.GetString(MessageTexts.LicensingLicenseTypeTrial, this.RemainingTrialDays);
				RadioButtonPurchasedLicenseMode.Text = Language.GetString(MessageTexts.LicensingLicenseTypePurchased);

				// NameOf yields the text "PopupForm", so each click calls a function on the
				// client-side object of that name.
				CheckBoxApplyLicenseKey.Attributes["onclick"] = NameOf(()=>PopupForm)+".onApplyKeyClick();";
				RadioButtonFreeLicenseMode.Attributes["onclick"] = RadioButtonTrialLicenseMode.Attributes["onclick"] = RadioButtonPurchasedLicenseMode.Attributes["onclick"] =NameOf(()=>PopupForm)+".onRadioClick();";

				LiteralLicenceAction.Text += string.Format("<p style='width:380px;text-align:justify;padding-bottom:10px'>{0}</p>‎", Language.GetString(MessageTexts.LicenseMessageLicenseNot));
				// In demo mode the help line is plain text. Otherwise it is a link whose href is
				// the APPLICATIONNAME configuration value.
				if(System.Web.Configuration.WebConfigurationManager.AppSettings[Parameters.FILEVISTAISDEMO] == BooleanToStr(true))
					LiteralLicenceAction.Text += string.Format("<p style='width:380px;text-align:justify;padding-bottom:10px'>[ {0} ]</p>‎", Language.GetString(MessageTexts.LicenseMessageQuestionsPlease));
				else
					LiteralLicenceAction.Text += string.Format("<p style='width:380px;text-align:justify;padding-bottom:10px'><a href=\"{0}\" style='padding:5px' target='_blank'>{1}</a></p>‎", ApplicationManager.Configuration[Parameters.APPLICATIONNAME], Language.GetString(MessageTexts.LicenseMessageQuestionsPlease));
			}

			// Cleared here, and set again only when ButtonOK_Click handles an OK postback.
			OnLoadCommand.Value = string.Empty;
		}

		protected override void PagePreRender(object sender, EventArgs e)
		{
            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.AssemblyGuid, ResourceNames.FileManager.Css));

            // The composite script is built and registered only when none is registered under this
            // key. Later requests reuse it. It bundles the FileManager script, the common script
            // and the dialog script, in that order.
            string resourceKey1 = ApplicationManager.GetNamedResourceKey(Parameters.LICENSEDIALOGCOMPOSITERESOURCE);
            
            var resource1 = ResourceHandler.GetCompositeResource(resourceKey1);

            if (resource1 == null)
            {

                var resource2 = new CompositeResource(resourceKey1);

                resource2.AddResource(GleamTech.Web.UI.FileManager.AssemblyGuid, ResourceNames.FileManager.FileManagerJavaScript);
                resource2.AddResource(ApplicationManager.AssemblyGuid, ResourceNames.FileVista.Common);
                resource2.AddResource(ApplicationManager.AssemblyGuid, ResourceNames.FileVista.LicenseDialog);

                ResourceHandler.RegisterCompositeResource(resource2);

            }
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(resourceKey1), false);
		}

		protected void ButtonOK_Click(object sender, EventArgs e)
		{
			bool error = false;
			string message = string.Empty;

			try
			{
				LicenseMode selectedMode;

				// Purchased is checked first, then trial, then free. If no option is checked, the
				// exception surfaces as the error message.
				if (RadioButtonPurchasedLicenseMode.Checked)
					selectedMode = LicenseMode.Purchased;
                else if (RadioButtonTrialLicenseMode.Checked)
					selectedMode = LicenseMode.Trial;
				else if (RadioButtonFreeLicenseMode.Checked)
					selectedMode = LicenseMode.Free;
				else
					throw new ApplicationException("Invalid license mode!");
				
				// When the mode is unchanged and no key is being applied, nothing is saved. The
				// finally block still runs, so OnLoadCommand carries the close flag.
				if (selectedMode == ApplicationManager.LicenseMode && !CheckBoxApplyLicenseKey.Checked)
					return;

				
				// These values are kept so the inner catch can restore the in-memory configuration
				// and reload the license.
				string oldApplicationLicense = ApplicationManager.Configuration[Parameters.APPLICATIONLICENSE];
				string oldApplicationName = ApplicationManager.Configuration[Parameters.APPLICATIONNAME];
				string oldTrialStatus = ApplicationManager.Configuration[Parameters.TRIALSTATUS];

				switch (selectedMode)
				{
					case LicenseMode.Purchased:
						// The key is trimmed before the check, so a key of spaces only counts as
						// empty and throws.
						LicenseKey.Text = LicenseKey.Text.Trim();
						if (LicenseKey.Text == string.Empty)
							throw new ApplicationException(Language.GetString(MessageTexts.LicensingNoLicenseKeyProvided));

						ApplicationManager.Configuration[Parameters.APPLICATIONLICENSE] =Parameters.PURCHASED;
						ApplicationManager.Configuration[Parameters.APPLICATIONNAME] = LicenseKey.Text;
						break;

					case LicenseMode.Trial:
						// Trial is refused once no days remain.
						if (this.RemainingTrialDays <= 0)
							throw new ApplicationException(MessageTexts.FileVistaMessageFor);

						ApplicationManager.Configuration[Parameters.APPLICATIONLICENSE] = Parameters.TRIAL;

						// PreviousMode means the trial has not started. The status is replaced by
						// an encrypted marker followed by today's UTC date as yyyyMMdd, and later
						// requests count elapsed days from that date.
						if (PreviousMode)
						{
							ApplicationManager.Configuration[Parameters.TRIALSTATUS] =GleamTech.Util.CryptoManager.Encrypt(Parameters.TRIALSTARTED + DateTime.UtcNow.ToString("yyyyMMdd"), Parameters.UTIL);
						}
						break;

					case LicenseMode.Free:
						ApplicationManager.Configuration[Parameters.APPLICATIONLICENSE] = Parameters.DISABLED;
						break;
				}

				try
				{
					// The license is loaded before the database update, so a failing load throws
					// before anything is saved.
					ApplicationManager.LoadLicense();

					var updatedConfiguration = new System.Collections.Generic.Dictionary<string, string>();
					updatedConfiguration.Add(Parameters.APPLICATIONLICENSE, ApplicationManager.Configuration[Parameters.APPLICATIONLICENSE]);
					updatedConfiguration.Add(Parameters.APPLICATIONNAME, ApplicationManager.Configuration[Parameters.APPLICATIONNAME]);
					updatedConfiguration.Add(Parameters.TRIALSTATUS, ApplicationManager.Configuration[Parameters.TRIALSTATUS]);
					ApplicationManager.DataManager.UpdateConfiguration(updatedConfiguration);

					// Tested after the reload, so the branch follows the mode LoadLicense settled
					// on, not selectedMode.
					if (ApplicationManager.LicenseMode == LicenseMode.Purchased)
					{
						
						LicenseType.Text = ApplicationManager.LicenseTypeName;
						LicensedTo.Text = ApplicationManager.License.LicensedTo;
						if(ApplicationManager.License.PurchaseDate != "")
							LicenseDate.Text = DateTime.Parse(ApplicationManager.License.PurchaseDate, CultureInfo.GetCultureInfo(1033)).ToShortDateString();
						else
							LicenseDate.Text = "";
						RadioButtonFreeLicenseMode.Enabled = false;
						RadioButtonFreeLicenseMode.CssClass = CssClassNames.Disabled;
						RadioButtonTrialLicenseMode.Enabled = false;
						RadioButtonTrialLicenseMode.CssClass = CssClassNames.Disabled;

						LabelLicenseType.CssClass = string.Empty;
						LabelLicensedTo.CssClass = string.Empty;
						LabelLicenseDate.CssClass = string.Empty;

						// Because this message is not empty, the finally block sends the OnError
						// command, which is how the success text reaches the client.
						message =Parameters.APPCWASSUCC;
					}
					else
					{
						LabelLicenseType.CssClass = CssClassNames.Disabled;
						LabelLicensedTo.CssClass = CssClassNames.Disabled;
						LabelLicenseDate.CssClass = CssClassNames.Disabled;

						LicenseType.Text = string.Empty;
						LicensedTo.Text = string.Empty;
						LicenseDate.Text = string.Empty;
					}

					CheckBoxApplyLicenseKey.Checked = false;
					LicenseKey.Text = string.Empty;
				}
				catch(Exception ex)
				{
					// The old values are restored and the license reloaded, then the exception is
					// rethrown to the outer catch, which reports it.
					ApplicationManager.Configuration[Parameters.APPLICATIONLICENSE] = oldApplicationLicense;
					ApplicationManager.Configuration[Parameters.APPLICATIONNAME] = oldApplicationName;
					ApplicationManager.Configuration[Parameters.TRIALSTATUS] = oldTrialStatus;
					ApplicationManager.LoadLicense();
					throw ex;
				}
			}
			catch(Exception ex)
			{
				error = true;
				message = ex.Message;
			}
			finally
			{
				ClientMessage.Value = message;
				// OnError is used whenever any message exists, success included. Otherwise the
				// command is just "true" or "false" from JustClosePage.
				if(error || message!= string.Empty)
					OnLoadCommand.Value = NameOf(()=>PopupForm)+".OnError()";
				else
					OnLoadCommand.Value = this.JustClosePage ? BooleanToStr(true) : BooleanToStr(false);
			}
		}

		/// <summary>
		/// Decrypts TRIALSTATUS and splits it on '='. If the first part matches TRIANON, the full
		/// 30 days remain. Otherwise the second part is parsed as the start date and the elapsed
		/// whole days are counted, so a start 12 days ago leaves 18. A future date or 30 or more
		/// days gives 0.
		/// </summary>
		private void CalculateRemainingTrial()
		{
			try
			{
				string trialInfo = GleamTech.Util.CryptoManager.Decrypt(ApplicationManager.Configuration[Parameters.TRIALSTATUS], Parameters.UTIL);
				string[] InfoSplitted;
				InfoSplitted = trialInfo.Split(new char[]{'='});

				if(string.Compare(InfoSplitted[0], Parameters.TRIANON, StringComparison.OrdinalIgnoreCase) == 0)
				{
					this.RemainingTrialDays = 30;
					if (ApplicationManager.LicenseMode != LicenseMode.Trial)
						this.PreviousMode = true;
				}
				else
				{
					DateTime trialStartTime = DateTime.Parse(InfoSplitted[1]);
					TimeSpan trialDateDif = DateTime.Now - trialStartTime;
					int trialDaysPassed = trialDateDif.Days;

					if (trialDaysPassed < 0 || trialDaysPassed >= 30)
						this.RemainingTrialDays = 0;
					else
						this.RemainingTrialDays = 30 - trialDaysPassed;
				}
			}
			catch
			{
				// Any failure gives no trial days: decryption, a missing second part, or a date
				// that will not parse.
				this.RemainingTrialDays = 0;
			}
		}
	}
}
