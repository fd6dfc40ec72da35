/*
 * Lets an administrator view the current license and switch between trial and purchased modes or
 * apply a new license key. PageLoad checks access, works out the trial days left on every request,
 * and on the first request fills in the license details, localized texts and client click
 * handlers. ButtonOK_Click changes the license settings in memory, re-initializes the license and
 * saves three settings. On any failure it puts back the earlier values and re-initializes again.
 * The outcome reaches client script through two hidden fields: ClientMessage holds the text, and
 * OnLoadCommand holds "Message", "Redirect" or "Close".
 */
using System;
using System.Web.UI;
using GleamTech.AspNet;
using GleamTech.Configuration;
using GleamTech.Globalization;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.FileVista.Web
{
    public class LicenseDialogPage : DialogPage
    {
        /// <summary>
        /// Set by GetTrialDaysLeft on each request. When it is 0, the trial option is disabled and
        /// ButtonOK_Click refuses trial mode.
        /// </summary>
        private int _trialDaysLeft;
        /// <summary>
        /// Output flag from GetTrialDaysLeft. When it is set, choosing trial mode also writes a
        /// newly generated TrialCode.
        /// </summary>
        private bool _trialCodeRenewRequired;
        /// <summary>
        /// True only when the query string has prompt equal to "1". It decides whether a plain
        /// success ends in "Redirect" or "Close".
        /// </summary>
        private bool _isPrompt;

        internal static ResourceBundle _scriptBundle;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.HiddenField ClientMessage;
        protected System.Web.UI.WebControls.HiddenField OnLoadCommand;
        protected System.Web.UI.WebControls.Label LabelLicenseType;
        protected System.Web.UI.WebControls.Label LicenseType;
        protected System.Web.UI.WebControls.Label LabelLicenseFeatures;
        protected System.Web.UI.WebControls.Label LicenseFeatures;
        protected System.Web.UI.WebControls.Label LabelLicensedTo;
        protected System.Web.UI.WebControls.Label LicensedTo;
        protected System.Web.UI.WebControls.Label LabelLicenseDate;
        protected System.Web.UI.WebControls.Label LicenseDate;
        protected System.Web.UI.WebControls.Label LicenseVersion;
        protected System.Web.UI.WebControls.RadioButton RadioButtonTrialLicenseMode;
        protected System.Web.UI.WebControls.RadioButton RadioButtonPurchasedLicenseMode;
        protected System.Web.UI.WebControls.CheckBox CheckBoxApplyLicenseKey;
        protected System.Web.UI.WebControls.TextBox LicenseKey;
        protected System.Web.UI.WebControls.Literal LiteralLicenceAction;
        protected System.Web.UI.WebControls.Button ButtonOK;

        static LicenseDialogPage()
        {
            ResourceBundle bundle = new ResourceBundle(FileVistaConfiguration.ResManager("licensedialog-combined.js"));
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Util.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\LicenseDialog.js", null);
            _scriptBundle = bundle;
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            _isPrompt = this.Request.QueryString["prompt"] == "1";

            // A non-administrator may use this dialog only while the license mode is Trial.
            if (!this.User.IsInRole("Administrator") && (ApplicationContext.Settings.LicenseMode != LicenseMode.Trial))
            {
                this.Response.Write(Language.GetEntry("555"));
                this.Response.End();
            }

            // This is computed on postbacks too, so ButtonOK_Click checks a value fresh from the
            // current request.
            _trialDaysLeft = ApplicationContext.GetTrialDaysLeft(ApplicationContext.Settings.TrialCode, out _trialCodeRenewRequired);
            if (_trialDaysLeft > 0)
            {
                // The reminder flag is set only while trial days remain.
                this.User.IsTrialReminded = true;
            }

            if (!this.Page.IsPostBack)
            {
                // In purchased mode the license details are shown and the trial option is hidden.
                // In any other mode the detail labels are greyed out, and the trial radio is
                // pre-checked only when the mode is Trial.
                if (ApplicationContext.Settings.LicenseMode == LicenseMode.Purchased)
                {
                    this.RadioButtonPurchasedLicenseMode.Checked = true;
                    this.LicenseType.Text = ApplicationContext.License.EditionName;
                    this.LicenseFeatures.Text = ApplicationContext.License.EditionDescription;
                    this.LicensedTo.Text = ApplicationContext.License.Owner;
                    this.LicenseDate.Text = ApplicationContext.License.PurchaseDate.ToLongDateWithoutDayString();
                    // A null Version gives null from ?. and concatenation shows just "+"; version
                    // 5.0 shows "5.0+".
                    this.LicenseVersion.Text = ApplicationContext.License.Version?.ToString() + "+";
                    RadioButtonTrialLicenseMode.Visible = false;
                }
                else
                {
                    if (ApplicationContext.Settings.LicenseMode == LicenseMode.Trial)
                    {
                        this.RadioButtonTrialLicenseMode.Checked = true;
                    }

                    this.LabelLicenseType.CssClass = "disabled";
                    LabelLicensedTo.CssClass = "disabled";
                    this.LabelLicenseDate.CssClass = "disabled";
                }

                // Runs after the mode branch, so an expired trial (0 days) unchecks and disables
                // the trial radio even when the mode is Trial.
                if (_trialDaysLeft == 0)
                {
                    this.RadioButtonTrialLicenseMode.Checked = false;
                    this.RadioButtonTrialLicenseMode.Enabled = false;
                    RadioButtonTrialLicenseMode.CssClass = "disabled";
                }

                this.CheckBoxApplyLicenseKey.Text = Language.GetEntry("612") + ":";
                this.ButtonOK.Text = Language.GetEntry("551");
                // The trial day count is passed to the localized entry along with its key.
                this.RadioButtonTrialLicenseMode.Text = Language.GetEntry("720", _trialDaysLeft);
                this.RadioButtonPurchasedLicenseMode.Text = Language.GetEntry("721");

                // These handler names must match functions in the page's client script.
                this.CheckBoxApplyLicenseKey.Attributes["onclick"] = "onCheckBoxApplyLicenseKeyClick()";
                RadioButtonTrialLicenseMode.Attributes["onclick"] = "onRadioButtonLicenseModeClick()";
                RadioButtonPurchasedLicenseMode.Attributes["onclick"] = "onRadioButtonLicenseModeClick()";
                // The literal is built with +=. A purchase link is always added. The upgrade link
                // carries the key, run through LicenseBase.ToEncryptedKey, only outside demo mode
                // and when a nonblank key is stored.
                this.LiteralLicenceAction.Text += string.Format("<a href=\"https://www.softwarevendor.example/filevista/buy\" target=\"_blank\">{0}</a><br/>", Language.GetEntry("722"));
                if (FileVistaConfiguration.Current.DemoMode.Enabled || string.IsNullOrWhiteSpace(ApplicationContext.Settings.LicenseKey))
                {
                    this.LiteralLicenceAction.Text += string.Format("<a href=\"https://www.softwarevendor.example/upgrade\" target=\"_blank\">{0}</a>", Language.GetEntry("723"));
                }
                else
                {
                    this.LiteralLicenceAction.Text += string.Format("<a href=\"https://www.softwarevendor.example/upgrade?encryptedKey={0}\" target=\"_blank\">{1}</a>", LicenseBase.ToEncryptedKey(ApplicationContext.Settings.LicenseKey), Language.GetEntry("723"));
                }
            }

            // Cleared on every load, including postbacks, so an older command does not repeat. The
            // click handler runs after PageLoad and may set it again.
            OnLoadCommand.Value = "";
        }

        protected override void PagePreRender(object sender, System.EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"));
            IncludeJsFile(ResourceManager.GetUrl(_scriptBundle));
        }


        /// <summary>
        /// Applies the chosen license mode. Settings change only in memory until InitializeLicense
        /// succeeds, then the three license settings are saved. Every path, including the early
        /// return, passes through finally, which picks the client command.
        /// </summary>
        protected void ButtonOK_Click(object sender, EventArgs e)
        {
            bool isError = false;
            string message = string.Empty;

            try
            {
                LicenseMode newLicenseMode;
                // If both radios were somehow checked, Purchased wins.
                if (RadioButtonPurchasedLicenseMode.Checked)
                {
                    newLicenseMode = LicenseMode.Purchased;
                }
                else if (RadioButtonTrialLicenseMode.Checked)
                {
                    newLicenseMode = LicenseMode.Trial;
                }
                else
                {
                    throw new ApplicationException("Please select a license mode!");
                }

                // Choosing the current mode without applying a key changes nothing. The message
                // stays empty, so finally sends "Redirect" or "Close".
                if ((newLicenseMode == ApplicationContext.Settings.LicenseMode) && !CheckBoxApplyLicenseKey.Checked) return;

                // Demo mode blocks every real change. This check comes after the no-change return,
                // so a no-op still closes normally.
                if (FileVistaConfiguration.Current.DemoMode.Enabled)
                {
                    throw new ApplicationException(Language.GetEntry("640"));
                }

                // Use a backup to restore upon failures
                LicenseMode oldLicenseMode = ApplicationContext.Settings.LicenseMode;
                string oldLicenseKey = ApplicationContext.Settings.LicenseKey;
                string oldTrialCode = ApplicationContext.Settings.TrialCode;

                switch (newLicenseMode)
                {
                    case LicenseMode.Trial:
                        {
                            // Uses the day count worked out in PageLoad for this same request.
                            if (_trialDaysLeft == 0)
                            {
                                throw new ApplicationException("Trial license has expired!");
                            }
                            ApplicationContext.Settings.LicenseMode = LicenseMode.Trial;
                            // TrialCode is regenerated only when GetTrialDaysLeft asked for a
                            // renewal. Otherwise the stored code is kept.
                            if (_trialCodeRenewRequired)
                            {
                                ApplicationContext.Settings.TrialCode = ApplicationContext.EncryptInstallTime(false);
                            }
                            break;
                        }
                    case LicenseMode.Purchased:
                        {
                            // The trimmed key is written back to the box, so a key of only
                            // whitespace counts as empty and raises the localized error.
                            LicenseKey.Text = LicenseKey.Text.Trim();
                            if (LicenseKey.Text == string.Empty)
                            {
                                throw new ApplicationException(Language.GetEntry("614"));
                            }
                            ApplicationContext.Settings.LicenseMode = LicenseMode.Purchased;
                            ApplicationContext.Settings.LicenseKey = this.LicenseKey.Text;
                            break;
                        }
                }

                try
                {
                    // Loads the license from the settings just changed. If this call or the save
                    // below throws, the inner catch rolls the settings back.
                    ApplicationContext.InitializeLicense();

                    // Only LicenseMode, LicenseKey and TrialCode are written, each chosen by a
                    // selector lambda.
                    ApplicationContext.DataContext.UpdateSettings(ApplicationContext.Settings.ToSettingModels(s =>
                        s.LicenseMode,
                        s => s.LicenseKey,
                        s => s.TrialCode
                    ));

                    // The display is refreshed to match the new state. In purchased mode the trial
                    // radio is disabled. The thank-you text is not empty, so finally shows
                    // "Message" instead of closing.
                    if (ApplicationContext.Settings.LicenseMode == LicenseMode.Purchased)
                    {
                        LicenseType.Text = ApplicationContext.License.EditionName;
                        LicenseFeatures.Text = ApplicationContext.License.EditionDescription;
                        LicensedTo.Text = ApplicationContext.License.Owner;
                        LicenseDate.Text = ApplicationContext.License.PurchaseDate.ToLongDateWithoutDayString();
                        LicenseVersion.Text = ApplicationContext.License.Version?.ToString() + "+";
                        RadioButtonTrialLicenseMode.Enabled = false;
                        RadioButtonTrialLicenseMode.CssClass = "disabled";
                        LabelLicenseType.CssClass = "";
                        LabelLicensedTo.CssClass = "";
                        LabelLicenseDate.CssClass = "";
                        message = "Thank you for purchasing a license!";
                    }
                    else
                    {
                        LabelLicenseType.CssClass = "disabled";
                        LabelLicensedTo.CssClass = "disabled";
                        LabelLicenseDate.CssClass = "disabled";
                        LicenseType.Text = "";
                        LicenseFeatures.Text = "";
                        LicensedTo.Text = "";
                        LicenseDate.Text = "";
                        LicenseVersion.Text = "";
                    }

                    // Clears the key input after a successful change so the same key is not
                    // applied again.
                    CheckBoxApplyLicenseKey.Checked = false;
                    LicenseKey.Text = "";
                }
                catch
                {
                    // Restores all three settings from the backup and re-initializes, so the
                    // in-memory license matches the old values again. The rethrow then lets the
                    // outer catch report the error.
                    ApplicationContext.Settings.LicenseMode = oldLicenseMode;
                    ApplicationContext.Settings.LicenseKey = oldLicenseKey;
                    ApplicationContext.Settings.TrialCode = oldTrialCode;

                    ApplicationContext.InitializeLicense();

                    throw;
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the ApplicationException texts thrown above, becomes
                // the message shown by the client.
                isError = true;
                message = ex.Message;
            }
            finally
            {
                ClientMessage.Value = message;
                // Priority goes to a message, then to success. For example, a successful switch to
                // trial has an empty message and yields "Close", or "Redirect" when prompt=1,
                // while a purchase shows its thank-you as "Message".
                if (isError || message != string.Empty)
                {
                    OnLoadCommand.Value = "Message";
                }
                else
                {
                    OnLoadCommand.Value = _isPrompt ? "Redirect" : "Close";
                }
            }
        }
    }
}
