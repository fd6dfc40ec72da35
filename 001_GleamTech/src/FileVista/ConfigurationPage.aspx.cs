/*
 * A multi-step setup wizard for the web application that writes its results to both the
 * appSettings.config file and the database. The current step travels between postbacks in the
 * FieldSetupStep hidden field. PageLoad restores that step and prepares the page for it, and
 * ButtonNext_Click moves to the next step. A step's action can fail; it then sets the step back so
 * the same screen shows again with an error in ClientMessage. The three static helpers read and
 * write the XML settings file, and the key "..FileSystempath" records progress: null sends the
 * user to another page, "0" means setup is under way, and "1" means setup has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using GleamTech.Util;
using GleamTech.Web;
using GleamTech.Web.UI;
using ListItem = System.Web.UI.WebControls.ListItem;

namespace GleamTech.FileVista
{
    /// <summary>
    /// Field order matters only in the markup; the page logic relies on the hidden fields and on
    /// setupStep to carry state between requests.
    /// </summary>
    public class ConfigurationPage : BasePage
    {
        private const string ProviderNameForVistaDB = "System.Data.VistaDB";
        private const string ProviderNameForSqlServer = "System.Data.SqlClient";
        /// <summary>
        /// {0} is filled by getConnectionString with the database path, after a leading "~/" has
        /// been replaced by VistaDBFilePathToken.
        /// </summary>
        private const string ConnectionStringForVistaDB = "Data Source={0};  Open Mode=NonexclusiveReadWrite";
        private const string VistaDBFilePath = "~/App_Data/Database/FileVista.vdb4";
        /// <summary>
        /// Regex replacement text, in which '|' is literal, so "~/App_Data/x.vdb4" becomes
        /// "|DataDirectory|App_Data/x.vdb4".
        /// </summary>
        private const string VistaDBFilePathToken = "|DataDirectory|";
        /// <summary>
        /// The Windows-authentication format takes server and catalog; the SQL-authentication
        /// format below also takes the user name and password typed into the text boxes.
        /// </summary>
        private const string ConnectionStringForSqlServer = "Data Source={0}; Initial Catalog={1}; Integrated Security=SSPI;";
        private const string ConnectionStringForSqlAuthentication = "Data Source={0}; Initial Catalog={1}; User Id={2}; Password={3};";
        private const string SqlServerDefault = "(local)";
        private const string SqlDatabaseDefault = "FileVista";
        /// <summary>
        /// Used both when step 2 is first shown and when a failed connection test resets the
        /// provider that was not chosen.
        /// </summary>
        private const bool SqlTrustedDefault = true;

        protected HtmlGenericControl BodyTag;
        protected HtmlForm formSetup;
        /// <summary>
        /// Holds the step number as text across postbacks; PageLoad parses it with int.Parse, so
        /// any non-numeric value throws.
        /// </summary>
        protected HiddenField FieldSetupStep;
        /// <summary>
        /// Left empty until TestConnectionAndSetupDatabase succeeds; at step 3 an empty
        /// FieldConnectionString means "test first", a filled one means "save and continue".
        /// </summary>
        protected HiddenField FieldProvider;
        protected HiddenField FieldConnectionString;
        /// <summary>
        /// Message text shown to the user by the page's client script; it is filled with the
        /// connection log or the install error.
        /// </summary>
        protected HiddenField ClientMessage;
        protected ValidationSummary ValidationSummary1;
        protected Label LabelSetupTitle;
        protected HtmlGenericControl divSetupStep0;
        protected HtmlGenericControl divSetupStep1;
        protected Label LabelAppVersion;
        protected Label LabelAppPath;
        protected Label LabelMachineName;
        protected Label LabelOSVersion;
        protected Label LabelAspNetVersion;
        protected Label LabelIdentity;
        protected Label LabelAppDataPath;
        protected Label LabelPermission;
        protected HtmlGenericControl divSetupStep2;
        protected RadioButton RadioButtonVistaDB;
        protected TextBox TextBoxVistaDBFilePath;
        protected RadioButton RadioButtonSqlServer;
        protected TextBox TextBoxSqlServer;
        protected TextBox TextBoxSqlDatabase;
        protected CheckBox CheckBoxSqlTrusted;
        protected TextBox TextBoxSqlUser;
        protected TextBox TextBoxSqlPassword;
        protected HtmlGenericControl divSetupStep3;
        protected TextBox TextBoxAdministrator;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected TextBox TextBoxPassword;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected TextBox TextBoxPasswordConfirm;
        protected CompareValidator CompareValidator1;
        protected DropDownList DropDownListCultures;
        protected TextBox TextBoxRFName;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected TextBox TextBoxRFPath;
        protected RequiredFieldValidator RequiredFieldValidator5;
        protected HtmlGenericControl divSetupStep4;
        protected Button ButtonNext;
        protected Button ButtonFinish;
        
        /// <summary>
        /// Step being rendered, parsed in PageLoad, then adjusted in ButtonNext_Click and written
        /// back to FieldSetupStep.
        /// </summary>
        protected int setupStep;
        protected string ConfigurationImageUrl;

        /// <summary>
        /// LCID of the request thread's culture, used to preselect the language list at step 3.
        /// </summary>
        private int _currentCultureLCID;
        /// <summary>
        /// In-memory copy of appSettings.config; every change is written back through
        /// SaveAppSettings, which rewrites the whole file from this collection.
        /// </summary>
        private NameValueCollection _appSettings;
        private Type _appType;
        private Version _appVersion;

        /// <summary>
        /// Runs before ButtonNext_Click on every request, so the step set here is the one that the
        /// click handler then increments.
        /// </summary>
        protected override void PageLoad(object sender, EventArgs e)
        {
            _appSettings = LoadAppSettings();
            // With its default endResponse behaviour, Response.Redirect ends the current request,
            // so the rest of the method does not run when the key is missing.
            if (_appSettings["..FileSystempath"] == null)
                Response.Redirect(ResolveNormalizedUrl("~/ConfigurationLocation.aspx"));

            _currentCultureLCID = Thread.CurrentThread.CurrentCulture.LCID;

            _appType = typeof(FileVistaApplication);

            // Takes the first AssemblyInformationalVersionAttribute; if the attribute is absent,
            // indexing throws, and new Version throws if the text is not a dotted numeric version.
            var assemblyInformationalVersionAttributeArray = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            var assemblyInformationalVersionAttribute = (AssemblyInformationalVersionAttribute)assemblyInformationalVersionAttributeArray[0];
            _appVersion = new Version(assemblyInformationalVersionAttribute.InformationalVersion);
            
            // "1" is written only after a successful install, so a finished setup always shows the
            // Welcome step with Next disabled. On a first GET the wizard starts at step 1, and on
            // postbacks the posted step is kept.
            if (_appSettings["..FileSystempath"] == "1")
                FieldSetupStep.Value = "0";
            else if (!IsPostBack)
                FieldSetupStep.Value = "1";

            // Only steps 0 and 1 are prepared here; steps 2–4 are prepared by ButtonNext_Click
            // after it increments this value.
            setupStep = int.Parse(FieldSetupStep.Value);
            switch (setupStep)
            {
                case 0:
                    LabelSetupTitle.Text = "Welcome";
                    ButtonNext.Enabled = false;
                    break;
                case 1:
                    LabelSetupTitle.Text = "Let's Get Ready";
                    LabelAppVersion.Text = _appVersion.ToString();
                    LabelAppPath.Text = HttpRuntime.AppDomainAppVirtualPath;
                    LabelMachineName.Text = Environment.MachineName;
                    LabelOSVersion.Text = Environment.OSVersion.ToString();
                    LabelAspNetVersion.Text = Environment.Version.ToString();
                    LabelIdentity.Text = WindowsIdentity.GetCurrent().Name;
                    LabelAppDataPath.Text = Server.MapPath("~/App_Data");

                    // Writing "0" into the file doubles as the write-permission probe for
                    // App_Data: any exception from SaveAppSettings disables Next, so the wizard
                    // cannot continue without write access.
                    try
                    {
                        if (_appSettings["..FileSystempath"] != null)
                            _appSettings["..FileSystempath"] = "0";
                        else
                            _appSettings.Add("..FileSystempath", "0");

                        SaveAppSettings(_appSettings);

                        LabelPermission.Text = "App_Data directory has write permission";
                        LabelPermission.Style["color"] = "#008000";
                        ButtonNext.Enabled = true;
                    }
                    catch
                    {
                        LabelPermission.Text = "App_Data directory needs write permission";
                        LabelPermission.Style["color"] = "#FF0000";
                        ButtonNext.Enabled = false;
                    }
                    break;
            }

            // Validators are turned off on every request, before postback validation and the click
            // handler run, so earlier steps are not blocked by the empty step-3 fields;
            // ButtonNext_Click turns them back on only when step 3 is rendered.
            RequiredFieldValidator1.Enabled = false;
            RequiredFieldValidator2.Enabled = false;
            CompareValidator1.Enabled = false;
            RequiredFieldValidator4.Enabled = false;
            RequiredFieldValidator5.Enabled = false;
            ButtonFinish.Visible = false;
        }
        
        /// <summary>
        /// Registers the stylesheet, script and image resources and exposes the image URL through
        /// ConfigurationImageUrl for the markup.
        /// </summary>
        protected override void PagePreRender(object sender, EventArgs e)
        {
            //Load resources
            var type = typeof(ConfigurationPage);
            var resourceStore = new ResourceStore("Resources/", type.Assembly, type.Namespace, "00:10:00");
            ResourceHandler.RegisterResourceStore(resourceStore);
            IncludeCssFile(ResourceHandler.GetResourceUrl(resourceStore, "Common.css"));

            // Example: for a store key "abc" the composite key is "abc/ExtendedCssAndScript";
            // AppendTrailingSlash adds the slash only when the key does not already end in one.
            var combineKey = VirtualPathUtility.AppendTrailingSlash(resourceStore.Key) + "ExtendedCssAndScript";
            var compositeResource = ResourceHandler.GetCompositeResource(combineKey);
            // The composite resource is built and registered on the first request only; later
            // requests find it by key and reuse it.
            if (compositeResource == null)
            {
                compositeResource = new CompositeResource(combineKey, null);
                compositeResource.AddResource(resourceStore, "ExtendedTable.css", null);
                compositeResource.AddResource(resourceStore, "Combine/ExtendedTable.js", null);
                ResourceHandler.RegisterCompositeResource(compositeResource);
            }
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(combineKey), false);
            
            ConfigurationImageUrl = ResourceHandler.GetResourceUrl(resourceStore, "ConfigurationImage.png");
        }

        /// <summary>
        /// Each case handles the step being entered (current step + 1). Cases 3 and 4 decrement
        /// setupStep on failure, so the user stays on the same screen and the hidden field keeps
        /// the old step.
        /// </summary>
        protected void ButtonNext_Click(object sender, EventArgs e)
        {
            setupStep++;
            switch (setupStep)
            {
                case 2:
                    LabelSetupTitle.Text = "Database Options";
                    // Step 2 defaults to the embedded VistaDB file; the onclick and onload scripts
                    // call the page's client-side CheckClick to switch the visible input fields.
                    TextBoxVistaDBFilePath.Text = VistaDBFilePath;
                    TextBoxSqlServer.Text = SqlServerDefault;
                    TextBoxSqlDatabase.Text = SqlDatabaseDefault;
                    CheckBoxSqlTrusted.Checked = SqlTrustedDefault;
                    RadioButtonVistaDB.Attributes["onclick"] = "CheckClick('VistaDB');";
                    RadioButtonVistaDB.Checked = true;
                    RadioButtonSqlServer.Attributes["onclick"] = "CheckClick('SqlServer');";
                    CheckBoxSqlTrusted.Attributes["onclick"] = "CheckClick('SqlServer','Trusted');";
                    BodyTag.Attributes["onload"] = "CheckClick('Nothing');";
                    break;
                case 3:
                    // First click from step 2: test the connection and stay on step 2. The test
                    // stores provider and connection string in hidden fields on success, so a
                    // later postback with those fields filled takes the else branch below.
                    if (string.IsNullOrEmpty(FieldConnectionString.Value))
                    {
                        TestConnectionAndSetupDatabase();
                        // Always returns to step 2 here, whether or not the test succeeded; only
                        // the contents of the hidden fields differ.
                        setupStep--;

                        // Resets the inputs of the provider that was not chosen, so those fields
                        // show their defaults when the page is shown again.
                        if (!RadioButtonVistaDB.Checked)
                            TextBoxVistaDBFilePath.Text = VistaDBFilePath;
                        if (!RadioButtonSqlServer.Checked)
                        {
                            TextBoxSqlServer.Text = SqlServerDefault;
                            TextBoxSqlDatabase.Text = SqlDatabaseDefault;
                            CheckBoxSqlTrusted.Checked = SqlTrustedDefault;
                        }
                    }
                    else
                    {
                        // The indexer setter replaces all values under the key; Add would append a
                        // second value, which NameValueCollection would later return comma-joined.
                        if (_appSettings["Provider"] != null)
                            _appSettings["Provider"] = FieldProvider.Value;
                        else
                            _appSettings.Add("Provider", FieldProvider.Value);

                        if (_appSettings["ConnectionString"] != null)
                            _appSettings["ConnectionString"] = FieldConnectionString.Value;
                        else
                            _appSettings.Add("ConnectionString", FieldConnectionString.Value);

                        SaveAppSettings(_appSettings);
                        
                        // Clears the onload script and the message left over from the connection
                        // test, so step 3 starts without the step-2 client behaviour.
                        BodyTag.Attributes["onload"] = "";
                        ClientMessage.Value = "";
                        LabelSetupTitle.Text = "Setup Information I";
                        TextBoxAdministrator.Text = "admin";
                        TextBoxRFName.Text = "FileVista";
                        TextBoxRFPath.Text = "~/";

                        // Builds the language list from the languages that LanguageManager
                        // reports, each matched against every .NET specific culture with the same
                        // two-letter ISO language code.
                        var languageManager = new LanguageManager("Resources/Languages/");
                        languageManager.AddLanguages(_appType.Assembly, _appType.Namespace, "Languages", null, null);
                        var tempSD = new SortedDictionary<string, int>();
                        var dotNetCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

                        foreach (var language in languageManager.LanguageNames)
                        {
                            foreach (var dotNetCulture in dotNetCultures)
                            {
                                // One language can match several specific cultures, and each
                                // matching culture becomes its own entry keyed by its native name.
                                if (dotNetCulture.TwoLetterISOLanguageName == language)
                                {
                                    var nativeName = dotNetCulture.NativeName;
                                    
                                    // When a native name is already taken, the culture name is
                                    // appended, e.g. "Name (xx-YY)", to keep the SortedDictionary
                                    // keys unique; the list therefore comes out sorted by display
                                    // text.
                                    if (tempSD.ContainsKey(nativeName))
                                        nativeName += " (" + dotNetCulture.Name + ")";
                                
                                    tempSD.Add(nativeName, dotNetCulture.LCID);
                                }
                            }
                        }

                        // Each item's value is the culture LCID as a string; this value is later
                        // stored as the "LanguageCode" setting.
                        foreach (var kvp in tempSD)
                        {
                            var listItem = new ListItem(kvp.Key, kvp.Value.ToString());
                            DropDownListCultures.Items.Add(listItem);
                            if (kvp.Value == _currentCultureLCID)
                                listItem.Selected = true;
                        }

                        // Falls back to LCID 1033 when the thread culture is not one of the listed
                        // cultures.
                        if (!tempSD.ContainsValue(_currentCultureLCID))
                            DropDownListCultures.Items.FindByValue("1033").Selected = true;

                        RequiredFieldValidator1.ErrorMessage = "Administrator account is required.";
                        RequiredFieldValidator2.ErrorMessage = "Administrator password is required.";
                        CompareValidator1.ErrorMessage = "Confirm password does not match.";
                        RequiredFieldValidator4.ErrorMessage = "Root folder name is required.";
                        RequiredFieldValidator5.ErrorMessage = "Root folder physical path is required.";

                        // Enabled only while step 3 is rendered; PageLoad disables them again on
                        // the next request.
                        RequiredFieldValidator1.Enabled = true;
                        RequiredFieldValidator2.Enabled = true;
                        CompareValidator1.Enabled = true;
                        RequiredFieldValidator4.Enabled = true;
                        RequiredFieldValidator5.Enabled = true;
                    }
                    break;
                // On failure, InstallProductsAndSetInitialBaseData returns true, which keeps the
                // wizard on step 3; on success it shows the Finish button in place of Next.
                case 4:
                    if (InstallProductsAndSetInitialBaseData())
                        setupStep--;
                    else
                    {
                        LabelSetupTitle.Text = "Setup Information II";
                        ButtonNext.Visible = false;
                        ButtonFinish.Visible = true;
                    }
                    break;
            }

            // Persists the step, including any decrement made above, for the next postback's
            // PageLoad.
            FieldSetupStep.Value = setupStep.ToString();
        }
        
        /// <summary>
        /// Reads every /appSettings/add element into a collection. A repeated key is merged by
        /// NameValueCollection.Add into one comma-joined value, and an element without a key or
        /// value attribute causes a NullReferenceException.
        /// </summary>
        public static NameValueCollection LoadAppSettings()
        {
            var webConfigPath = HttpContext.Current.Server.MapPath("~/Configuration/appSettings.config");
            var returnValue = new NameValueCollection();

            var xmlDocument = new XmlDocument();
            xmlDocument.Load(webConfigPath);
            // Only direct add children of the root appSettings element are read; other elements
            // are ignored.
            foreach (XmlElement xmlElement in xmlDocument.SelectNodes("/appSettings/add"))
                returnValue.Add(xmlElement.Attributes["key"].Value, xmlElement.Attributes["value"].Value);

            return returnValue;
        }

        /// <summary>
        /// Rewrites appSettings.config from scratch with an XML declaration, one root and one add
        /// element per key, so anything in the old file that is not in the collection is lost.
        /// </summary>
        public static void SaveAppSettings(NameValueCollection appSettings)
        {
            var webConfigPath = HttpContext.Current.Server.MapPath("~/Configuration/appSettings.config");
            var xmlDocument = new XmlDocument();
            var xmlNode = xmlDocument.CreateNode(XmlNodeType.XmlDeclaration, null, null);
            xmlDocument.AppendChild(xmlNode);
            var xmlElementRoot = xmlDocument.CreateElement("appSettings");
            xmlDocument.AppendChild(xmlElementRoot);

            // Enumerating a NameValueCollection yields its keys; the indexer then returns each
            // key's values joined by commas.
            foreach(var key in appSettings)
            {
                var xmlElementAdd = xmlDocument.CreateElement("add");
                xmlElementAdd.SetAttribute("key", (string)key);
                xmlElementAdd.SetAttribute("value", appSettings[(string)key]);
                xmlElementRoot.AppendChild(xmlElementAdd);
            }

            // Throws when the file or directory is not writable; PageLoad step 1 relies on this
            // exception to detect missing permissions.
            xmlDocument.Save(webConfigPath);
        }

        /// <summary>
        /// Unlike SaveAppSettings, this edits the existing file in place: keys found are updated,
        /// unknown keys are appended, and all other content is kept.
        /// </summary>
        public static void UpdateAppSettings(NameValueCollection appSettings)
        {
            var webConfigPath = HttpContext.Current.Server.MapPath("~/Configuration/appSettings.config");
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(webConfigPath);
            var xmlNode = xmlDocument.SelectSingleNode("/appSettings");
            foreach (string key in appSettings)
            {
                // The key is placed inside single quotes in the XPath, so a key containing an
                // apostrophe produces an invalid expression.
                var strFormat = string.Format("add[@key='{0}']", key);
                var xmlElement = (XmlElement)xmlNode.SelectSingleNode(strFormat);
                // Only the first add element with that key is updated.
                if (xmlElement != null)
                    xmlElement.SetAttribute("value", appSettings[key]);
                else
                {
                    xmlElement = xmlDocument.CreateElement("add");
                    xmlElement.SetAttribute("key", key);
                    xmlElement.SetAttribute("value", appSettings[key]);
                    xmlNode.AppendChild(xmlElement);
                }
            }
            xmlDocument.Save(webConfigPath);
        }
        
        /// <summary>
        /// Builds the connection string from the radio button that is checked; with neither checked
        /// the result is empty, matching getProviderName's empty result.
        /// </summary>
        private string getConnectionString()
        {
            var connectionString = string.Empty;
            if (RadioButtonVistaDB.Checked)
            {
                var databasePath = TextBoxVistaDBFilePath.Text;
                // Only a leading "~/" is replaced (case-insensitive); other paths are used as
                // typed. Example: "~/App_Data/Database/FileVista.vdb4" gives "Data
                // Source=|DataDirectory|App_Data/Database/FileVista.vdb4;  Open
                // Mode=NonexclusiveReadWrite".
                databasePath = Regex.Replace(databasePath, "^~/", VistaDBFilePathToken, RegexOptions.IgnoreCase);
                connectionString = string.Format(ConnectionStringForVistaDB, databasePath);
            }
            else if (RadioButtonSqlServer.Checked)
            {
                // Trusted uses Windows authentication, and the user and password boxes are
                // ignored; otherwise all four text boxes are formatted into the string.
                if (CheckBoxSqlTrusted.Checked)
                    connectionString = string.Format(ConnectionStringForSqlServer, TextBoxSqlServer.Text, TextBoxSqlDatabase.Text);
                else
                    connectionString = string.Format(ConnectionStringForSqlAuthentication, TextBoxSqlServer.Text, TextBoxSqlDatabase.Text, TextBoxSqlUser.Text, TextBoxSqlPassword.Text);
            }
            return connectionString;
        }

        /// <summary>
        /// Returns the provider invariant name matching the radio button that getConnectionString
        /// used.
        /// </summary>
        private string getProviderName()
        {
            if (RadioButtonVistaDB.Checked)
                return ProviderNameForVistaDB;
            else if (RadioButtonSqlServer.Checked)
                return ProviderNameForSqlServer;
            else
                return string.Empty;
        }

        /// <summary>
        /// Opens a connection and runs a SELECT COUNT query on each of the Version, User, Group and
        /// RootFolder tables, logging each step into serverMessage. The local success flag becomes
        /// true when any step throws, and the finally block below reads true as the failure path.
        /// </summary>
        private void TestConnectionAndSetupDatabase()
        {
            var success = false;
            var serverMessage = string.Empty;
            var connectionString = getConnectionString();
            var providerName = getProviderName();

            // The connection is created before the try blocks, so the outer finally can dispose it
            // even when opening fails.
            var dataManager = new DataManager(providerName, connectionString);
            var connection = dataManager.CreateConnection();
            try
            {
                serverMessage = "Trying to connect and setup database...\n";
                serverMessage += "Opening database connection...\n";
                try
                {
                    try
                    {
                        connection.Open();
                        serverMessage += "Execution successfull...\n";
                        using (var command = connection.CreateCommand())
                        {
                            serverMessage += "Running database script...\n";
                            // Each query has its own catch, so later tables are still checked
                            // after an earlier one fails, and every error is added to the log.
                            try
                            {
                                command.CommandText = "SELECT COUNT(*) FROM [Version]";
                                command.ExecuteNonQuery();
                                serverMessage += "Execution successfull...\n";
                            }
                            catch (Exception err)
                            {
                                success = true;
                                serverMessage += "Error: ";
                                serverMessage += err.Message + "\n";
                            }

                            serverMessage += "Creating User table...\n";
                            try
                            {
                                command.CommandText = "SELECT COUNT(*) FROM [User]";
                                command.ExecuteNonQuery();
                                serverMessage += "Execution successfull...\n";
                            }
                            catch (Exception err)
                            {
                                success = true;
                                serverMessage += "Error: ";
                                serverMessage += err.Message + "\n";
                            }

                            serverMessage += "Creating Group table...\n";
                            try
                            {
                                command.CommandText = "SELECT COUNT(*) FROM [Group]";
                                command.ExecuteNonQuery();
                                serverMessage += "Execution successfull...\n";
                            }
                            catch (Exception err)
                            {
                                success = true;
                                serverMessage += "Error: ";
                                serverMessage += err.Message + "\n";
                            }

                            serverMessage += "Creating RootFolder table...\n";
                            try
                            {
                                command.CommandText = "SELECT COUNT(*) FROM [RootFolder]";
                                command.ExecuteNonQuery();
                                serverMessage += "Execution successfull...\n";
                            }
                            catch (Exception err)
                            {
                                success = true;
                                serverMessage += "Error: ";
                                serverMessage += err.Message + "\n";
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // Reached when Open or CreateCommand throws; none of the table queries run
                        // in that case.
                        success = true;
                        serverMessage += "Error: ";
                        serverMessage += err.Message + "\n";
                    }
                }
                finally
                {
                    string onLoadScript;
                    // success being true means a step threw: the log is shown and the page stays
                    // on step 2 with the hidden fields unchanged, so the next click tests again.
                    if (success)
                    {
                        ClientMessage.Value = serverMessage;
                        onLoadScript = "window.clearInterval(intervalID);";
                    }
                    else
                    {
                        // Only this path fills the hidden fields, which are what make the next
                        // step-3 request save the settings instead of testing again.
                        FieldProvider.Value = providerName;
                        FieldConnectionString.Value = connectionString;

                        serverMessage += "Setup database succeeded.\n";
                        ClientMessage.Value = serverMessage;
                        // Submits the form by element id 'aspnetForm' after 1000 ms, so the page
                        // posts back automatically after a successful test.
                        onLoadScript = "window.setTimeout(function () { document.getElementById('aspnetForm').submit(); }, 1000);";
                    }
                    // Every outcome stops the client-side interval named intervalID before running
                    // the outcome's script.
                    BodyTag.Attributes["onload"] = "window.clearInterval(intervalID); " + onLoadScript;
                }
            }
            finally
            {
                // Runs after the inner finally has written the client message, whatever the
                // outcome.
                if (connection != null)
                    ((IDisposable)connection).Dispose();
            }
        }

        /// <summary>
        /// Creates the administrator user and group, the root folder and the database
        /// configuration, then marks setup finished in appSettings.config. It returns true on
        /// failure (with the message in ClientMessage) and false on success, which is how
        /// ButtonNext_Click case 4 reads it.
        /// </summary>
        private bool InstallProductsAndSetInitialBaseData()
        {
            var returnValue = false;
            var message = string.Empty;
            try
            {
                var rootPath = TextBoxRFPath.Text;
                // App-relative paths starting with "~/" or "~\" are mapped to physical paths for
                // the existence check only; CreateRootFolder below receives the text as typed.
                if (rootPath.StartsWith("~/") || rootPath.StartsWith(@"~\"))
                    rootPath = Server.MapPath(rootPath);

                // The folder must already exist; this method creates no directory itself.
                if (!Directory.Exists(rootPath))
                    throw new ApplicationException("The specified root folder could not be created. Please check the directory path, or disable the permission checks in Web.config file.");

                // Uses the provider and connection string that step 3 saved into _appSettings, not
                // the hidden fields.
                var dataManager = new DataManager(_appSettings["Provider"], _appSettings["ConnectionString"]);

                // Both duplicate checks run before anything is created, so a clash aborts without
                // writing any records.
                if (dataManager.UserOrGroupExists(TextBoxAdministrator.Text))
                    throw new ApplicationException("A user or group with the specified administrator account already exists.");

                if (dataManager.RootFolderExists(TextBoxRFName.Text))
                    throw new ApplicationException("A Root Folder with the specified name already exists.");

                // The new user's id feeds both the group string and the access-control member, so
                // the user must be created first.
                var userId = dataManager.CreateUser(TextBoxAdministrator.Text, "Administrator", "", "<password-change-hash>", TextBoxPassword.Text, true, false, false, false);
                var groupId = dataManager.CreateGroup("Administrators", "", "5-x-x-x-" + userId + "-32544", 0);

                // A single access-control entry keyed by the empty string, giving the
                // administrator account full permissions on the new root folder.
                var entries = new SortedDictionary<string, AccessControl>();
                var accessControl = new AccessControl(0, string.Empty);
                entries.Add(string.Empty, accessControl);
                var accessControlMember = new AccessControlMember(userId, false, FileManagerPermissions.Full, true, 0, QuotaUnit.KB, string.Empty, Notifications.None);
                accessControl.Members.Add(TextBoxAdministrator.Text, accessControlMember);
                var rootFolderId = dataManager.CreateRootFolder(TextBoxRFName.Text, TextBoxRFPath.Text, string.Empty, entries);

                // AppSettings
                var appSettings = new Dictionary<string, string>();
                appSettings.Add("Version", _appVersion.ToString());
                appSettings.Add("FileSystemPath", "");
                appSettings.Add("AdminControlGuardRedirectUrl", "");
                // The encrypted text includes the current UTC date formatted as ddMMyy (day,
                // month, two-digit year).
                appSettings.Add("AdminControlGuardKey", CryptoManager.Encrypt("<ADMIN_CONTROL_GUARD_KEY>@" + DateTime.UtcNow.ToString("ddMMyy"), "<ENCRYPTION_PASSWORD>"));
                appSettings.Add("AdminRootFolderId", rootFolderId.ToString());
                appSettings.Add("LanguageCode", DropDownListCultures.SelectedValue);
                appSettings.Add("LocalizationOption", "All");
                appSettings.Add("EncryptionKey", "");
                appSettings.Add("EncryptionOption", "");
                appSettings.Add("EncryptionMinLength", "32767");
                appSettings.Add("CreateAccessControlOnSharingInitially", "0");
                appSettings.Add("DefaultAccessControlOnSharing", "0");
                appSettings.Add("DefaultSharingPermissions", "0");
                appSettings.Add("DefaultSharable", "0");
                appSettings.Add("DefaultSharableUnit", "");
                appSettings.Add("RegexExpression", "");
                appSettings.Add("RegexMessage", "");
                appSettings.Add("ItemOrder", "16383");
                appSettings.Add("SortDirection", "Ascending");
                appSettings.Add("SortDirectoryFirst", "true");
                appSettings.Add("DesktopMode", "0");
                appSettings.Add("Setting22", "");
                appSettings.Add("Setting23", "Value23");
                appSettings.Add("Setting24", "Value24");
                appSettings.Add("Setting25", "Value25");
                appSettings.Add("Setting26", "");
                appSettings.Add("Setting27", "");
                appSettings.Add("Setting28", "0");
                // If creating the configuration throws for any reason, an update is attempted with
                // the same values; an exception from the update reaches the outer catch.
                try
                {
                    dataManager.CreateConfiguration(appSettings);
                }
                catch
                {
                    dataManager.UpdateConfiguration(appSettings);
                }
            }
            catch (Exception err)
            {
                // Any exception above, including the validation messages thrown earlier, ends up
                // here as a failure with its message shown to the user.
                returnValue = true;
                message = err.Message;
            }
            finally
            {
                // The finally block also runs on success, so the settings file is updated only
                // after every database step has completed.
                if (returnValue)
                {
                    ClientMessage.Value = message;
                    BodyTag.Attributes["onload"] = "window.clearInterval(intervalID);";
                }
                else
                {
                    // Setting "1" makes every later visit to this page show the Welcome step.
                    if (_appSettings["..FileSystempath"] != null)
                        _appSettings["..FileSystempath"] = "1";
                    else
                        _appSettings.Add("..FileSystempath", "1");

                    // A new 64-character key is generated and stored in upper case in the file,
                    // while the database configuration keeps the empty "EncryptionKey" value added
                    // above.
                    var encryptionKey = CryptoManager.CreateKey(64).ToUpperInvariant();
                    if (_appSettings["EncryptionKey"] != null)
                        _appSettings["EncryptionKey"] = encryptionKey;
                    else
                        _appSettings.Add("EncryptionKey", encryptionKey);

                    if (_appSettings["ContentCacheExpiration"] != null)
                        _appSettings["ContentCacheExpiration"] = "0";
                    else
                    {
                        _appSettings.Add("ContentCacheExpiration", "0");
                    }

                    try
                    {
                        // If saving fails, the method reports failure with no new ClientMessage,
                        // so the wizard stays on step 3 even though the database records exist.
                        SaveAppSettings(_appSettings);
                        BodyTag.Attributes["onload"] = "";
                    }
                    catch
                    {
                        returnValue = true;
                    }
                }
            }
            // true = failure, false = success; the caller only moves forward on false.
            return returnValue;
        }
    }
}
