/*
 * Runs a multi-step setup wizard on one web form, carrying the current step between postbacks in a
 * hidden field. PageLoad picks the step (0 when setup isn't allowed, 1 on a first visit) and fills
 * the environment and write-permission report. ButtonNext_Click runs after it and moves the step
 * forward. On the database step, a connection string is built from the chosen option, the schema
 * is created if needed, and a read/insert/update/delete test runs. A client-side confirmation then
 * resubmits the click with the tested settings in hidden fields, and the last two steps collect
 * administrator, language and root folder details and finish the wizard.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.Common;
using System.Text.RegularExpressions;
using GleamTech.AspNet;
using GleamTech.Data;
using GleamTech.Globalization;
using GleamTech.IO;

namespace GleamTech.FileVista.Web
{
    public partial class ConfigurationPage : BasePage
    {
        /// <summary>
        /// Provider name returned for the embedded-file option and passed to DbProvider, whose
        /// ProviderType then selects the VistaDB branch of the schema script.
        /// </summary>
        private const string VistaDbType = "System.Data.VistaDB";
        /// <summary>
        /// Provider name for the SQL Server option; it selects the SQL Server branch in
        /// IsSchemaCreationSucessful.
        /// </summary>
        private const string SqlServerType = "System.Data.SqlClient";
        /// <summary>
        /// {0} receives the database location after GetSelectedConnectionString has rewritten a
        /// leading ~/App_Data/ into the data-directory token.
        /// </summary>
        private const string VistaDbConnectionStringWithParameterFormat = "Data Source={0}; Open Mode=SingleProcessReadWrite";
        /// <summary>
        /// Default shown in the file path box on entering step 2, and restored whenever the VistaDB
        /// option isn't the selected one.
        /// </summary>
        private const string VistaDbDatabaseLocationWithVariable = "~/App_Data/FileVista.vdb6";
        /// <summary>
        /// Replaces a leading ~/App_Data/ so the connection string points at the data directory
        /// rather than an application-relative path.
        /// </summary>
        private const string DataDirectoryVariable = "|DataDirectory|";
        /// <summary>
        /// Windows-authentication form: {0} is the server and {1} the database; the user and
        /// password boxes are not used with it.
        /// </summary>
        private const string SqlServerConnectionStringTrustedFormat = "Data Source={0}; Initial Catalog={1}; Integrated Security=SSPI;";
        /// <summary>
        /// Same as the trusted form plus {2} user id and {3} password, taken as typed from the text
        /// boxes.
        /// </summary>
        private const string SqlServerConnectionStringUntrustedFormat = "Data Source={0}; Initial Catalog={1}; User Id={2}; Password={3};";
        /// <summary>
        /// Server and database defaults, put back on entering step 2 and whenever the SQL Server
        /// option is not the selected one.
        /// </summary>
        private const string SqlServerDefaultServerName = "(local)";
        private const string SqlServerDefaultDatabaseName = "FileVista";
        private const bool IsSqlServerCompactCapable = true;

        /// <summary>
        /// Built once by the static constructor and referenced by URL in PagePreRender on every
        /// request.
        /// </summary>
        internal static ResourceBundle ConfigurationResourceBundle;

        /// <summary>
        /// Current wizard step: 0 setup not allowed, 1 environment check, 2 database choice, 3
        /// final details, 4 finished. PageLoad reads it from FieldSetupStep and ButtonNext_Click
        /// writes it back.
        /// </summary>
        protected int setupStep;
        /// <summary>
        /// Filled in PagePreRender, after all event handlers have run.
        /// </summary>
        protected string ConfigurationImageUrl;

        /// <summary>
        /// Its onload attribute is how server code triggers client scripts: set on entering step 2
        /// and by the schema and connection checks, cleared on entering step 3.
        /// </summary>
        protected HtmlGenericControl BodyTag;
        protected HtmlForm formSetup;
        /// <summary>
        /// The only place the step survives between requests; PageLoad parses it on every request
        /// and ButtonNext_Click stores the new value.
        /// </summary>
        protected HiddenField FieldSetupStep;
        /// <summary>
        /// Set only when TestConnectionString finds no error.
        /// </summary>
        protected HiddenField FieldProvider;
        /// <summary>
        /// Holds the tested connection string; empty means no test has succeeded yet, which is how
        /// ButtonNext_Click tells a test request from the move to step 3. The confirmation script
        /// clears it when the user declines.
        /// </summary>
        protected HiddenField FieldConnectionString;
        /// <summary>
        /// Report text for the client message script, filled by schema creation errors and
        /// connection test results and cleared on entering step 3.
        /// </summary>
        protected HiddenField ClientMessage;
        protected ValidationSummary ValidationSummary1;
        protected Label LabelSetupTitle;
        protected HtmlGenericControl divSetupStep0;
        protected HtmlGenericControl divSetupStep1;
        protected Label LabelAppVersion;
        protected Label LabelAppPath;
        protected Label LabelMachineName;
        protected Label LabelOperatingSystem;
        protected Label LabelFramework;
        protected Label LabelWebFramework;
        protected Label LabelAppDataPath;
        protected Label LabelIdentity;
        protected Label LabelRevertedIdentity;
        protected Label LabelPermission;
        protected HtmlGenericControl divSetupStep2;
        /// <summary>
        /// These two radio buttons decide both provider and connection string; if both were
        /// checked, the VistaDB option is the one used.
        /// </summary>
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
        /// <summary>
        /// The step-3 validators are disabled by PageLoad on every request and enabled only by the
        /// transition into step 3, so step 1 and 2 postbacks are never blocked by the empty step-3
        /// fields.
        /// </summary>
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected TextBox TextBoxPassword;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected TextBox TextBoxPasswordConfirm;
        protected CompareValidator CompareValidator1;
        protected DropDownList DisplayLanguagesDropDownList;
        protected DropDownList FormatLanguagesDropDownList;
        protected TextBox TextBoxRFName;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected TextBox TextBoxRFPath;
        protected RequiredFieldValidator RequiredFieldValidator5;
        protected HtmlGenericControl divSetupStep4;
        protected Button ButtonNext;
        protected Button ButtonFinish;

        /// <summary>
        /// Combines the common and configuration scripts into one resource named
        /// configuration-combined.js; runs once, before the class is first used.
        /// </summary>
        static ConfigurationPage()
        {
            var resourceBundle = new ResourceBundle(FileVistaConfiguration.ResManager("configuration-combined.js"));
            resourceBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js");
            resourceBundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Configuration.js");
            ConfigurationResourceBundle = resourceBundle;
        }

        /// <summary>
        /// Decides the step for this request and prepares the step 0 or 1 content. Steps 2 to 4 are
        /// prepared by ButtonNext_Click, which ASP.NET runs after load, so the validator and button
        /// defaults set at the end here can be overridden there.
        /// </summary>
        protected override void PageLoad(object sender, EventArgs e)
        {
            //if configuration is not required 
            if (!ApplicationContext.IsConfigurationRequired)
            {
                // Only on a first GET: when an update is pending, the browser is sent to the
                // update page. Response.Redirect with one argument ends the request, so the step-0
                // setup below doesn't render.
                if (!IsPostBack && ApplicationContext.IsUpdateRequired)
                {
                    Response.Redirect(FileVistaConfiguration.GetUrl("update.aspx"));
                }
                // Forces step 0 on every request once configuration is done, postbacks included,
                // so a posted step value is overwritten and ButtonNext_Click returns at once.
                FieldSetupStep.Value = "0";
            }
            else if (!IsPostBack)
            {
                // A first visit while configuration is required starts at step 1; on postbacks the
                // value posted in FieldSetupStep is kept.
                FieldSetupStep.Value = "1";
            }

            // A non-numeric posted value makes int.Parse throw a FormatException.
            setupStep = int.Parse(FieldSetupStep.Value);

            // Only steps 0 and 1 get content here; the later steps are filled by ButtonNext_Click.
            switch (setupStep)
            {
                case 0: //configuration not acceptable
                    LabelSetupTitle.Text = "Can not run FileVista Configuration Wizard";
                    // With Next disabled, step 0 is a dead end; ButtonNext_Click also returns
                    // early for it.
                    ButtonNext.Enabled = false;
                    break;
                case 1: //configuration predisposal
                    LabelSetupTitle.Text = "Welcome to the FileVista Configuration Wizard";
                    LabelAppVersion.Text = FileVistaConfiguration.AssemblyInfo.InformationalVersion;
                    LabelAppPath.Text = (string)Hosting.ResolveVirtualPath((ForwardSlashPath)"~", null);
                    LabelMachineName.Text = System.Environment.MachineName;
                    LabelOperatingSystem.Text = Util.EnvironmentEx.OperatingSystem;
                    LabelFramework.Text = Util.EnvironmentEx.Framework;
                    LabelWebFramework.Text = Util.EnvironmentEx.WebFramework;
                    LabelIdentity.Text = Util.EnvironmentEx.CurrentIdentity;
                    // Physical App_Data folder, where the default embedded database location
                    // points.
                    LabelAppDataPath.Text = Server.MapPath("~/App_Data");

                    // Write-access probe on the folder of the default config file: if
                    // TemporaryFolder or its Access scope throws, permission is shown as denied
                    // and Next stays disabled.
                    try
                    {
                        using (new TemporaryFolder(FileVistaConfiguration.DefaultConfigFilePath.Parent()).Access(true))
                        {
                            // Identity read again while the access scope is open, shown beside the
                            // identity read before it.
                            LabelRevertedIdentity.Text = Util.EnvironmentEx.CurrentIdentity;
                        }

                        // Reached only if the access scope opened and closed without an exception.
                        LabelPermission.Text = "Granted";
                        LabelPermission.Style["color"] = "green";
                        ButtonNext.Enabled = true;
                    }
                    catch
                    {
                        LabelPermission.Text = "Denied";
                        LabelPermission.Style["color"] = "red";
                        ButtonNext.Enabled = false;
                    }
                    break;
            }

            // Reset on every request; see the note on the validator fields for why they stay off
            // until step 3.
            RequiredFieldValidator1.Enabled = false;
            RequiredFieldValidator2.Enabled = false;
            CompareValidator1.Enabled = false;
            RequiredFieldValidator4.Enabled = false;
            RequiredFieldValidator5.Enabled = false;
            // Finish appears only after step 4 completes.
            ButtonFinish.Visible = false;
        }

        /// <summary>
        /// Runs after the event handlers, so the stylesheet, combined script and logo are added
        /// whichever step rendered.
        /// </summary>
        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"));
            IncludeJsFile(ResourceManager.GetUrl(ConfigurationResourceBundle, null));

            ConfigurationImageUrl = ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Images\filevista48.png");
        }

        /// <summary>
        /// Advances the wizard by one step and stores the result in FieldSetupStep. A failed or
        /// pending step is undone by decrementing again. Example: a click on step 2 with no tested
        /// connection string raises setupStep to 3, runs the schema and connection checks, then
        /// sets it back to 2.
        /// </summary>
        protected void ButtonNext_Click(object sender, EventArgs e)
        {
            if (setupStep == 0)
                return;

            // The switch sees the step being entered, so case 2 prepares the database page and
            // case 3 handles the click made on it.
            setupStep++;

            switch (setupStep)
            {
                case 2: //database type choice
                    LabelSetupTitle.Text = "Choose a database type and configure connection settings";
                    // Prefills defaults and wires the option controls to client functions; the
                    // body onload script calls chooseRadioButtonDbType after the page loads.
                    TextBoxVistaDBFilePath.Text = VistaDbDatabaseLocationWithVariable;
                    TextBoxSqlServer.Text = SqlServerDefaultServerName;
                    TextBoxSqlDatabase.Text = SqlServerDefaultDatabaseName;
                    CheckBoxSqlTrusted.Checked = true;
                    RadioButtonVistaDB.Attributes["onclick"] = "radioButtonVistaDBClick()";
                    RadioButtonVistaDB.Checked = true;
                    RadioButtonSqlServer.Attributes["onclick"] = "radioButtonSqlServerClick()";
                    CheckBoxSqlTrusted.Attributes["onclick"] = "clickCheckBoxSqlTrusted(this)";
                    BodyTag.Attributes["onload"] = "chooseRadioButtonDbType()";
                    break;
                case 3: //set database type and settings
                    // Empty means this click is a test request: create the schema and test the
                    // connection instead of advancing.
                    if (string.IsNullOrEmpty(FieldConnectionString.Value))
                    {
                        // The connection test runs only when schema creation returned true; both
                        // report to the user through ClientMessage and the body onload script.
                        if (IsSchemaCreationSucessful())
                            TestConnectionString();

                        // Stays on step 2 in every outcome; after a successful test the browser
                        // posts a second Next click that arrives with FieldConnectionString
                        // filled.
                        setupStep -= 1;

                        // The option that wasn't chosen goes back to its defaults, so only the
                        // selected option keeps user input.
                        if (!RadioButtonVistaDB.Checked)
                            TextBoxVistaDBFilePath.Text = VistaDbDatabaseLocationWithVariable;

                        if (!RadioButtonSqlServer.Checked)
                        {
                            TextBoxSqlServer.Text = SqlServerDefaultServerName;
                            TextBoxSqlDatabase.Text = SqlServerDefaultDatabaseName;
                            CheckBoxSqlTrusted.Checked = true;
                        }
                    }
                    else
                    {
                        // Clears the step-2 onload script and message so the confirmation isn't
                        // shown again on the step-3 page.
                        BodyTag.Attributes["onload"] = "";
                        ClientMessage.Value = "";

                        LabelSetupTitle.Text = "Final information required to complete configuration";

                        // Prefilled administrator name and a test root folder under App_Data; the
                        // user can change them before step 4.
                        TextBoxAdministrator.Text = "admin";
                        TextBoxRFName.Text = "Test Root Folder";
                        TextBoxRFPath.Text = "~/App_Data/TestRootFolder";

                        // Linked language for the current UI culture; its ClosestCulture name
                        // decides which display culture starts selected.
                        var language = LanguageManager.GetLinkedLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);

                        // If no culture name matches, no item is marked and the list shows its
                        // first item.
                        foreach (var culture in ApplicationContext.AvailableDisplayCultures)
                        {
                            ListItem listItem = new ListItem(culture.NativeName, culture.Name);
                            if (culture.Name == language.ClosestCulture.Name)
                                listItem.Selected = true;
                            DisplayLanguagesDropDownList.Items.Add(listItem);
                        }

                        // Format cultures are matched against the thread's formatting culture, not
                        // the UI culture.
                        foreach (var culture in CultureManager.SystemFormatCultures)
                        {
                            ListItem listItem = new ListItem(culture.NativeName, culture.Name);
                            if (culture.Name == System.Threading.Thread.CurrentThread.CurrentCulture.Name)
                                listItem.Selected = true;
                            FormatLanguagesDropDownList.Items.Add(listItem);
                        }

                        //define validator messages
                        RequiredFieldValidator1.ErrorMessage = "Please fill in 'Administrator Username' field!";
                        RequiredFieldValidator2.ErrorMessage = "Please fill in 'Password' field!";
                        CompareValidator1.ErrorMessage = "Passwords don't match!";

                        RequiredFieldValidator4.ErrorMessage = "Please fill in 'Root Folder Name' field!";
                        RequiredFieldValidator5.ErrorMessage = "Please fill in 'Root Folder Path' field!";

                        // Enabled only on the render that enters step 3; PageLoad turns them off
                        // again on the next request.
                        RequiredFieldValidator1.Enabled = true;
                        RequiredFieldValidator2.Enabled = true;
                        CompareValidator1.Enabled = true;
                        RequiredFieldValidator4.Enabled = true;
                        RequiredFieldValidator5.Enabled = true;
                    }
                    break;
                case 4: //setup administrator and one root folder
                    // A true result from FinishConfigurationWizard keeps the page on step 3. False
                    // shows the completion title and swaps Next for Finish.
                    if (FinishConfigurationWizard())
                    {
                        setupStep -= 1;
                    }
                    else
                    {
                        LabelSetupTitle.Text = "The configuration wizard was successully completed";
                        ButtonNext.Visible = false;
                        ButtonFinish.Visible = true;
                    }
                    break;
            }

            // Stored even when the step was rolled back, so the next postback resumes from it.
            FieldSetupStep.Value = setupStep.ToString();
        }

        /// <summary>
        /// Builds the connection string for the chosen option, or returns an empty string when
        /// neither is checked. Example: ~/App_Data/x.vdb6 becomes Data
        /// Source=|DataDirectory|x.vdb6; Open Mode=SingleProcessReadWrite, and server (local),
        /// database Db with trusted checked gives Data Source=(local); Initial Catalog=Db;
        /// Integrated Security=SSPI;.
        /// </summary>
        private string GetSelectedConnectionString()
        {
            var connectionString = string.Empty;

            if (RadioButtonVistaDB.Checked)
            {
                string databaseLocation = TextBoxVistaDBFilePath.Text;
                // Anchored and case-insensitive: ~/app_data/x.vdb6 is rewritten too, while a path
                // not starting with ~/App_Data/ is used as typed.
                databaseLocation = Regex.Replace(databaseLocation, "^~/App_Data/", DataDirectoryVariable, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                connectionString = string.Format(VistaDbConnectionStringWithParameterFormat, databaseLocation);
            }
            else if (RadioButtonSqlServer.Checked)
            {
                // With trusted checked, the user and password boxes are ignored.
                if (CheckBoxSqlTrusted.Checked)
                    connectionString = string.Format(SqlServerConnectionStringTrustedFormat, TextBoxSqlServer.Text, TextBoxSqlDatabase.Text);
                else
                    connectionString = string.Format(SqlServerConnectionStringUntrustedFormat, TextBoxSqlServer.Text, TextBoxSqlDatabase.Text, TextBoxSqlUser.Text, TextBoxSqlPassword.Text);
            }

            return connectionString;
        }

        /// <summary>
        /// Checks the options in the same order as GetSelectedConnectionString so provider and
        /// connection string agree; empty when none is checked.
        /// </summary>
        private string GetProviderNameForSelectedDatabase()
        {
            if (RadioButtonVistaDB.Checked)
                return VistaDbType;
            if (RadioButtonSqlServer.Checked)
                return SqlServerType;

            return string.Empty;
        }

        /// <summary>
        /// Reports whether the Setting table exists and has rows. Any failure of the count query,
        /// such as a missing table, counts as no schema. A failure to open the connection is not
        /// caught here and reaches the caller.
        /// </summary>
        private void QueryDatabaseSchemaState(DbProvider dbProvider, out bool schemaExists, out bool isNotEmpty)
        {
            using (DbConnection connection = dbProvider.OpenConnection())
            {
                using (DbCommand mySystemTablesCommand = connection.CreateCommand())
                {
                    try
                    {
                        mySystemTablesCommand.CommandText = "SELECT COUNT([Name]) FROM [Setting]";
                        // The COUNT result is cast to int; one row or more makes isNotEmpty true.
                        var newinstallation = (int)mySystemTablesCommand.ExecuteScalar();

                        schemaExists = true;
                        isNotEmpty = (newinstallation > 0);
                    }
                    catch
                    {
                        schemaExists = false;
                        isNotEmpty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the application tables for the chosen database unless they already exist.
        /// Returns true when the schema is now present, including an existing empty one. On failure
        /// it returns false after putting the error text in ClientMessage and scheduling it in the
        /// body onload script. A schema whose Setting table has rows is refused.
        /// </summary>
        private bool IsSchemaCreationSucessful()
        {
            string connectionString = GetSelectedConnectionString();
            DbProvider dbProvider = new DbProvider(GetProviderNameForSelectedDatabase(), connectionString);

            #region Schema Script
            try
            {
                bool schemaExists;
                bool isNotEmpty;

                // A provider type other than these two falls through to return true without
                // creating anything.
                switch (dbProvider.ProviderType)
                {
                    case DbProviderType.VistaDB:
                        #region VistaDB Script
                        // File path taken from the connection string by VistaDbHelper; whether it
                        // exists decides between checking an existing file and creating a new one.
                        BackSlashPath vistaDbDatabasePath = VistaDbHelper.GetDbFilePath(connectionString);

                        // Existing file: an empty Setting table is accepted as is; with no schema
                        // at all, control falls through to the table script below.
                        if (System.IO.File.Exists((string)vistaDbDatabasePath))
                        {
                            QueryDatabaseSchemaState(dbProvider, out schemaExists, out isNotEmpty);

                            if (schemaExists)
                            {
                                if (isNotEmpty)
                                {
                                    // Caught by this method's own catch and shown to the user; the
                                    // existing data is not touched.
                                    throw new System.ApplicationException("Specified VistaDB database already exists and is not empty!");
                                }

                                // An existing file with an empty Setting table is reused without
                                // running the script, and the connection test follows.
                                return true;
                            }
                        }
                        else
                        {
                            // New file: it is created under an access scope on its parent folder,
                            // using a connection that is created but never opened.
                            using (new TemporaryFolder((PhysicalPath)vistaDbDatabasePath.Parent().ToString()).Access(true))
                            {
                                using (DbConnection vistaDbCreateConnection = dbProvider.CreateConnection())
                                {
                                    using (DbCommand vistaDbCreateCommand = vistaDbCreateConnection.CreateCommand())
                                    {
                                        // Single quotes in the path are doubled for the SQL
                                        // literal, e.g. C:\My'Data\a.vdb6 becomes
                                        // C:\My''Data\a.vdb6. Page size, LCID and case-insensitive
                                        // collation are fixed.
                                        vistaDbCreateCommand.CommandText = string.Format(
@"CREATE DATABASE '{0}', PAGE SIZE 4, LCID 1033, CASE SENSITIVE FALSE;",
                                            vistaDbDatabasePath.ToString().Replace("'", "''"));

                                        vistaDbCreateCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                        }

                        // All tables are created first and keys, foreign keys and indexes added
                        // afterwards, so each referenced table exists when its constraint is
                        // declared; the whole batch runs in one ExecuteNonQuery.
                        using (DbConnection connection = dbProvider.OpenConnection())
                        {
                            using (DbCommand myCommand = connection.CreateCommand())
                            {
                                myCommand.CommandText = @"
                                CREATE TABLE [AccessControlEntry]
                                  (
                                     [AccessControlListId]  Int NOT NULL,
                                     [UserId]               Int NULL,
                                     [GroupId]              Int NULL,
                                     [LimitDiskUsage]       Bit NULL,
                                     [QuotaSize]            Int NULL,
                                     [QuotaUnit]            Int NULL,
                                     [AllowedFileTypes]     NVarChar(500) NULL,
                                     [DeniedFileTypes]      NVarChar(500) NULL,
                                     [RestrictFileTypes]    Bit NULL,
                                     [AllowedPermissions]   Int NOT NULL,
                                     [DeniedPermissions]    Int NOT NULL,
                                     [AllowedNotifications] Int NOT NULL,
                                     [DeniedNotifications]  Int NOT NULL
                                  );

                                CREATE TABLE [AccessControlList]
                                  (
                                     [Id]           Int IDENTITY(1, 1) NOT NULL,
                                     [RootFolderId] Int NOT NULL,
                                     [Path]         NVarChar(255) NOT NULL,
                                     [Inherit]      Bit NOT NULL
                                  );

                                CREATE TABLE [Event]
                                  (
                                     [Id]          Int IDENTITY(1, 1) NOT NULL,
                                     [Type]        Int NOT NULL,
                                     [DateTime]    SmallDateTime NOT NULL,
                                     [User]        NVarChar(50) NOT NULL,
                                     [Description] NVarChar(3000) NOT NULL
                                  );

                                CREATE TABLE [Group]
                                  (
                                     [Id]               Int IDENTITY(1, 1) NOT NULL,
                                     [Name]             NVarChar(50) NOT NULL,
                                     [Description]      NVarChar(100) NOT NULL,
                                     [MaximumMembers]   Int NULL,
                                     [CreationTime]     SmallDateTime NOT NULL,
                                     [LastModifiedTime] SmallDateTime NULL
                                  );

                                CREATE TABLE [Membership]
                                  (
                                     [UserId]         Int NOT NULL,
                                     [GroupId]        Int NOT NULL,
                                     [IsGroupManager] Bit NOT NULL
                                  );

                                CREATE TABLE [PublicLink]
                                  (
                                     [Id]               Int IDENTITY(1, 1) NOT NULL,
                                     [UserId]           Int NOT NULL,
                                     [RootFolderId]     Int NOT NULL,
                                     [Path]             NVarChar(255) NOT NULL,
                                     [Name]             NVarChar(255) NOT NULL,
                                     [NameForUrl]       NVarChar(255) NOT NULL,
                                     [IsFolder]         Bit NOT NULL,
                                     [ForceSave]        Bit NOT NULL,
                                     [ExpirationTime]   SmallDateTime NULL,
                                     [HitLimit]         Int NULL,
                                     [HitCount]         Int NOT NULL,
                                     [LastHitTime]      SmallDateTime NULL,
                                     [Password]         VarChar(64) NULL,
                                     [IsDisabled]       Bit NOT NULL,
                                     [CreationTime]     SmallDateTime NOT NULL,
                                     [LastModifiedTime] SmallDateTime NULL,
                                     [UrlVersion]       Int NULL
                                  );

                                CREATE TABLE [RootFolder]
                                  (
                                     [Id]               Int IDENTITY(1, 1) NOT NULL,
                                     [Name]             NVarChar(50) NOT NULL,
                                     [Location]         NVarChar(500) NOT NULL,
                                     [Description]      NVarChar(100) NOT NULL,
                                     [CreationTime]     SmallDateTime NOT NULL,
                                     [LastModifiedTime] SmallDateTime NULL
                                  );

                                CREATE TABLE [Setting]
                                  (
                                     [Name]  NVarChar(50) NOT NULL,
                                     [Value] NVarChar(255) NOT NULL
                                  );

                                CREATE TABLE [User]
                                  (
                                     [Id]                   Int IDENTITY(1, 1) NOT NULL,
                                     [Name]                 NVarChar(50) NOT NULL,
                                     [FullName]             NVarChar(50) NOT NULL,
                                     [Email]                NVarChar(50) NOT NULL,
                                     [Description]          NVarChar(100) NOT NULL,
                                     [Type]                 Int NOT NULL,
                                     [DisplayCulture]       NVarChar(16) NULL,
                                     [FormatCulture]        NVarChar(16) NULL,
                                     [Password]             VarChar(64) NULL,
                                     [PasswordNeverExpires] Bit NOT NULL,
                                     [CannotChangePassword] Bit NOT NULL,
                                     [ForceChangePassword]  Bit NOT NULL,
                                     [IsDisabled]           Bit NOT NULL,
                                     [IsLockedOut]          Bit NOT NULL,
                                     [CreationTime]         SmallDateTime NOT NULL,
                                     [LastModifiedTime]     SmallDateTime NULL,
                                     [LastLoginTime]        SmallDateTime NULL,
                                     [LoginCount]           Int NOT NULL,
                                     [DidSignUp]            Bit NOT NULL,
                                     [SignUpCode]           VarChar(32) NULL,
                                     [SignUpConfirmed]      Bit NOT NULL,
                                     [PasswordModifiedTime] SmallDateTime NOT NULL
                                  );

                                ALTER TABLE [AccessControlList] ADD CONSTRAINT [PK_AccessControlList] PRIMARY KEY ([Id]);

                                ALTER TABLE [Event] ADD CONSTRAINT [PK_Event] PRIMARY KEY ([Id]);

                                ALTER TABLE [Group] ADD CONSTRAINT [PK_Group] PRIMARY KEY ([Id]);

                                ALTER TABLE [PublicLink] ADD CONSTRAINT [PK_PublicLink] PRIMARY KEY ([Id]);

                                ALTER TABLE [RootFolder] ADD CONSTRAINT [PK_RootFolder] PRIMARY KEY ([Id]);

                                ALTER TABLE [User] ADD CONSTRAINT [PK_User] PRIMARY KEY ([Id]);

                                ALTER TABLE [AccessControlEntry] 
                                  ADD CONSTRAINT [FK_AccessControlEntry_AccessControlList] FOREIGN KEY ([AccessControlListId]) REFERENCES [AccessControlList]([Id]);

                                ALTER TABLE [AccessControlEntry] 
                                  ADD CONSTRAINT [FK_AccessControlEntry_Group] FOREIGN KEY ([GroupId]) REFERENCES [Group]([Id]);

                                ALTER TABLE [AccessControlEntry]
                                  ADD CONSTRAINT [FK_AccessControlEntry_User] FOREIGN KEY ([UserId]) REFERENCES [User]([Id]);

                                ALTER TABLE [AccessControlList]
                                  ADD CONSTRAINT [FK_AccessControlList_RootFolder] FOREIGN KEY ([RootFolderId]) REFERENCES [RootFolder]([Id]);

                                ALTER TABLE [Membership]
                                  ADD CONSTRAINT [FK_Membership_Group] FOREIGN KEY ([GroupId]) REFERENCES [Group]([Id]);

                                ALTER TABLE [Membership]
                                  ADD CONSTRAINT [FK_Membership_User] FOREIGN KEY ([UserId]) REFERENCES [User]([Id]);

                                ALTER TABLE [PublicLink]
                                  ADD CONSTRAINT [FK_PublicLink_RootFolder] FOREIGN KEY ([RootFolderId]) REFERENCES [RootFolder]([Id]);

                                ALTER TABLE [PublicLink]
                                  ADD CONSTRAINT [FK_PublicLink_User] FOREIGN KEY ([UserId]) REFERENCES [User]([Id]);

                                CREATE UNIQUE INDEX [IX_AccessControlList] ON [AccessControlList]([RootFolderId], [Path]);

                                CREATE UNIQUE INDEX [IX_Group] ON [Group]([Name]);

                                CREATE INDEX [IX_PublicLink] ON [PublicLink]([NameForUrl]);

                                CREATE UNIQUE INDEX [IX_RootFolder] ON [RootFolder]([Name]);

                                CREATE UNIQUE INDEX [IX_Setting] ON [Setting]([Name]);

                                CREATE UNIQUE INDEX [IX_User] ON [User]([Name]);
                            ";
                                myCommand.ExecuteNonQuery();
                            }
                        }
                        #endregion
                        break;
                    case DbProviderType.SqlServer:
                        #region SQL Server Script
                        // The SQL Server database named in the connection string is not created
                        // here; if opening it fails, the exception reaches the catch below.
                        QueryDatabaseSchemaState(dbProvider, out schemaExists, out isNotEmpty);

                        if (schemaExists)
                        {
                            if (isNotEmpty)
                            {
                                throw new System.ApplicationException("Specified SQL Server database is not empty!");
                            }

                            // An existing empty Setting table is reused without running the
                            // script.
                            return true;
                        }

                        using (DbConnection connection = dbProvider.OpenConnection())
                        {
                            using (DbCommand myCommand = connection.CreateCommand())
                            {
                                // Same tables and columns as the VistaDB script, but primary keys
                                // and unique constraints are declared inside CREATE TABLE, and
                                // foreign keys are added last, once all tables exist.
                                myCommand.CommandText = @"
                                CREATE TABLE [AccessControlEntry](
	                                [AccessControlListId] [int] NOT NULL,
	                                [UserId] [int] NULL,
	                                [GroupId] [int] NULL,
	                                [LimitDiskUsage] [bit] NULL,
	                                [QuotaSize] [int] NULL,
	                                [QuotaUnit] [int] NULL,
	                                [AllowedFileTypes] [nvarchar](500) NULL,
	                                [DeniedFileTypes] [nvarchar](500) NULL,
	                                [RestrictFileTypes] [bit] NULL,
	                                [AllowedPermissions] [int] NOT NULL,
	                                [DeniedPermissions] [int] NOT NULL,
	                                [AllowedNotifications] [int] NOT NULL,
	                                [DeniedNotifications] [int] NOT NULL
                                );

                                CREATE TABLE [AccessControlList](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [RootFolderId] [int] NOT NULL,
	                                [Path] [nvarchar](255) NOT NULL,
	                                [Inherit] [bit] NOT NULL,
	                                CONSTRAINT [PK_AccessControlList] PRIMARY KEY 
	                                (
		                                [Id]
	                                ),
	                                CONSTRAINT [IX_AccessControlList] UNIQUE 
	                                (
		                                [RootFolderId],
		                                [Path]
	                                )
                                );

                                CREATE TABLE [Event](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [Type] [int] NOT NULL,
	                                [DateTime] [smalldatetime] NOT NULL,
	                                [User] [nvarchar](50) NOT NULL,
	                                [Description] [nvarchar](3000) NOT NULL,
	                                CONSTRAINT [PK_Event] PRIMARY KEY
	                                (
		                                [Id]
	                                )
                                );

                                CREATE TABLE [Group](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [Name] [nvarchar](50) NOT NULL,
	                                [Description] [nvarchar](100) NOT NULL,
	                                [MaximumMembers] [int] NULL,
	                                [CreationTime] [smalldatetime] NOT NULL,
	                                [LastModifiedTime] [smalldatetime] NULL,
	                                CONSTRAINT [PK_Group] PRIMARY KEY 
	                                (
		                                [Id]
	                                ),
	                                CONSTRAINT [IX_Group] UNIQUE 
	                                (
		                                [Name]
	                                )
                                );

                                CREATE TABLE [Membership](
	                                [UserId] [int] NOT NULL,
	                                [GroupId] [int] NOT NULL,
	                                [IsGroupManager] [bit] NOT NULL
                                );

                                CREATE TABLE [PublicLink](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [UserId] [int] NOT NULL,
	                                [RootFolderId] [int] NOT NULL,
	                                [Path] [nvarchar](255) NOT NULL,
	                                [Name] [nvarchar](255) NOT NULL,
	                                [NameForUrl] [nvarchar](255) NOT NULL,
	                                [IsFolder] [bit] NOT NULL,
	                                [ForceSave] [bit] NOT NULL,
	                                [ExpirationTime] [smalldatetime] NULL,
	                                [HitLimit] [int] NULL,
	                                [HitCount] [int] NOT NULL,
	                                [LastHitTime] [smalldatetime] NULL,
	                                [Password] [varchar](64) NULL,
	                                [IsDisabled] [bit] NOT NULL,
	                                [CreationTime] [smalldatetime] NOT NULL,
	                                [LastModifiedTime] [smalldatetime] NULL,
	                                [UrlVersion] [int] NULL,
	                                CONSTRAINT [PK_PublicLink] PRIMARY KEY 
	                                (
		                                [Id]
	                                )
                                );

                                CREATE INDEX [IX_PublicLink] ON [PublicLink] 
                                (
	                                [NameForUrl]
                                );

                                CREATE TABLE [RootFolder](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [Name] [nvarchar](50) NOT NULL,
	                                [Location] [nvarchar](500) NOT NULL,
	                                [Description] [nvarchar](100) NOT NULL,
	                                [CreationTime] [smalldatetime] NOT NULL,
	                                [LastModifiedTime] [smalldatetime] NULL,
	                                CONSTRAINT [PK_RootFolder] PRIMARY KEY 
	                                (
		                                [Id]
	                                ),
	                                CONSTRAINT [IX_RootFolder] UNIQUE 
	                                (
		                                [Name]
	                                )
                                );

                                CREATE TABLE [Setting](
	                                [Name] [nvarchar](50) NOT NULL,
	                                [Value] [nvarchar](255) NOT NULL,
	                                CONSTRAINT [IX_Setting] UNIQUE 
	                                (
		                                [Name]
	                                )
                                );

                                CREATE TABLE [User](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [Name] [nvarchar](50) NOT NULL,
	                                [FullName] [nvarchar](50) NOT NULL,
	                                [Email] [nvarchar](50) NOT NULL,
	                                [Description] [nvarchar](100) NOT NULL,
                                    [Type] [int] NOT NULL,
	                                [DisplayCulture] [nvarchar] (16) NULL,
                                    [FormatCulture] [nvarchar] (16) NULL,
	                                [Password] [varchar](64) NULL,
	                                [PasswordNeverExpires] [bit] NOT NULL,
	                                [CannotChangePassword] [bit] NOT NULL,
	                                [ForceChangePassword] [bit] NOT NULL,
	                                [IsDisabled] [bit] NOT NULL,
	                                [IsLockedOut] [bit] NOT NULL,
	                                [CreationTime] [smalldatetime] NOT NULL,
	                                [LastModifiedTime] [smalldatetime] NULL,
	                                [LastLoginTime] [smalldatetime] NULL,
	                                [LoginCount] [int] NOT NULL,
	                                [DidSignUp] [bit] NOT NULL,
	                                [SignUpCode] [varchar](32) NULL,
	                                [SignUpConfirmed] [bit] NOT NULL,
	                                [PasswordModifiedTime] [smalldatetime] NOT NULL,
	                                CONSTRAINT [PK_User] PRIMARY KEY 
	                                (
		                                [Id]
	                                ),
	                                    CONSTRAINT [IX_User] UNIQUE 
	                                (
		                                [Name]
	                                )
                                );

                                ALTER TABLE [AccessControlEntry] ADD  
                                    CONSTRAINT [FK_AccessControlEntry_AccessControlList] FOREIGN KEY ([AccessControlListId]) REFERENCES [AccessControlList] ([Id]),
                                    CONSTRAINT [FK_AccessControlEntry_Group] FOREIGN KEY([GroupId]) REFERENCES [Group] ([Id]),
                                    CONSTRAINT [FK_AccessControlEntry_User] FOREIGN KEY([UserId]) REFERENCES [User] ([Id]);

                                ALTER TABLE [AccessControlList] ADD  
                                    CONSTRAINT [FK_AccessControlList_RootFolder] FOREIGN KEY([RootFolderId]) REFERENCES [RootFolder] ([Id]);

                                ALTER TABLE [Membership] ADD 
                                    CONSTRAINT [FK_Membership_Group] FOREIGN KEY([GroupId]) REFERENCES [Group] ([Id]),
                                    CONSTRAINT [FK_Membership_User] FOREIGN KEY([UserId]) REFERENCES [User] ([Id]);

                                ALTER TABLE [PublicLink] ADD
                                    CONSTRAINT [FK_PublicLink_RootFolder] FOREIGN KEY([RootFolderId]) REFERENCES [RootFolder] ([Id]),
                                    CONSTRAINT [FK_PublicLink_User] FOREIGN KEY([UserId]) REFERENCES [User] ([Id]);
                            ";
                                myCommand.ExecuteNonQuery();
                            }
                        }
                        #endregion
                        break;
                }

                // Reached after the tables are created, or for a provider type the switch doesn't
                // handle.
                return true;
            }
            catch (System.Exception ex)
            {
                // Any failure, including the not-empty exceptions thrown above, becomes a client
                // message. The onload script restores the option panels and shows it, and
                // returning false skips the connection test.
                string message = ex.Message;

                ClientMessage.Value = "Error occured while creating the database schema:\n\n" + message;

                BodyTag.Attributes["onload"] = "chooseRadioButtonDbType(); showClientMessage()";

                return false;
            }
            #endregion            
        }

        /// <summary>
        /// Runs open, read, insert, update and delete checks against the Setting table and reports
        /// each as OK or ERROR in one message. Only when all pass are the provider and connection
        /// string stored in the hidden fields, which is what lets the next Next click enter step 3.
        /// </summary>
        private void TestConnectionString()
        {
            string connectionString = GetSelectedConnectionString();
            string providerName = GetProviderNameForSelectedDatabase();

            DbProvider dbProvider = new DbProvider(providerName, connectionString);
            bool error = false;
            string clientMessage = "Test results of connection configuration:\n\n";

            #region 1. Connection Tests
            // If opening fails, the outer catch records it and none of the command checks run.
            clientMessage += "1. Open connection: ";

            try
            {
                using (DbConnection connection = dbProvider.OpenConnection())
                {
                    clientMessage += "OK\n\n";

                    using (DbCommand command = connection.CreateCommand())
                    {
                        #region Commands

                        // Each command has its own try, so a failure is recorded and the later
                        // checks still run.
                        clientMessage += "2. Read Data: ";
                        try
                        {
                            command.CommandText = "SELECT [Name], [Value] FROM [Setting]";
                            // Only whether the statement executes is checked; no rows are read.
                            command.ExecuteNonQuery();
                            clientMessage += "OK\n\n";
                        }
                        catch (System.Exception ex)
                        {
                            error = true;
                            clientMessage += "ERROR\n\n";
                            clientMessage += ex.Message + "\n\n";
                        }

                        clientMessage += "3. Insert Data: ";
                        try
                        {
                            // The test row is inserted, changed and deleted again, so a fully
                            // successful run leaves Setting empty. A leftover row would make
                            // QueryDatabaseSchemaState report a non-empty schema on the next
                            // attempt.
                            command.CommandText = "INSERT INTO [Setting] ([Name], [Value]) VALUES ('TestKey', 'TestValue')";
                            command.ExecuteNonQuery();
                            clientMessage += "OK\n\n";
                        }
                        catch (System.Exception ex)
                        {
                            error = true;
                            clientMessage += "ERROR\n\n";
                            clientMessage += ex.Message + "\n\n";
                        }

                        clientMessage += "4. Update Data: ";
                        try
                        {
                            command.CommandText = "UPDATE [Setting] SET [Value] = 'TestValue2' WHERE [Name] = 'TestKey'";
                            command.ExecuteNonQuery();
                            clientMessage += "OK\n\n";
                        }
                        catch (System.Exception ex)
                        {
                            error = true;
                            clientMessage += "ERROR\n\n";
                            clientMessage += ex.Message + "\n\n";
                        }

                        clientMessage += "5. Delete Data: ";
                        try
                        {
                            command.CommandText = "DELETE FROM [Setting] WHERE [Name] = 'TestKey'";
                            command.ExecuteNonQuery();
                            clientMessage += "OK\n\n";
                        }
                        catch (System.Exception ex)
                        {
                            error = true;
                            clientMessage += "ERROR\n\n";
                            clientMessage += ex.Message + "\n\n";
                        }
                        #endregion Commands
                    }
                }
            }
            catch (System.Exception ex)
            {
                error = true;
                clientMessage += "ERROR\n\n";
                clientMessage += ex.Message + "\n\n";
            }
            finally
            {
                // Runs whether or not the outer catch fired, so a report is always scheduled.
                string confirm;

                if (error)
                {
                    ClientMessage.Value = clientMessage;

                    // Error path: only the report is shown; the hidden provider and connection
                    // string fields keep their previous values.
                    confirm = "showClientMessage()";
                }
                else
                {
                    FieldProvider.Value = providerName;
                    FieldConnectionString.Value = connectionString;

                    clientMessage +=
                    "This connection configuration is successfull, would you like to proceed to the next step?";

                    ClientMessage.Value = clientMessage;

                    // Success path: on confirmation the script clicks Next, posting back with
                    // FieldConnectionString filled so ButtonNext_Click enters step 3. On refusal
                    // it clears the field so the next click tests again.
                    confirm = "if (showClientMessage(true)) document.getElementById('ButtonNext').click(); else document.getElementById('FieldConnectionString').value='';";
                }

                // chooseRadioButtonDbType runs first in both cases, as in the schema error path.
                BodyTag.Attributes["onload"] = "chooseRadioButtonDbType(); " + confirm;
            }
            #endregion Connection Tests
        }
    }
}
