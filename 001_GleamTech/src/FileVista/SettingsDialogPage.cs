/*
 * Runs an administrator-only settings dialog that loads the application's stored configuration
 * into form controls, validates and saves the edited values, clears the event log and sends a test
 * email. On the first GET, PageLoad fills labels, lists and values from
 * ApplicationManager.Configuration. Each later postback runs PageLoad first and then the clicked
 * button's handler. The handlers report back to client script through two hidden fields:
 * ClientMessage carries text and OnLoadCommand carries a command such as "DialogOK" or
 * "AlertMessage". PageLoad resets OnLoadCommand on every request, so a command is only sent by the
 * postback that set it.
 */
namespace GleamTech.FileVista
{
    using GleamTech.Web.UI;
    using System;
    using System.Collections.Generic;
    using System.Timers;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Net.Mail;
    using System.Data;
    using System.IO;
    using GleamTech.Web;

    /// <summary>
    /// Dialog page whose state lives in server controls plus a few hidden fields that client script
    /// reads; every handler below follows the same pattern of catching exceptions and turning them
    /// into ClientMessage/OnLoadCommand values instead of letting them escape.
    /// </summary>
    public class SettingsDialogPage : DialogPage
    {
        protected HtmlForm form1;
        /// <summary>
        /// Text shown to the user after a postback: the localized demo-mode notice, an exception
        /// message, or the SMTP test outcome.
        /// </summary>
        protected HiddenField ClientMessage;
        /// <summary>
        /// Command for the client to act on after the page reloads; PageLoad clears it and only the
        /// button handlers set it.
        /// </summary>
        protected HiddenField OnLoadCommand;
        protected HiddenField ConfirmMessage;
        /// <summary>
        /// Raw numeric inputs posted back from the client; ButtonOK_Click parses each one with
        /// int.TryParse and swaps out-of-range or unparsable values for a default before saving.
        /// </summary>
        protected HiddenField FieldLogSize;
        protected HiddenField FieldLogClearDays;
        protected HiddenField FieldMaxPasswordAge;
        protected HiddenField FieldMaxAttempts;
        protected HiddenField ActiveTab;
        /// <summary>
        /// Localized tab captions, placed in hidden fields so client-side script can read them.
        /// </summary>
        protected HiddenField TextGeneral;
        protected HiddenField TextFolderBrowsing;
        protected HiddenField TextLogging;
        protected HiddenField TextEmail;
        protected HiddenField ResourceUrl;
        protected DropDownList DropDownListCultures;
        protected CheckBox CheckBoxBaseUrl;
        protected DropDownList DropDownBaseUrl;
        protected TextBox TextBoxBaseUrl;
        protected DropDownList DropDownUploadMethod;
        protected CheckBox CheckBoxShowFileExtensions;
        protected CheckBox CheckBoxShowSystemTypeDescriptions;
        protected CheckBox CheckBoxShowHiddenFilesAndFolders;
        protected CheckBox CheckBoxShowSystemFilesAndFolders;
        protected TextBox TextBoxMaxZipFileSize;
        protected DropDownList DropDownMaxZipFileSize;
        protected TextBox TextboxTemporaryFolder;
        protected CheckBox CheckBoxLogEvents;
        /// <summary>
        /// One checkbox per logged event type; CheckBox0 through CheckBox13 map in order to the
        /// EventTypes flags used in PageLoad and ButtonOK_Click, so the two lists must stay
        /// aligned.
        /// </summary>
        protected CheckBox CheckBox0;
        protected CheckBox CheckBox1;
        protected CheckBox CheckBox2;
        protected CheckBox CheckBox3;
        protected CheckBox CheckBox4;
        protected CheckBox CheckBox5;
        protected CheckBox CheckBox6;
        protected CheckBox CheckBox7;
        protected CheckBox CheckBox8;
        protected CheckBox CheckBox9;
        protected CheckBox CheckBox10;
        protected CheckBox CheckBox11;
        protected CheckBox CheckBox12;
        protected CheckBox CheckBox13;
        protected Button ButtonClearLog;
        protected CheckBox CheckBoxSendEmailNotifications;
        protected TextBox TextboxFromEmailAddress;
        protected TextBox TextboxSmtpServer;
        protected TextBox TextboxSmtpServerPort;
        protected DropDownList DropDownSmtpAuthentication;
        protected TextBox TextboxSmtpUserName;
        protected TextBox TextboxSmtpPassword;
        protected CheckBox CheckBoxSmtpUseSsl;
        protected Button ButtonTestSmtp;
        protected Button ButtonOK;
        protected Button ButtonCancel;
        /// <summary>
        /// Current values of the four numeric settings, loaded from configuration on every request
        /// and replaced by the validated values when OK is clicked.
        /// </summary>
        protected string logSize;
        protected string logClearDays;
        protected string maxPasswordAge;
        protected string maxAttempts;

        /// <summary>
        /// Runs before any button handler on a postback, so the role check and the reset of
        /// OnLoadCommand below apply to every request.
        /// </summary>
        protected override void PageLoad(object sender, EventArgs e)
        {
            // Non-administrators get only the localized "Unauthorized" text; Response.End stops
            // the rest of the page from processing.
            if (!User.IsInRole(AdministratorsRole))
            {
                Response.Write(Language.GetString("Unauthorized", new object[0]));
                Response.End();
            }
            // Controls are only populated on the first request; on postbacks their posted values
            // must survive so the click handlers can read what the user edited.
            if (!this.Page.IsPostBack)
            {
                ResourceUrl.Value = ApplicationManager.ResourceUrl;
                this.ButtonOK.Text = Language.GetString("OK", new object[0]);
                this.ButtonCancel.Text = Language.GetString("Cancel", new object[0]);
                this.TextGeneral.Value = Language.GetString("General", new object[0]);
                this.TextFolderBrowsing.Value = Language.GetString("FolderBrowsing", new object[0]);
                this.TextLogging.Value = Language.GetString("Logging", new object[0]);
                this.TextEmail.Value = Language.GetString("Email", new object[0]);
                // Each culture is added with its key as the display text and its value as the list
                // value; the Culture setting is matched against that value further down.
                foreach (KeyValuePair<string, string> pair in ApplicationManager.AvailableCultures)
                {
                    this.DropDownListCultures.Items.Add(new ListItem(pair.Key, pair.Value));
                }
                this.CheckBoxBaseUrl.Text = Language.GetString("AlwaysUseBaseUrl", new object[0]) + " :";
                // Hooks the checkbox to client script, which runs onChangeBaseUrl when it is
                // toggled.
                this.CheckBoxBaseUrl.Attributes["onclick"] = "onChangeBaseUrl(this);";
                // An empty BaseUrl setting means none is stored, so the URL of the current request
                // is shown instead with the checkbox cleared; otherwise the stored URL is shown
                // with the checkbox set.
                string baseUrl = ApplicationManager.Configuration["BaseUrl"];
                if (baseUrl == string.Empty)
                {
                    CheckBoxBaseUrl.Checked = false;
                    baseUrl = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                    int len = baseUrl.IndexOf(':') + 3;
                    DropDownBaseUrl.Items.FindByText(baseUrl.Substring(0, len)).Selected = true;
                    TextBoxBaseUrl.Text = baseUrl.Substring(len, baseUrl.Length - len);
                }
                else
                {
                    // Same split as the branch above, applied to the stored BaseUrl instead of the
                    // request URL.
                    CheckBoxBaseUrl.Checked = true;
                    int len = baseUrl.IndexOf(':') + 3;
                    DropDownBaseUrl.Items.FindByText(baseUrl.Substring(0, len)).Selected = true;
                    TextBoxBaseUrl.Text = baseUrl.Substring(len, baseUrl.Length - len);
                }
                this.CheckBoxShowFileExtensions.Text = Language.GetString("ShowFileExtensions", new object[0]);
                this.CheckBoxShowSystemTypeDescriptions.Text = Language.GetString("ShowSystemTypeDescriptions", new object[0]);
                this.CheckBoxShowHiddenFilesAndFolders.Text = Language.GetString("ShowHiddenFilesAndFolders", new object[0]);
                this.CheckBoxShowSystemFilesAndFolders.Text = Language.GetString("ShowSystemFilesAndFolders", new object[0]);
                this.CheckBoxLogEvents.Text = Language.GetString("LogEvents", new object[0]);
                this.ButtonClearLog.Text = Language.GetString("ClearLog", new object[0]);
                this.ConfirmMessage.Value = Language.GetString("ClearLogConfirm", new object[0]);
                this.CheckBox0.Text = Language.GetString("EventTypeLogon", new object[0]);
                this.CheckBox1.Text = Language.GetString("EventTypeLogoff", new object[0]);
                this.CheckBox2.Text = Language.GetString("EventTypeFail", new object[0]);
                this.CheckBox3.Text = Language.GetString("EventTypeOpenDir", new object[0]);
                this.CheckBox4.Text = Language.GetString("EventTypeNew", new object[0]);
                this.CheckBox5.Text = Language.GetString("EventTypeDelete", new object[0]);
                this.CheckBox6.Text = Language.GetString("EventTypeRename", new object[0]);
                this.CheckBox7.Text = Language.GetString("EventTypeCopy", new object[0]);
                this.CheckBox8.Text = Language.GetString("EventTypeMove", new object[0]);
                this.CheckBox9.Text = Language.GetString("EventTypeCompress", new object[0]);
                this.CheckBox10.Text = Language.GetString("EventTypeExtract", new object[0]);
                this.CheckBox11.Text = Language.GetString("EventTypeUpload", new object[0]);
                this.CheckBox12.Text = Language.GetString("EventTypeDownload", new object[0]);
                this.CheckBox13.Text = Language.GetString("EventTypeLink", new object[0]);
                this.CheckBoxSendEmailNotifications.Text = Language.GetString("SendEmailNotifications", new object[0]);
                // The authentication list always holds these three entries in this order; the
                // onchange script below relies on "UserNameAndPassword" being at index 2.
                this.DropDownSmtpAuthentication.Items.Add(new ListItem(Language.GetString("SmtpAuthenticationAnonymous", new object[0]), "Anonymous"));
                this.DropDownSmtpAuthentication.Items.Add(new ListItem(Language.GetString("SmtpAuthenticationIntegrated", new object[0]), "Integrated"));
                this.DropDownSmtpAuthentication.Items.Add(new ListItem(Language.GetString("SmtpAuthenticationUserNameAndPassword", new object[0]), "UserNameAndPassword"));
                // In the browser, the user name box is disabled unless the third entry, user name
                // and password, is selected.
                this.DropDownSmtpAuthentication.Attributes["onchange"] = "document.getElementById('TextboxSmtpUserName').disabled =(this.selectedIndex != 2);";
                this.CheckBoxSmtpUseSsl.Text = Language.GetString("UseSecureConnection", new object[0]);
                this.ButtonTestSmtp.Text = Language.GetString("TestSmtpConnection", new object[0]);
                this.DropDownListCultures.SelectedIndex = this.DropDownListCultures.Items.IndexOf(this.DropDownListCultures.Items.FindByValue(ApplicationManager.Configuration["Culture"]));
                // EventTypeFilterLog is stored as the integer value of an EventTypes flag
                // combination; each checkbox below is ticked when its flag bit is set in that
                // value.
                EventTypes eventTypeFilterLog = (EventTypes)int.Parse(ApplicationManager.Configuration["EventTypeFilterLog"]);
                this.CheckBox0.Checked = (eventTypeFilterLog & EventTypes.Login) == EventTypes.Login;
                this.CheckBox1.Checked = (eventTypeFilterLog & EventTypes.Logout) == EventTypes.Logout;
                this.CheckBox2.Checked = (eventTypeFilterLog & EventTypes.Failure) == EventTypes.Failure;
                this.CheckBox3.Checked = (eventTypeFilterLog & EventTypes.Browse) == EventTypes.Browse;
                this.CheckBox4.Checked = (eventTypeFilterLog & EventTypes.Create) == EventTypes.Create;
                this.CheckBox5.Checked = (eventTypeFilterLog & EventTypes.Delete) == EventTypes.Delete;
                this.CheckBox6.Checked = (eventTypeFilterLog & EventTypes.Rename) == EventTypes.Rename;
                this.CheckBox7.Checked = (eventTypeFilterLog & EventTypes.Copy) == EventTypes.Copy;
                this.CheckBox8.Checked = (eventTypeFilterLog & EventTypes.Move) == EventTypes.Move;
                this.CheckBox9.Checked = (eventTypeFilterLog & EventTypes.Compress) == EventTypes.Compress;
                this.CheckBox10.Checked = (eventTypeFilterLog & EventTypes.Extract) == EventTypes.Extract;
                this.CheckBox11.Checked = (eventTypeFilterLog & EventTypes.Upload) == EventTypes.Upload;
                this.CheckBox12.Checked = (eventTypeFilterLog & EventTypes.Download) == EventTypes.Download;
                this.CheckBox13.Checked = (eventTypeFilterLog & EventTypes.DirectLink) == EventTypes.DirectLink;
                // Any nonzero filter means logging is on; a value of 0 leaves the checkbox in its
                // default state.
                if ((int)eventTypeFilterLog > 0)
                {
                    this.CheckBoxLogEvents.Checked = true;
                }
                this.CheckBoxLogEvents.Attributes["onclick"] = "onChangeLogEvents(this.checked);";
                this.DropDownUploadMethod.SelectedIndex = this.DropDownUploadMethod.Items.IndexOf(this.DropDownUploadMethod.Items.FindByValue(ApplicationManager.Configuration["UploadMethod"]));
                // Boolean settings are stored as the strings "true" and "false", so any other
                // value, including a missing one, shows as unchecked.
                this.CheckBoxShowFileExtensions.Checked = ApplicationManager.Configuration["ShowFileExtensions"] == "true";
                this.CheckBoxShowSystemTypeDescriptions.Checked = ApplicationManager.Configuration["ShowSystemTypeDescriptions"] == "true";
                this.CheckBoxShowHiddenFilesAndFolders.Checked = ApplicationManager.Configuration["ShowHiddenFilesAndFolders"] == "true";
                this.CheckBoxShowSystemFilesAndFolders.Checked = ApplicationManager.Configuration["ShowSystemFilesAndFolders"] == "true";
                this.TextBoxMaxZipFileSize.Text = ApplicationManager.Configuration["MaxZipFileSize"];
                this.DropDownMaxZipFileSize.Items.FindByValue(ApplicationManager.Configuration["MaxZipFileSizeUnit"]).Selected = true;
                this.TextboxTemporaryFolder.Text = ApplicationManager.Configuration["TemporaryFolder"];
                this.CheckBoxSendEmailNotifications.Checked = ApplicationManager.Configuration["SendEmailNotifications"] == "true";
                this.TextboxFromEmailAddress.Text = ApplicationManager.Configuration["FromEmailAddress"];
                this.TextboxSmtpServer.Text = ApplicationManager.Configuration["SmtpServer"];
                this.TextboxSmtpServerPort.Text = ApplicationManager.Configuration["SmtpServerPort"];
                this.DropDownSmtpAuthentication.Items.FindByValue(ApplicationManager.Configuration["SmtpAuthentication"]).Selected = true;
                this.TextboxSmtpUserName.Text = ApplicationManager.Configuration["SmtpUserName"];
                this.TextboxSmtpPassword.Text = ApplicationManager.Configuration["SmtpPassword"];
                this.CheckBoxSmtpUseSsl.Checked = ApplicationManager.Configuration["SmtpUseSsl"] == "true";

                // A new SmtpClient takes its delivery method from the application's mail
                // configuration; when that method is not Network the server, port, authentication
                // and SSL fields are disabled, matching ButtonTestSmtp_Click, which ignores them
                // in that case.
                SmtpClient smtpClient = new SmtpClient();
                if (smtpClient.DeliveryMethod != SmtpDeliveryMethod.Network)
                {
                    this.TextboxSmtpServer.Enabled = false;
                    this.TextboxSmtpServerPort.Enabled = false;
                    this.DropDownSmtpAuthentication.Enabled = false;
                    this.CheckBoxSmtpUseSsl.Enabled = false;
                }

                ActiveTab.Value = "false";
            }
            // These reads sit outside the IsPostBack check, so the fields hold the stored values
            // on every request until ButtonOK_Click replaces them.
            logSize = ApplicationManager.Configuration["LogSize"];
            logClearDays = ApplicationManager.Configuration["LogClearDays"];
            maxPasswordAge = ApplicationManager.Configuration["MaxPasswordAge"];
            maxAttempts = ApplicationManager.Configuration["MaxAttempts"];
            // Clearing the command here means a reload without a button click sends no command to
            // the client.
            OnLoadCommand.Value = "";
        }

        /// <summary>
        /// Builds two composite resources, one for CSS and one for script, each made of several
        /// embedded files, and adds links to them on the page.
        /// </summary>
        protected override void PagePreRender(object sender, EventArgs e)
        {
            // Each composite is registered with ResourceHandler only when it is not found, so
            // later requests reuse it and only its URL is emitted.
            string settingsCompositeResourceName = ApplicationManager.GetCompositeResourceName("SettingsDialogPage_Css");
            if (GleamTech.Web.ResourceHandler.GetCompositeResource(settingsCompositeResourceName) == null)
            {
                // Two embedded stylesheets are bundled into a single resource served from one URL.
                CompositeResource settingsResource = new CompositeResource(settingsCompositeResourceName, null);
                settingsResource.AddResource(ApplicationManager.ResourceAssembly, "SettingsDialogPage.css", null);
                settingsResource.AddResource(ApplicationManager.ResourceAssembly, "Resources.SettingsDialogPage.css", null);

                GleamTech.Web.ResourceHandler.RegisterCompositeResource(settingsResource);
            }
            IncludeCssFile(GleamTech.Web.ResourceHandler.GetResourceUrl(settingsCompositeResourceName));

            // Four script files from two assemblies are bundled into one resource, in the order
            // they are added here.
            string settingsCompositeResourceNameJs = ApplicationManager.GetCompositeResourceName("SettingsDialogPage_Js");
            if (GleamTech.Web.ResourceHandler.GetCompositeResource(settingsCompositeResourceNameJs) == null)
            {
                CompositeResource settingsResource = new CompositeResource(settingsCompositeResourceNameJs, null);
                settingsResource.AddResource(FileManager.ResourceAssembly, "Resources.FileManager.js", null);
                settingsResource.AddResource(ApplicationManager.ResourceAssembly, "SettingsDialogPage.js", null);
                settingsResource.AddResource(ApplicationManager.ResourceAssembly, "FileVista.js", null);
                settingsResource.AddResource(ApplicationManager.ResourceAssembly, "Resources.FileVista.js", null);

                GleamTech.Web.ResourceHandler.RegisterCompositeResource(settingsResource);
            }
            IncludeJavaScriptFile(GleamTech.Web.ResourceHandler.GetResourceUrl(settingsCompositeResourceNameJs), false);
        }
        /// <summary>
        /// Validates the posted settings, writes them to storage, and reloads the configuration so
        /// the new values take effect.
        /// </summary>
        protected void ButtonOK_Click(object sender, EventArgs e)
        {
            bool hasError = false;
            string result = String.Empty;
            try
            {
                // In demo mode nothing is saved; the return still passes through finally, which
                // turns this into an "AlertMessage" with the localized notice.
                if (WebConfigurationManager.AppSettings["DemoMode"] == "true")
                {
                    hasError = true;
                    result = Language.GetString("NotAllowedInDemoMode", new object[0]);
                    return;
                }

                // BaseUrl is saved as an empty string unless the checkbox is ticked and the host
                // text is not blank, and an empty value is what PageLoad reads as no stored base
                // URL.
                string baseUrl = String.Empty;
                if (CheckBoxBaseUrl.Checked && TextBoxBaseUrl.Text.Trim() != "")
                {
                    baseUrl = DropDownBaseUrl.SelectedItem.Text + TextBoxBaseUrl.Text;
                }

                // The local logSize first holds the password-age value: anything unparsable or
                // outside 1 to 999 becomes 90, so "0" or "1000" is saved as "90" and "30" stays
                // "30".
                int logSize;
                if (!int.TryParse(FieldMaxPasswordAge.Value, out logSize))
                    logSize = 90;
                else
                {
                    if (logSize > 999 || logSize < 1)
                        logSize = 90;
                }
                maxPasswordAge = logSize.ToString();

                // The same local is reused for the attempt limit, which also allows 1 to 999 but
                // defaults to 5.
                if (!int.TryParse(FieldMaxAttempts.Value, out logSize))
                    logSize = 5;
                else
                {
                    if (logSize > 999 || logSize < 1)
                        logSize = 5;
                }
                maxAttempts = logSize.ToString();

                // A non-empty temporary folder is checked by creating and deleting an empty
                // TempFile.txt inside the resolved physical path.
                string tempFolderPath = TextboxTemporaryFolder.Text.Trim();
                if (tempFolderPath != String.Empty)
                {
                    try
                    {
                        string tempFilePath = Path.Combine(FileManagerFolder.GetPhysicalPath(tempFolderPath), "TempFile.txt");
                        using (FileStream sw = File.Create(tempFilePath))
                        { }
                        File.Delete(tempFilePath);
                    }
                    catch
                    {
                        // Any failure while resolving the path or writing the file is turned into
                        // the localized "TemporaryFolderNotValid" message, which the outer catch
                        // shows as an alert.
                        throw new ApplicationException(Language.GetString("TemporaryFolderNotValid", new object[0]));
                    }
                }

                // Rebuilds the flag combination from the checkboxes, the reverse of the decoding
                // in PageLoad; with no boxes ticked it stays 0.
                EventTypes eventFilter = 0;
                if (CheckBox0.Checked)
                    eventFilter |= EventTypes.Login;
                if (CheckBox1.Checked)
                    eventFilter |= EventTypes.Logout;
                if (CheckBox2.Checked)
                    eventFilter |= EventTypes.Failure;
                if (CheckBox3.Checked)
                    eventFilter |= EventTypes.Browse;
                if (CheckBox4.Checked)
                    eventFilter |= EventTypes.Create;
                if (CheckBox5.Checked)
                    eventFilter |= EventTypes.Delete;
                if (CheckBox6.Checked)
                    eventFilter |= EventTypes.Rename;
                if (CheckBox7.Checked)
                    eventFilter |= EventTypes.Copy;
                if (CheckBox8.Checked)
                    eventFilter |= EventTypes.Move;
                if (CheckBox9.Checked)
                    eventFilter |= EventTypes.Compress;
                if (CheckBox10.Checked)
                    eventFilter |= EventTypes.Extract;
                if (CheckBox11.Checked)
                    eventFilter |= EventTypes.Upload;
                if (CheckBox12.Checked)
                    eventFilter |= EventTypes.Download;
                if (CheckBox13.Checked)
                    eventFilter |= EventTypes.DirectLink;

                // FieldLogSize is parsed into the local logClearDays; unparsable values or values
                // under 100 become 1000, and there is no upper limit, so "50" is saved as 1000 and
                // "5000" as 5000.
                int logClearDays;
                if (!int.TryParse(FieldLogSize.Value, out logClearDays))
                    logClearDays = 1000;
                else
                {
                    if (logClearDays < 100)
                        logClearDays = 1000;
                }
                // this.logSize is the field, as opposed to the local used for the password-age and
                // attempt values above.
                this.logSize = logClearDays.ToString();

                // The log-clear interval allows 1 to 365 and defaults to 7, so "400" is saved as
                // "7".
                if (!int.TryParse(FieldLogClearDays.Value, out logClearDays))
                    logClearDays = 7;
                else
                {
                    if (logClearDays > 365 || logClearDays < 1)
                        logClearDays = 7;
                }
                this.logClearDays = logClearDays.ToString();

                // The keys here are the same names PageLoad reads from
                // ApplicationManager.Configuration, so a renamed key would stop that value showing
                // in the dialog.
                Dictionary<string, string> settings = new Dictionary<string, string>();
                settings.Add("Culture", this.DropDownListCultures.SelectedValue);
                settings.Add("MaxPasswordAge", maxPasswordAge);
                settings.Add("MaxAttempts", maxAttempts);
                settings.Add("UploadMethod", this.DropDownUploadMethod.SelectedValue);
                settings.Add("ShowFileExtensions", (this.CheckBoxShowFileExtensions.Checked ? "true" : "false"));
                settings.Add("ShowSystemTypeDescriptions", (this.CheckBoxShowSystemTypeDescriptions.Checked ? "true" : "false"));
                settings.Add("ShowHiddenFilesAndFolders", (this.CheckBoxShowHiddenFilesAndFolders.Checked ? "true" : "false"));
                settings.Add("ShowSystemFilesAndFolders", (this.CheckBoxShowSystemFilesAndFolders.Checked ? "true" : "false"));
                settings.Add("MaxZipFileSize", this.TextBoxMaxZipFileSize.Text);
                settings.Add("MaxZipFileSizeUnit", this.DropDownMaxZipFileSize.SelectedValue);
                settings.Add("TemporaryFolder", tempFolderPath);
                settings.Add("SendEmailNotifications", (this.CheckBoxSendEmailNotifications.Checked ? "true" : "false"));
                settings.Add("FromEmailAddress", this.TextboxFromEmailAddress.Text);
                settings.Add("SmtpServer", this.TextboxSmtpServer.Text);
                settings.Add("SmtpServerPort", this.TextboxSmtpServerPort.Text);
                settings.Add("SmtpAuthentication", this.DropDownSmtpAuthentication.SelectedValue);
                settings.Add("SmtpUserName", this.TextboxSmtpUserName.Text);
                settings.Add("SmtpPassword", this.TextboxSmtpPassword.Text);
                settings.Add("SmtpUseSsl", (this.CheckBoxSmtpUseSsl.Checked ? "true" : "false"));
                settings.Add("EventTypeFilterLog", ((int)eventFilter).ToString());
                settings.Add("LogSize", this.logSize);
                settings.Add("LogClearDays", this.logClearDays);
                settings.Add("BaseUrl", baseUrl);

                // The whole set is passed in one call; if the call throws, the configuration is
                // not reloaded and the error is shown as an alert.
                ApplicationManager.DataManager.UpdateConfiguration(settings);

                // Reloads only after the write, so ApplicationManager.Configuration holds the
                // values just saved.
                ApplicationManager.LoadConfiguration();
            }
            catch (Exception ex)
            {
                hasError = true;
                result = ex.Message;
            }
            finally
            {
                ClientMessage.Value = result;
                if (!hasError)
                    OnLoadCommand.Value = "DialogOK";
                else
                    OnLoadCommand.Value = "AlertMessage";
            }
        }

        /// <summary>
        /// Deletes all logged events and then calls LoadLogSize, after the log has been cleared.
        /// </summary>
        protected void ButtonClearLog_Click(object sender, EventArgs e)
        {
            bool hasError = false;
            string result = String.Empty;
            try
            {
                // Demo mode blocks the deletion; finally still runs, so the notice appears as an
                // alert.
                if (WebConfigurationManager.AppSettings["DemoMode"] == "true")
                {
                    hasError = true;
                    result = Language.GetString("NotAllowedInDemoMode", new object[0]);
                    return;
                }

                ApplicationManager.DataManager.DeleteEvents();
                ApplicationManager.LoadLogSize();
            }
            catch (Exception ex)
            {
                hasError = true;
                result = ex.Message;
            }
            finally
            {
                // Success leaves OnLoadCommand empty, as PageLoad set it, so the client gets no
                // command; only failures raise an alert.
                ClientMessage.Value = result;
                if (hasError)
                    OnLoadCommand.Value = "AlertMessage";
            }
        }

        /// <summary>
        /// Sends a test email using the values in the form, not the saved settings, and always
        /// reports the outcome as an alert.
        /// </summary>
        protected void ButtonTestSmtp_Click(object sender, EventArgs e)
        {
            bool hasError = false;
            string result = String.Empty;
            try
            {
                // With a delivery method other than Network, the form's server, port, credentials
                // and SSL values are skipped and the message goes out through the configured
                // method.
                SmtpClient smtpClient = new SmtpClient();
                if (smtpClient.DeliveryMethod == SmtpDeliveryMethod.Network)
                {
                    try
                    {
                        // A failure while assigning the host is wrapped under the message
                        // "SmtpServerNotValid", with the original exception kept as the inner
                        // exception for the report below.
                        smtpClient.Host = this.TextboxSmtpServer.Text.Trim();
                    }
                    catch (Exception unUsed)
                    {
                        throw new ApplicationException("SmtpServerNotValid", unUsed);
                    }
                    try
                    {
                        // TryParse leaves port at 0 when the text is not a number, so a bad port
                        // reaches the Port setter and fails there.
                        int port;
                        Int32.TryParse(this.TextboxSmtpServerPort.Text, out port);
                        smtpClient.Port = port;
                    }
                    catch (Exception ex)
                    {
                        // A SecurityException from the Port setter is replaced with a
                        // "SmtpDeliveryFromIISManager" exception before being wrapped as the inner
                        // exception.
                        if (ex is System.Security.SecurityException)
                            ex = new ApplicationException("SmtpDeliveryFromIISManager");
                        throw new ApplicationException("SmtpServerPortNotValid", ex);
                    }
                    // Anonymous clears credentials, Integrated uses the default credentials of the
                    // running process, and UserNameAndPassword builds credentials from the two
                    // textboxes; any other value leaves the client's defaults in place.
                    switch (this.DropDownSmtpAuthentication.SelectedValue)
                    {
                        case "Anonymous":
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = null;
                            break;
                        case "Integrated":
                            smtpClient.UseDefaultCredentials = true;
                            break;
                        case "UserNameAndPassword":
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = new System.Net.NetworkCredential(this.TextboxSmtpUserName.Text, this.TextboxSmtpPassword.Text);
                            break;
                    }
                    smtpClient.EnableSsl = this.CheckBoxSmtpUseSsl.Checked;
                }

                // The test message is both sent from and addressed to the From address entered in
                // the form.
                smtpClient.Send(TextboxFromEmailAddress.Text, TextboxFromEmailAddress.Text, ApplicationManager.Name + " - SmtpTest", "SmtpTestMessage");
                result = "SmtpTestComplete";
                // Appending the delivery method shows whether the message went over the network or
                // through another configured method.
                result += "\r\nSmtpClient.DeliveryMethod = " + smtpClient.DeliveryMethod.ToString();
            }
            catch (Exception ex)
            {
                hasError = true;
                result = ex.Message;
                if (ex.InnerException != null)
                {
                    result += "\r\n" + ex.InnerException.Message;
                }
            }
            finally
            {
                // Errors are prefixed with "SmtpTestError" so the client can tell them apart from
                // the success text.
                if (hasError)
                {
                    ClientMessage.Value = "SmtpTestError" + result;
                }
                else
                {
                    ClientMessage.Value = result;
                }
                // Unlike the other handlers, the result is always shown as an alert, whether the
                // test succeeded or failed.
                OnLoadCommand.Value = "AlertMessage";
            }
        }
    }
}
