/*
 * Renders an administrator-only settings dialog. On the first load it copies the stored
 * application settings into form controls and hidden fields, and on each postback a button handler
 * reads them back. PageLoad runs before any click handler: it resets OnLoadCommand to empty and
 * rebuilds the hidden numeric copies and the localized event names for the markup. ButtonOK_Click
 * validates and clamps the input, writes it through UpdateSettings and reloads the settings;
 * ButtonClearLog_Click empties the event log; ButtonTestSmtp_Click sends a test mail using the
 * unsaved email fields. Each handler reports its outcome through the ClientMessage and
 * OnLoadCommand hidden fields, which travel back to the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;
using System.Security.Cryptography;
using GleamTech.Util;
using GleamTech.Web;
using GleamTech.Web.UI;
using GleamTech.Globalization;
using GleamTech.IO;
using GleamTech.AspNet;

namespace GleamTech.FileVista.Web
{
/// <summary>
/// The protected control fields below are bound by ASP.NET to the server controls with the same
/// IDs, and PageLoad and PagePreRender are the lifecycle hooks that DialogPage exposes.
/// </summary>
public class SettingsDialogPage : DialogPage
{
    /// <summary>
    /// Callback handed to EnumUtil.Serialize for EventSetTypes. The enum value is ignored: the key
    /// is the member name, and the label is looked up under the FileVista.EventSet. prefix.
    /// Dictionary.Add throws on a duplicate key, so EventSetNames must be freshly created before
    /// each Serialize call, as PageLoad does.
    /// </summary>
    private void AddEventSetName(string enumName, EventSetTypes enumValue) { EventSetNames.Add(enumName, Language.GetEntry("FileVista.EventSet."+enumName)); }
    /// <summary>
    /// Works like AddEventSetName for EventTypes, using the FileVista.Event. prefix and filling
    /// EventNames.
    /// </summary>
    private void AddEventName(string enumName, EventTypes enumValue) { EventNames.Add(enumName, Language.GetEntry("FileVista.Event."+enumName)); }
    /// <summary>
    /// Returns fallback when value is not an integer or lies outside min..max inclusive. For
    /// example, ParseInRange("1500", 1, 999, 90) gives 90 and ParseInRange("30", 1, 999, 90) gives
    /// 30; a null or empty string also gives 90, because TryParse fails.
    /// </summary>
    private static int ParseInRange(string value, int min, int max, int fallback)
    {
        int val;
        return (!Int32.TryParse(value, out val) || val > max || val < min) ? fallback : val;
    }

    
    /// <summary>
    /// String copies of the hidden numeric fields for the markup. They are refreshed on every load,
    /// and ButtonOK_Click overwrites them with the clamped values it actually saves.
    /// </summary>
    protected string logSize;
    protected string logClearDays;
    protected string maxPasswordAge;
    protected string maxAttempts;
    protected string maxPublicLinkAge;
    protected string maxPublicLinkHits;
    /// <summary>
    /// JSON built by EnumUtil.Serialize for the two event enums; it is rebuilt on every request,
    /// postbacks included.
    /// </summary>
    protected string EventSetsJsonObject;
    protected string EventsJsonObject;
    /// <summary>
    /// Map from enum member name to localized label, filled through the Add...Name callbacks during
    /// serialization.
    /// </summary>
    protected Dictionary<string, string> EventSetNames;
    protected Dictionary<string, string> EventNames;

    /// <summary>
    /// Bundles assembled once in the static constructor; PagePreRender turns them into URLs on each
    /// request.
    /// </summary>
    internal static ResourceBundle Css;
    internal static ResourceBundle Js;

    protected HtmlForm form1;
    /// <summary>
    /// ClientMessage carries text for the browser, and OnLoadCommand holds the action to take after
    /// the postback: empty, "Message" or "Close" as set in this class. ConfirmMessage holds the
    /// localized prompt shown before clearing the log.
    /// </summary>
    protected HiddenField ClientMessage;
    protected HiddenField OnLoadCommand;
    protected HiddenField ConfirmMessage;
    /// <summary>
    /// These hidden fields round-trip the numeric settings between requests. Their raw posted text
    /// is checked and clamped only in ButtonOK_Click.
    /// </summary>
    protected HiddenField FieldLogSize;
    protected HiddenField FieldLogClearDays;
    protected HiddenField FieldMaxPasswordAge;
    protected HiddenField FieldMaxAttempts;
    protected HiddenField FieldMaxPublicLinkAge;
    protected HiddenField FieldMaxPublicLinkHits;
    /// <summary>
    /// Set to "0" only on the first load, so on later requests the posted value keeps whichever tab
    /// was selected.
    /// </summary>
    protected HiddenField ActiveTab;
    protected HiddenField TextGeneral;
    protected HiddenField TextFolderBrowsing;
    protected HiddenField TextLogging;
    protected HiddenField TextEmail;
    protected HiddenField ResourceBasePath;
    /// <summary>
    /// Holds the LogEvents flags as a decimal integer string, which ButtonOK_Click reads back with
    /// Int32.Parse.
    /// </summary>
    protected HiddenField SelectedEventTypes;
    /// <summary>
    /// Text form of the UploadMethodList, written with ToString on the first load and read back
    /// with UploadMethodList.Parse on save. The save takes its value from this field, not from the
    /// entries in ListBoxUploadMethod.
    /// </summary>
    protected HiddenField UploadMethods;
    protected TextBox ApplicationTitleTextBox;
    protected DropDownList DisplayLanguagesDropDownList;
    protected DropDownList FormatLanguagesDropDownList;
    protected CheckBox CheckBoxBaseUrl;
    protected DropDownList DropDownBaseUrl;
    protected TextBox TextBoxBaseUrl;
    protected CheckBox CheckBoxShowFileExtensions;
    protected CheckBox CheckBoxShowSystemTypeDescriptions;
    protected CheckBox CheckBoxShowHiddenFilesAndFolders;
    protected CheckBox CheckBoxShowSystemFilesAndFolders;
    protected CheckBox CheckBoxDownloadOnDoubleClick;
    protected CheckBox CheckBoxCheckboxSelectionEnabled;
    protected DropDownList DropDownViewLayout;
    protected TextBox TextboxExcludedExtensionsForPreview;
    protected TextBox TextboxTemporaryFilesLocation;
    protected TextBox TextBoxMaxSizeToCompress;
    protected DropDownList DropDownMaxSizeToCompress;
    protected TextBox TextBoxDownloadWithChunkedTransferThreshold;
    protected DropDownList DropDownDownloadWithChunkedTransferThreshold;
    protected ListBox ListBoxUploadMethod;
    protected Button ButtonClearLog;
    protected CheckBox CheckBoxSendEmailNotifications;
    protected TextBox TextboxFromEmailAddress;
    protected DropDownList DropDownEmailDeliveryMethod;
    protected TextBox TextboxSmtpServer;
    protected TextBox TextboxSmtpServerPort;
    protected DropDownList DropDownSmtpAuthentication;
    protected TextBox TextboxSmtpUserName;
    protected TextBox TextboxSmtpPassword;
    protected CheckBox CheckBoxSmtpUseSsl;
    protected TextBox TextboxPickupDirectoryLocation;
    protected Button ButtonTestSmtp;
    protected Button ButtonOK;
    protected Button ButtonCancel;

    /// <summary>
    /// Runs once per application domain, before the class is first used. It combines the page's
    /// embedded style and script resources into two bundles, adding each file in the order listed.
    /// </summary>
    static SettingsDialogPage()
    {
        ResourceBundle cssBundle = new ResourceBundle(FileVistaConfiguration.ResManager("settingsdialog-combined.css"));
        cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\Page.css");
        cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\TabPanel.css");
        Css = cssBundle;

        ResourceBundle jsBundle = new ResourceBundle(FileVistaConfiguration.ResManager("settingsdialog-combined.js"));
        jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Util.js");
        jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\TabPanel.js");
        jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Common.js");
        jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\EventPanel.js");
        jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\SettingsDialog.js");
        Js = jsBundle;
    }

    /// <summary>
    /// Rejects non-administrators, fills the controls on the first request only, then on every
    /// request publishes the hidden numeric values and event-name JSON and clears OnLoadCommand.
    /// </summary>
    protected override void PageLoad(object sender, EventArgs e)
    {
        // Response.End stops the request for anyone outside the Administrator role, so nothing
        // below runs for them; in classic ASP.NET it does this by raising a ThreadAbortException.
        if (!User.IsInRole("Administrator"))
        {
            Response.Write(Language.GetEntry("555"));
            Response.End();
        }

        // Controls are filled from the stored settings only on the first request. On postbacks,
        // view state and posted values are left alone, so the user's edits reach the click
        // handlers intact.
        if (!Page.IsPostBack)
        {
            ResourceBasePath.Value = FileVistaConfiguration.ResourceBasePath;
            
            ButtonOK.Text = Language.GetEntry("551");
            ButtonCancel.Text = Language.GetEntry("552");

            TextGeneral.Value = Language.GetEntry("676");
            TextFolderBrowsing.Value = Language.GetEntry("677");
            TextLogging.Value = Language.GetEntry("678");
            TextEmail.Value = Language.GetEntry("679");

            ApplicationTitleTextBox.Text = ApplicationContext.Settings.ApplicationTitle;
            {
                // Only the culture whose name equals the default language's closest culture is
                // marked selected; when none matches, no item is explicitly selected.
                foreach (CultureInfo displayCulture in ApplicationContext.AvailableDisplayCultures)
                {
                    ListItem item = new ListItem(displayCulture.NativeName, displayCulture.Name);
                if (displayCulture.Name == ApplicationContext.DefaultLanguage.ClosestCulture.Name)
                    item.Selected = true;

                DisplayLanguagesDropDownList.Items.Add(item);
                }
            }
            {
                foreach (CultureInfo formatCulture in CultureManager.SystemFormatCultures)
                {
                    ListItem item = new ListItem(formatCulture.NativeName, formatCulture.Name);
                if (formatCulture.Name == ApplicationContext.DefaultFormatCulture.Name)
                    item.Selected = true;

                FormatLanguagesDropDownList.Items.Add(item);
                }
            }

            CheckBoxBaseUrl.Text = Language.GetEntry("724") + ":";
            CheckBoxBaseUrl.Attributes["onclick"] = "checkBoxBaseUrlClick(this.checked)";
            string baseUrl = ApplicationContext.Settings.BaseUrl;

            // An empty BaseUrl means none is configured. The box is left unchecked and the scheme
            // and host fields are prefilled from the current request's scheme and authority
            // instead.
            if (baseUrl == String.Empty)
            {
                CheckBoxBaseUrl.Checked = false;
                baseUrl = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                int baseUrlSplit = baseUrl.IndexOf(':') + 3;
                
                // Relies on DropDownBaseUrl already holding an item whose text equals the scheme
                // prefix exactly, because FindByText returns null when nothing matches.
                DropDownBaseUrl.Items.FindByText(baseUrl.Substring(0, baseUrlSplit)).Selected = true;
                TextBoxBaseUrl.Text = baseUrl.Substring(baseUrlSplit, baseUrl.Length - baseUrlSplit);
            }
            else
            {
                CheckBoxBaseUrl.Checked = true;
                          
                // A stored BaseUrl is split the same way as the request URL, so it must contain
                // "://" after its scheme.
                int baseUrlSplit = baseUrl.IndexOf(':') + 3;
                
                DropDownBaseUrl.Items.FindByText(baseUrl.Substring(0, baseUrlSplit)).Selected = true;
                TextBoxBaseUrl.Text = baseUrl.Substring(baseUrlSplit, baseUrl.Length - baseUrlSplit);
            }

            // Adds one item per ViewLayout member, using the member name as the value so
            // Enum<ViewLayout>.Parse can read it back on save.
            foreach (string viewLayout in Enum.GetNames(typeof(ViewLayout)))
                DropDownViewLayout.Items.Add(new ListItem(Language.GetEntry("Label.Layout." + viewLayout), viewLayout));
            DropDownViewLayout.SelectedIndex = DropDownViewLayout.Items.IndexOf(DropDownViewLayout.Items.FindByValue(ApplicationContext.Settings.ViewLayout.ToString()));
            
            CheckBoxShowFileExtensions.Text = Language.GetEntry("669");
            CheckBoxShowSystemTypeDescriptions.Text = Language.GetEntry("670");
            CheckBoxShowHiddenFilesAndFolders.Text = Language.GetEntry("671");
            CheckBoxShowSystemFilesAndFolders.Text = Language.GetEntry("672");
            CheckBoxDownloadOnDoubleClick.Text = Language.GetEntry("Label.DownloadOnDoubleClick");
            CheckBoxCheckboxSelectionEnabled.Text = Language.GetEntry("Label.ItemCheckBoxes");
            // The flags enum is stored as its underlying integer, so any combination of event bits
            // fits in one string.
            SelectedEventTypes.Value = ((int) ApplicationContext.Settings.LogEvents).ToString();

            ButtonClearLog.Text = Language.GetEntry("648");
            ConfirmMessage.Value = Language.GetEntry("649");
            
            CheckBoxSendEmailNotifications.Text = Language.GetEntry("681");
            
            DropDownSmtpAuthentication.Items.Add(new ListItem(Language.GetEntry("686"), "Anonymous"));
            DropDownSmtpAuthentication.Items.Add(new ListItem(Language.GetEntry("687"), "Windows"));
            DropDownSmtpAuthentication.Items.Add(new ListItem(Language.GetEntry("688"), "Custom"));
            DropDownSmtpAuthentication.Attributes["onchange"] = "onSmtpAuthenticationChange(this)";
            // Selects by the stored string directly, so SmtpAuthentication must be one of the
            // three values added just above: Anonymous, Windows or Custom.
            DropDownSmtpAuthentication.Items.FindByValue(ApplicationContext.Settings.SmtpAuthentication).Selected = true;

            CheckBoxSmtpUseSsl.Text = Language.GetEntry("689");
            
            ButtonTestSmtp.Text = Language.GetEntry("FileVista.Action.TestEmail");


            // The list box shows each method by name, while the hidden UploadMethods field keeps
            // the whole list in the form that Parse accepts on save.
            UploadMethodList items = ApplicationContext.Settings.UploadMethods;
            UploadMethods.Value = items.ToString();

            foreach (UploadMethod method in items)
                ListBoxUploadMethod.Items.Add(method.ToString());
            ListBoxUploadMethod.Attributes["onchange"] = "onListBoxUploadMethodChange(this)";
            ListBoxUploadMethod.Style.Add("float","left");

            CheckBoxShowFileExtensions.Checked = ApplicationContext.Settings.ShowFileExtensions;
            CheckBoxShowSystemTypeDescriptions.Checked = ApplicationContext.Settings.ShowSystemTypeDescriptions;
            CheckBoxShowHiddenFilesAndFolders.Checked = ApplicationContext.Settings.ShowHiddenFilesAndFolders;
            CheckBoxShowSystemFilesAndFolders.Checked = ApplicationContext.Settings.ShowSystemFilesAndFolders;
            CheckBoxDownloadOnDoubleClick.Checked = ApplicationContext.Settings.DownloadOnDoubleClick;
            CheckBoxCheckboxSelectionEnabled.Checked = ApplicationContext.Settings.CheckboxSelectionEnabled;
            
            // MaxSizeToCompress and the chunked-transfer threshold are optional; when one is null,
            // its text box and unit list keep their markup defaults.
            if (ApplicationContext.Settings.MaxSizeToCompress != null)
            {
                TextBoxMaxSizeToCompress.Text = ApplicationContext.Settings.MaxSizeToCompress.Size.ToString();
                DropDownMaxSizeToCompress.Items.FindByValue(ApplicationContext.Settings.MaxSizeToCompress.Unit.ToString()).Selected = true;
            }
            
            if (ApplicationContext.Settings.DownloadWithChunkedTransferThreshold != null)
            {
                TextBoxDownloadWithChunkedTransferThreshold.Text = ApplicationContext.Settings.DownloadWithChunkedTransferThreshold.Size.ToString();
                DropDownDownloadWithChunkedTransferThreshold.Items.FindByValue(ApplicationContext.Settings.DownloadWithChunkedTransferThreshold.Unit.ToString()).Selected = true;
            }

            TextboxTemporaryFilesLocation.Text = ApplicationContext.Settings.TemporaryFilesLocation;
            TextboxExcludedExtensionsForPreview.Text = ApplicationContext.Settings.ExcludedExtensionsForPreview;
            CheckBoxSendEmailNotifications.Checked = ApplicationContext.Settings.SendEmailNotifications;
            TextboxFromEmailAddress.Text = ApplicationContext.Settings.FromEmailAddress;

            DropDownEmailDeliveryMethod.Items.Add(new ListItem(Language.GetEntry("FileVista.Label.SmtpServer"), "SmtpServer"));
            DropDownEmailDeliveryMethod.Items.Add(new ListItem(Language.GetEntry("FileVista.Label.SpecifiedPickupDirectory"),
                "SpecifiedPickupDirectory"));
            DropDownEmailDeliveryMethod.Items.Add(new ListItem(Language.GetEntry("FileVista.Label.PickupDirectoryFromIis"), "PickupDirectoryFromIis"));

            DropDownEmailDeliveryMethod.Attributes["onchange"] = "onEmailDeliveryChange(this)";

            // As with SMTP authentication, the stored delivery method must equal one of the three
            // values added above.
            DropDownEmailDeliveryMethod.Items.FindByValue(ApplicationContext.Settings.EmailDeliveryMethod).Selected = true;

            TextboxSmtpServer.Text = ApplicationContext.Settings.SmtpHost;
            TextboxSmtpServerPort.Text = ApplicationContext.Settings.SmtpPort.ToString();
            TextboxSmtpUserName.Text = ApplicationContext.Settings.SmtpUserName;
            TextboxSmtpPassword.Text = ApplicationContext.Settings.SmtpPassword;
            CheckBoxSmtpUseSsl.Checked = ApplicationContext.Settings.SmtpUseSsl;
            
            TextboxPickupDirectoryLocation.Text = ApplicationContext.Settings.EmailPickupLocation;

            ActiveTab.Value = "0";
            
            // Numeric settings go into hidden fields rather than visible inputs; the copies made
            // after this block expose them to the markup.
            FieldLogSize.Value = ApplicationContext.Settings.LogSize.ToString();
            FieldLogClearDays.Value = ApplicationContext.Settings.LogClearDays.ToString();
            FieldMaxPasswordAge.Value = ApplicationContext.Settings.MaximumPasswordAge.ToString();
            FieldMaxAttempts.Value = ApplicationContext.Settings.MaximumInvalidLoginAttempts.ToString();
            FieldMaxPublicLinkAge.Value = ApplicationContext.Settings.MaximumPublicLinkAge.ToString();
            FieldMaxPublicLinkHits.Value = ApplicationContext.Settings.MaximumPublicLinkHits.ToString();
            
        }

        // Runs on every request. On a successful save, ButtonOK_Click later replaces these strings
        // with the clamped values.
        logSize = FieldLogSize.Value;
        logClearDays = FieldLogClearDays.Value;
        maxPasswordAge = FieldMaxPasswordAge.Value;
        maxAttempts = FieldMaxAttempts.Value;
        maxPublicLinkAge = FieldMaxPublicLinkAge.Value;
        maxPublicLinkHits = FieldMaxPublicLinkHits.Value;

        // A new dictionary is created on each request because the callbacks use Add, which rejects
        // a key that is already present.
        EventSetNames = new Dictionary<string, string>();
        EventSetsJsonObject = EnumUtil.Serialize<EventSetTypes>(AddEventSetName);

        EventNames = new Dictionary<string, string>();
        EventsJsonObject = EnumUtil.Serialize<EventTypes>(AddEventName);

        // Cleared here because click handlers run after Load in the page lifecycle. A handler that
        // sets no command therefore leaves it empty, as ButtonClearLog_Click does on success.
        OnLoadCommand.Value = "";
    }

    /// <summary>
    /// Adds the bundle URLs to the page late in the lifecycle, after any click handler has run.
    /// </summary>
    protected override void PagePreRender(object sender, EventArgs e)
    {
        IncludeCssFile(ResourceManager.GetUrl(SettingsDialogPage.Css));
        IncludeJsFile(ResourceManager.GetUrl(SettingsDialogPage.Js));
    }

    /// <summary>
    /// Checks and clamps the posted values, saves them as one batch and reloads the settings. Any
    /// exception aborts the save and becomes the message shown to the user.
    /// </summary>
    protected void ButtonOK_Click(object sender, EventArgs e)
    {
        bool showMessage = false;
        string message = string.Empty;

        try
        {
            // In demo mode nothing is saved, and a localized notice is shown instead.
            if (FileVistaConfiguration.Current.DemoMode.Enabled)
            {
                showMessage = true;
                message = Language.GetEntry("640");
            }
            else
            {
                // A blank or whitespace-only title aborts the save; the thrown exception's message
                // reaches the user through the catch below.
                if (String.IsNullOrWhiteSpace(ApplicationTitleTextBox.Text))
                    throw ExceptionUtil.ParameterEmptyString("ApplicationTitle");
                  
                string baseUrl = string.Empty;
                // A base URL is saved only when the box is checked and the host text is non-blank.
                // Otherwise the empty string is saved, which PageLoad treats as not configured.
                if (CheckBoxBaseUrl.Checked && TextBoxBaseUrl.Text.Trim() != "")
                {
                    baseUrl = DropDownBaseUrl.SelectedItem.Text + TextBoxBaseUrl.Text;
                }

                // Out-of-range or unparsable values fall back silently instead of failing:
                // password age must be 1..999 and falls back to 90, and login attempts must be
                // 1..999 and fall back to 5.
                int maximumPasswordAge = ParseInRange(FieldMaxPasswordAge.Value, 1, 999, 90);
                maxPasswordAge = maximumPasswordAge.ToString();

                int maximumLoginAttempts = ParseInRange(FieldMaxAttempts.Value, 1, 999, 5);
                maxAttempts = maximumLoginAttempts.ToString();

                // The public link limits accept 0..999, and anything else falls back to 0.
                int maximumPublicLinkAge = ParseInRange(FieldMaxPublicLinkAge.Value, 0, 999, 0);
                maxPublicLinkAge = maximumPublicLinkAge.ToString();

                int maximumPublicLinkHits = ParseInRange(FieldMaxPublicLinkHits.Value, 0, 999, 0);
                maxPublicLinkHits = maximumPublicLinkHits.ToString();

                // An empty location skips the write check and is saved as empty.
                string temporaryFilesLocation = TextboxTemporaryFilesLocation.Text.Trim();
                if (temporaryFilesLocation != string.Empty)
                {
                    try
                    {
                        // Proves the folder is writable by creating and deleting an empty file.tmp
                        // under the resolved physical path. An existing file of that name would be
                        // truncated and then removed.
                        string tempFilePath = (string)Hosting.ResolvePhysicalPath((ForwardSlashPath)temporaryFilesLocation).Append("file.tmp");
                        System.IO.File.Create(tempFilePath).Close();
                        System.IO.File.Delete(tempFilePath);
                    }
                    catch
                    {
                        // Any failure, path resolution included, becomes one localized
                        // ApplicationException, which the outer catch turns into the message
                        // shown.
                        throw new ApplicationException(Language.GetEntry("680"));
                    }
                }

                int logSizeValue;
                // Log size has only a lower bound: non-numbers and values under 100 become 1000,
                // so 50 becomes 1000 while 500000 is kept.
                if (!Int32.TryParse(FieldLogSize.Value, out logSizeValue))
                    logSizeValue = 1000;
                else if (logSizeValue < 100)
                    logSizeValue = 1000;
                
                logSize = logSizeValue.ToString(CultureInfo.InvariantCulture);

                int logClearDaysValue;
                // Log retention must be 1..365 days; 0 or 400 becomes 7.
                if (!Int32.TryParse(FieldLogClearDays.Value, out logClearDaysValue))
                    logClearDaysValue = 7;
                else if (logClearDaysValue > 365 || logClearDaysValue < 1)
                    logClearDaysValue = 7;

                logClearDays = logClearDaysValue.ToString(CultureInfo.InvariantCulture);

                ByteSizeValue maxSizeToCompress = default(ByteSizeValue);
                // The number text and the unit value are concatenated before parsing. The return
                // value is not checked, so whatever TryParse leaves in the out variable is what
                // gets saved.
                ByteSizeValue.TryParse(TextBoxMaxSizeToCompress.Text + DropDownMaxSizeToCompress.SelectedValue,
                    out maxSizeToCompress);

                ByteSizeValue downloadWithChunkedTransferThreshold = default(ByteSizeValue);
                ByteSizeValue.TryParse(TextBoxDownloadWithChunkedTransferThreshold.Text + DropDownDownloadWithChunkedTransferThreshold.SelectedValue,
                    out downloadWithChunkedTransferThreshold);

                // Builds a Settings object from the controls and passes ToSettingModels the
                // selectors of the properties to store. A property set above but missing from the
                // selector list would not be saved. Int32.Parse on the event flags or the SMTP
                // port throws on non-numeric text, which aborts the whole save and is reported by
                // the catch.
                ApplicationContext.DataContext.UpdateSettings(new Settings
                {
                    ApplicationTitle = ApplicationTitleTextBox.Text,

                    DisplayCulture = DisplayLanguagesDropDownList.SelectedValue,
                    FormatCulture = FormatLanguagesDropDownList.SelectedValue,

                    MaximumPasswordAge = maximumPasswordAge,
                    MaximumInvalidLoginAttempts = maximumLoginAttempts,

                    BaseUrl = baseUrl,

                    UploadMethods = UploadMethodList.Parse(UploadMethods.Value),
                    ShowFileExtensions = CheckBoxShowFileExtensions.Checked,
                    ShowSystemTypeDescriptions = CheckBoxShowSystemTypeDescriptions.Checked,
                    ShowHiddenFilesAndFolders = CheckBoxShowHiddenFilesAndFolders.Checked,
                    ShowSystemFilesAndFolders = CheckBoxShowSystemFilesAndFolders.Checked,
                    DownloadOnDoubleClick = CheckBoxDownloadOnDoubleClick.Checked,
                    CheckboxSelectionEnabled = CheckBoxCheckboxSelectionEnabled.Checked,
                    MaxSizeToCompress = maxSizeToCompress,
                    DownloadWithChunkedTransferThreshold = downloadWithChunkedTransferThreshold,

                    TemporaryFilesLocation = temporaryFilesLocation,

                    LogEvents = (EventTypes) Int32.Parse(SelectedEventTypes.Value),
                    LogSize = logSizeValue,
                    LogClearDays = logClearDaysValue,
                    
                    SendEmailNotifications = CheckBoxSendEmailNotifications.Checked,
                    FromEmailAddress = TextboxFromEmailAddress.Text,
                    EmailDeliveryMethod = DropDownEmailDeliveryMethod.SelectedValue,
                    SmtpHost = TextboxSmtpServer.Text,
                    SmtpPort = Int32.Parse(TextboxSmtpServerPort.Text),
                    SmtpAuthentication = DropDownSmtpAuthentication.SelectedValue,
                    SmtpUserName = TextboxSmtpUserName.Text,
                    SmtpPassword = TextboxSmtpPassword.Text,
                    SmtpUseSsl = CheckBoxSmtpUseSsl.Checked,
                    EmailPickupLocation = TextboxPickupDirectoryLocation.Text,

                    ViewLayout = Enum<ViewLayout>.Parse(DropDownViewLayout.SelectedValue),
                    ExcludedExtensionsForPreview = TextboxExcludedExtensionsForPreview.Text,
                    MaximumPublicLinkAge = maximumPublicLinkAge,
                    MaximumPublicLinkHits = maximumPublicLinkHits
                }.ToSettingModels(
                    s => s.ApplicationTitle,

                    s => s.DisplayCulture,
                    s => s.FormatCulture,

                    s => s.MaximumPasswordAge,
                    s => s.MaximumInvalidLoginAttempts,

                    s => s.BaseUrl,

                    s => s.UploadMethods,
                    s => s.ShowFileExtensions,
                    s => s.ShowSystemTypeDescriptions,
                    s => s.ShowHiddenFilesAndFolders,
                    s => s.ShowSystemFilesAndFolders,
                    s => s.DownloadOnDoubleClick,
                    s => s.MaxSizeToCompress,
                    s => s.DownloadWithChunkedTransferThreshold,
                    s => s.CheckboxSelectionEnabled,
                    
                    s => s.TemporaryFilesLocation,

                    s => s.LogEvents,
                    s => s.LogSize,
                    s => s.LogClearDays,

                    s => s.SendEmailNotifications,
                    s => s.FromEmailAddress,
                    s => s.EmailDeliveryMethod,
                    s => s.SmtpHost,
                    s => s.SmtpPort,
                    s => s.SmtpAuthentication,
                    s => s.SmtpUserName,
                    s => s.SmtpPassword,
                    s => s.SmtpUseSsl,
                    s => s.EmailPickupLocation,

                    s => s.ViewLayout,
                    s => s.ExcludedExtensionsForPreview,
                    s => s.MaximumPublicLinkAge,
                    s => s.MaximumPublicLinkHits));

                // Reloads the application-wide settings so the values held in memory match what
                // was just written.
                ApplicationContext.LoadSettings();
            }
        }
        catch (Exception ex)
        {
            // Any exception from the steps above, including validation failures, is reported by
            // its message, and nothing after the failing step runs.
            showMessage = true;
            message = ex.Message;
        }
        finally
        {
            // Runs on every path: demo mode and errors ask the browser to show the message, and a
            // clean save asks it to close.
            ClientMessage.Value = message;
            
            if (showMessage)
                OnLoadCommand.Value = "Message";
            else
                OnLoadCommand.Value = "Close";
        }
    }

    /// <summary>
    /// Empties the event log unless demo mode is on, reporting errors through the same hidden
    /// fields as the other handlers.
    /// </summary>
    protected void ButtonClearLog_Click(object sender, EventArgs e)
    {
        bool showMessage = false;
        string message = string.Empty;

        try
        {
            if (FileVistaConfiguration.Current.DemoMode.Enabled)
            {
                showMessage = true;
                message = Language.GetEntry("640");
            }
            else
            {
                // Deletes the logged events, then reloads the log size figure so it reflects the
                // emptied log.
                ApplicationContext.DataContext.DeleteEvents();
                ApplicationContext.LoadLogSize();
            }
        }
        catch (Exception ex)
        {
            showMessage = true;
            message = ex.Message;
        }
        finally
        {
            ClientMessage.Value = message;

            // On success OnLoadCommand keeps the empty value set in PageLoad, so the dialog stays
            // open and shows nothing.
            if (showMessage)
                OnLoadCommand.Value = "Message";
        }
    }

    /// <summary>
    /// Sends a test mail using the email fields as currently entered, without saving them, and
    /// always reports the outcome.
    /// </summary>
    protected void ButtonTestSmtp_Click(object sender, EventArgs e)
    {
        bool showMessage = false;
        string message = string.Empty;

        try
        {
            // Builds a throwaway Settings holding only the delivery fields from the form, so the
            // unsaved values are what gets tested and nothing is stored. Int32.Parse on the port
            // throws on non-numeric text, and the using block disposes the client once the send
            // finishes.
            using (var client = ApplicationContext.CreateCustomSmtpClient(new Settings
            {
                EmailDeliveryMethod = DropDownEmailDeliveryMethod.SelectedValue,
                SmtpHost = TextboxSmtpServer.Text,
                SmtpPort = Int32.Parse(TextboxSmtpServerPort.Text),
                SmtpAuthentication = DropDownSmtpAuthentication.SelectedValue,
                SmtpUserName = TextboxSmtpUserName.Text,
                SmtpPassword = TextboxSmtpPassword.Text,
                SmtpUseSsl = CheckBoxSmtpUseSsl.Checked,
                EmailPickupLocation = TextboxPickupDirectoryLocation.Text
            }))
            {
                // Sends from the From address to itself, so a blank or malformed address fails
                // here and is reported below.
                client.Send(TextboxFromEmailAddress.Text, TextboxFromEmailAddress.Text,
                    FileVistaConfiguration.AssemblyInfo.Product + " SMTP Test Message", "This is a SMTP test message.");

                
                message = "Email test is successful:\n\n";
                message += "A test email is sent to " + TextboxFromEmailAddress.Text;
            }
        }
        catch (Exception ex)
        {
            showMessage = true;
            message = ex.Message;

            // When an inner exception exists, its message is appended after a blank line to give
            // more detail.
            if (ex.InnerException != null)
            {
                message += "\n\n" + ex.InnerException.Message;
            }
        }
        finally
        {
            // showMessage is true only after a failure, which selects the failure prefix. Either
            // way the command is "Message", so the dialog always shows the result.
            if (showMessage)
            {
                ClientMessage.Value = "Email test failed:\n\n" + message;
            }
            else
            {
                ClientMessage.Value = message;
            }

            OnLoadCommand.Value = "Message";
        }
    }
}
}
