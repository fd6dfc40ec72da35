/*
 * Drives a multi-step web wizard that upgrades an existing installation's database and application
 * settings to the running assembly's version. PageLoad reads the saved settings and stops early
 * once an update has already succeeded. Otherwise it probes the database with GetMetaInfo to find
 * the installed version and keeps the result in a hidden field across postbacks. ButtonNext_Click
 * advances a step counter, also round-tripped in a hidden field: step 2 shows licence information,
 * step 3 validates a new key if needed and runs the chain of UpdateDatabaseV* migrations from the
 * detected version onward, and step 4 retries only the final step. Each migration edits the
 * database and may rewrite the saved app settings that later migrations read, so their order
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.IO;
using System.Data.OleDb;
using System.Data.SqlClient;
using VistaDB;
using VistaDB.DDA;
using GleamTech.Util;
using GleamTech.Web;
using GleamTech.Web.UI;

namespace GleamTech.FileVista
{
    /// <summary>
    /// Wizard page whose state lives in hidden fields rather than in session, so every postback
    /// rebuilds it from FieldUpdateStep and FieldFromVersion.
    /// </summary>
    public class UpdatePage : BasePage
    {
        /// <summary>
        /// Current wizard step for this request. PageLoad parses it from FieldUpdateStep and
        /// ButtonNext_Click writes it back at the end; it stays 0 when PageLoad returns early after
        /// a finished update.
        /// </summary>
        protected int updateStep;
        /// <summary>
        /// Set in PagePreRender to the resource URL of the configuration image, for the page markup
        /// to read.
        /// </summary>
        protected string ConfigurationImageUrl;

        /// <summary>
        /// Loaded fresh on every PageLoad. The migrations read the provider and connection string
        /// from here, and several of them change and save it, so later steps in the same request
        /// see those changes.
        /// </summary>
        private NameValueCollection appSettings;
        /// <summary>
        /// Running application version, parsed from the assembly's informational version attribute;
        /// its Major value decides whether the licence step is skipped and which licences are
        /// accepted.
        /// </summary>
        private Version version;

        /// <summary>
        /// Body element whose onload attribute carries the client error script after a failed
        /// migration.
        /// </summary>
        protected HtmlGenericControl BodyTag;
        protected HtmlForm form1;
        /// <summary>
        /// Holds the error text for the client script reportClientMessage, filled when a step-3
        /// migration throws.
        /// </summary>
        protected HiddenField ClientMessage;
        /// <summary>
        /// Carries the step number between postbacks; PageLoad parses it with int.Parse, so it must
        /// hold an integer string whenever that parse runs.
        /// </summary>
        protected HiddenField FieldUpdateStep;
        /// <summary>
        /// Carries the version code detected by GetMetaInfo, so postbacks do not probe the database
        /// again.
        /// </summary>
        protected HiddenField FieldFromVersion;
        protected Label LabelSetupTitle;
        protected Label LabelOldVersion;
        protected Label LabelNewVersion;
        protected Literal LiteralLicenceInfo;
        protected TextBox TextBoxLicenceKey;
        /// <summary>
        /// Next walks the steps; UpdateDatabaseV9 hides it and shows ButtonFinish once the update
        /// succeeds.
        /// </summary>
        protected Button ButtonNext;
        protected Button ButtonFinish;

        /// <summary>
        /// Loads settings, blocks a repeated update, reads the running version, and on the first
        /// request only detects the installed version and chooses the label text and whether Next
        /// is enabled.
        /// </summary>
        protected override void PageLoad(object sender, EventArgs e)
        {
            appSettings = ConfigurationPage.LoadAppSettings();

            // Once UpdateDatabaseV9 has saved UpdateWasSuccessful as true, every later visit lands
            // here: Next is disabled and the method returns before the version lookup and before
            // updateStep is parsed.
            if (appSettings[Constants.UpdateWasSuccessful] == Constants.True)
            {
                LabelSetupTitle.Text = Resources.NoPermissionForUpdateTitle;

                ButtonNext.Enabled = false;
                FieldUpdateStep.Value = Constants.False;

                return;
            }

            //get application version
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

            // attributes[0] assumes the assembly carries an AssemblyInformationalVersionAttribute,
            // and the index throws without it. new Version then needs a dotted numeric string; for
            // example, 9.0.1 gives Major 9.
            AssemblyInformationalVersionAttribute assemblyAttribute = (AssemblyInformationalVersionAttribute)attributes[0];
            version = new Version(assemblyAttribute.InformationalVersion);

            // Detection runs only on the first request. On postbacks the detected code and the
            // step come back from the hidden fields.
            if (!IsPostBack)
            {
                LabelSetupTitle.Text = Resources.ApplicationUpdateWizard;
                LabelNewVersion.Text = version.ToString();

                // Starts the wizard at step 1. The parse at the end of PageLoad reads this field
                // with int.Parse, so the value written here has to be an integer string.
                FieldUpdateStep.Value = Constants.True;

                ButtonFinish.Visible = false;

                // GetMetaInfo returns Constants.False when no configuration table exists, an empty
                // string when its first probe succeeds, or a short version code otherwise; the
                // switch maps each of these to a label.
                FieldFromVersion.Value = GetMetaInfo();
                // Next stays enabled only for codes with a migration path. The first two codes,
                // the missing-table case and the empty case disable it. A code that matches no
                // case leaves the old-version label unset and Next enabled.
                switch (FieldFromVersion.Value)
                {
                    case Constants.Version1:
                    case Constants.Version2:
                        LabelOldVersion.Text = Resources.V4;
                        ButtonNext.Enabled = false;
                        break;
                    case Constants.Version3:
                        LabelOldVersion.Text = Resources.V41;
                        break;
                    case Constants.Version4:
                        LabelOldVersion.Text = Resources.V50;
                        break;
                    case Constants.Version5:
                        LabelOldVersion.Text = Resources.V51;
                        break;
                    case Constants.Version6:
                        LabelOldVersion.Text = Resources.V60;
                        break;
                    case Constants.Version7:
                        LabelOldVersion.Text = Resources.V70;
                        break;
                    case Constants.Version8:
                        LabelOldVersion.Text = Resources.V80;
                        break;
                    case Constants.False:
                        LabelOldVersion.Text = Resources.V90;
                        ButtonNext.Enabled = false;
                        break;
                    case "":
                        LabelOldVersion.Text = Resources.LessVersionError;
                        ButtonNext.Enabled = false;
                        break;
                }

            }

            // Cleared on every request, so the error script set in ButtonNext_Click fires only on
            // the response that carries the error.
            BodyTag.Attributes["onload"] = "";
            // On postbacks this restores the step saved by the previous response; the button
            // handler runs after PageLoad and works from this value.
            updateStep = int.Parse(FieldUpdateStep.Value);
        }

        /// <summary>
        /// Registers the embedded resource archive and adds the shared stylesheet, the script and
        /// the image URL to the page. It runs on every request, including the finished-update case.
        /// </summary>
        protected override void PagePreRender(object sender, EventArgs e)
        {
            Type type = typeof(UpdatePage);
            // The store is registered on each request before any resource URL is built from it.
            var store = new ResourceStore("PageRes", type.Assembly, type.Namespace, "GleamTech.FileVista.PageRes.zip");
            ResourceHandler.RegisterResourceStore(store);

            IncludeCssFile(ResourceHandler.GetResourceUrl(store, "css/common.css"));
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(store, "scripts/common.js"), false);

            ConfigurationImageUrl = ResourceHandler.GetResourceUrl(store, "images/config.png");
        }

        /// <summary>
        /// Advances the wizard one step and does that step's work; a failure in step 3 is reported
        /// and the step moves back so the user can retry. Example: from step 1 the counter becomes
        /// 2 and the licence page is shown, but for an installed code starting with the running
        /// major version, 2 becomes 3 and the migrations run at once.
        /// </summary>
        protected void ButtonNext_Click(object sender, EventArgs e)
        {
            updateStep++;

            // Installs with the same major version skip the licence page. Example: with a running
            // major of 9 and a stored code of "90", "90" starts with "9", so step 2 turns into 3.
            // The same test in step 3 also skips ValidateLicenceKey.
            if (FieldFromVersion.Value.StartsWith(version.Major.ToString()))
                if (updateStep == 2)
                    updateStep = 3;

            switch (updateStep)
            {
                case 2:

                    LabelSetupTitle.Text = Resources.ApplicationUpdateLicenceKeyTitle;

                    string oldLicenceKey = GetOldLicenceKey();

                    // Null means the stored key was empty or could not be read by License.
                    License license = CheckLicenceKeyForUpgrade(oldLicenceKey);

                    // Missing or unreadable key: only the caption and the first hint are shown,
                    // and the user has to type a key.
                    if (license == null)
                    {
                        LiteralLicenceInfo.Text = Resources.ApplicationUpdateLicenceKeyCaption;

                        LiteralLicenceInfo.Text += Resources.ApplicationUpdateLicenceKeyHint;
                    }
                    else
                    {
                        // For a key from an older major version, this shows its version and
                        // purchase date, the expiry notes and a key converted by
                        // License.ConvertToNewLicenseKey. A key already at the running major adds
                        // nothing in this branch.
                        if (license.ProductVersion < version.Major)
                        {
                            LiteralLicenceInfo.Text = string.Format(Resources.LicenceUpdateInfo, license.ProductVersion, license.PurchaseDate);

                            LiteralLicenceInfo.Text += string.Format(Resources.LicenceExpirationInfo1, version.Major);

                            LiteralLicenceInfo.Text += string.Format(Resources.LicenceExpirationInfo2, version.Major);

                            LiteralLicenceInfo.Text += Resources.LicenceExpirationInfo3;

                            LiteralLicenceInfo.Text += string.Format(Resources.ApplicationUpdateLicenceKeyCaptionExpired, License.ConvertToNewLicenseKey(oldLicenceKey));
                        }
                    }

                    // Appended in every branch, after whatever text the branch set.
                    LiteralLicenceInfo.Text += Resources.ApplicationUpdateLicenceKeyHint2;

                    break;

                case 3:

                    try
                    {
                        // The installed code as a number; for example, "41" becomes 41. A
                        // non-numeric code throws here and lands in the catch below.
                        int v = int.Parse(FieldFromVersion.Value);

                        // Upgrades across major versions must pass the typed key before any
                        // migration touches the database; a thrown ApplicationException is shown
                        // to the user by the catch.
                        if (!FieldFromVersion.Value.StartsWith(version.Major.ToString()))
                            ValidateLicenceKey();

                        // The migrations are cumulative: every test below that holds runs, in
                        // ascending order. Example: v = 35 skips V4, V5 and V51 and runs V6, V7
                        // and V8; v = 20 runs all six; v = 42 runs none and goes straight to V9.
                        if (v == 20)
                            UpdateDatabaseV4();

                        if (v <= 30)
                            UpdateDatabaseV5();

                        if (v <= 32)
                            UpdateDatabaseV51();

                        if (v <= 35)
                            UpdateDatabaseV6();

                        if (v <= 40)
                            UpdateDatabaseV7();

                        if (v <= 41)
                            UpdateDatabaseV8();

                        // Incremented before UpdateDatabaseV9, so a success leaves the step at 4.
                        // If V9 throws, the catch takes the step back to 3, and the next click
                        // moves to 4 and retries only V9.
                        updateStep++;

                        UpdateDatabaseV9();

                    }
                    catch (Exception ex)
                    {
                        string errorMessage = ex.Message;

                        // The exception text is wrapped between the error prefix and the support
                        // instructions, then sent to the client through the hidden field and the
                        // onload script.
                        errorMessage = Resources.Error + errorMessage + Resources.ErrorSupportInstructions;

                        ClientMessage.Value = errorMessage;

                        BodyTag.Attributes["onload"] = "reportClientMessage();";

                        // Steps back one. A failure before V9 leaves 2 (3 minus 1), so the next
                        // click re-enters step 3 and runs the chain again from the same stored
                        // code.
                        updateStep--;
                    }

                    break;

                // Reached only after a V9 failure; reruns the final step without the migrations.
                case 4:
                    UpdateDatabaseV9();
                    break;
            }

            // Saves the step for the next postback, including the decremented value after a
            // failure.
            FieldUpdateStep.Value = updateStep.ToString();
        }

        /// <summary>
        /// Final step for every upgrade path. It records the running version in the configuration,
        /// compacts a VistaDB database file, marks the update as done and switches the buttons to
        /// Finish. It builds DataManager from the current app settings, which UpdateDatabaseV6 has
        /// already replaced for older installs.
        /// </summary>
        private void UpdateDatabaseV9()
        {
            DataManager dm = new DataManager(appSettings[Constants.DataProvider], appSettings[Constants.DataConnectionString]);
            // Stores the running version string under the whatsnew key.
            dm.UpdateConfiguration(new Dictionary<string, string>() { { Constants.whatsnew, version.ToString() } });

            // Only the VistaDB provider gets packed; the file path is taken from the first regex
            // group of the connection string.
            if (appSettings[Constants.DataProvider].Equals(Constants.VistaDBProvider, StringComparison.OrdinalIgnoreCase))
            {
                IVistaDBDDA DDA = VistaDBEngine.Connections.OpenDDA();

                Match match = Regex.Match(appSettings[Constants.DataConnectionString], Constants.RexPhysicalPath, RegexOptions.IgnoreCase);
                string databaseFile = match.Groups[1].Value;

                DDA.PackDatabase(databaseFile);
            }

            // With this flag saved, PageLoad refuses to run the wizard again.
            appSettings[Constants.UpdateWasSuccessful] = Constants.True;
            ConfigurationPage.SaveAppSettings(appSettings);

            LabelSetupTitle.Text = Resources.ApplicationUpdateSuccesful;

            ButtonNext.Visible = false;
            ButtonFinish.Visible = true;
        }

        /// <summary>
        /// Clears the datasourceserverdb configuration entry by passing a null value through
        /// DataManager.UpdateConfiguration.
        /// </summary>
        private void UpdateDatabaseV8()
        {
            DataManager dm = new DataManager(appSettings[Constants.DataProvider], appSettings[Constants.DataConnectionString]);
            dm.UpdateConfiguration(new Dictionary<string, string>() { { Constants.datasourceserverdb, null } });
        }

        /// <summary>
        /// Runs four schema scripts in order through the configured provider, then adds an empty
        /// AdminPassword configuration entry and a SQLScriptsFolder app setting. If any script
        /// throws, the finally disposes the command, the later scripts do not run, and the
        /// exception reaches ButtonNext_Click.
        /// </summary>
        private void UpdateDatabaseV7()
        {
            string[] sqlScripts = new string[]{
                                                    Constants.V7Script1,
                                                    Constants.V7Script2,
                                                    Constants.V7Script3,
                                                    Constants.V7Script4
                                              };

            DataManager dm = new DataManager(appSettings[Constants.DataProvider], appSettings[Constants.DataConnectionString]);

            using (DbConnection connection = dm.CreateConnection())
            {
                connection.Open();
                // One command object is reused for all four scripts by changing CommandText.
                DbCommand command = connection.CreateCommand();
                {
                    try
                    {
                        command.CommandText = sqlScripts[0];
                        command.ExecuteNonQuery();

                        command.CommandText = sqlScripts[1];
                        command.ExecuteNonQuery();

                        command.CommandText = sqlScripts[2];
                        command.ExecuteNonQuery();

                        command.CommandText = sqlScripts[3];
                        command.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (command != null) command.Dispose();
                    }
                }
            }

            // Reached only after all four scripts succeed.
            dm.CreateConfiguration(new Dictionary<string, string>() { { Constants.AdminPassword, "" } });

            appSettings.Add(Constants.SQLScriptsFolder, Constants.False);

            ConfigurationPage.SaveAppSettings(appSettings);
        }

        /// <summary>
        /// Moves an OleDb-based install to the newer data layer. For a file database it copies
        /// configuration, log, groups, homes, users, user-group links and permissions into the
        /// VistaDB file and remaps identity values. For a server database it runs a fixed list of
        /// SQL Server scripts in place. Both paths then write a fresh configuration and replace the
        /// app settings with the new provider and connection string.
        /// </summary>
        private void UpdateDatabaseV6()
        {
            string connectionString = ResolveConnectionString(appSettings[Constants.DataConnectionString]);
            bool isFileDatabase = IsFileDatabase(connectionString);

            // Holds the name/value rows read from the old database. The three id maps below
            // translate old identity values into the ones VistaDB assigns on insert, so later
            // tables can point at the new rows.
            Dictionary<string, string> oldConfiguration = new Dictionary<string, string>();
            Dictionary<int, int> groupIds = new Dictionary<int, int>();
            Dictionary<int, int> homeIds = new Dictionary<int, int>();
            Dictionary<int, int> userIds = new Dictionary<int, int>();

            if (isFileDatabase)
            {
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    connection.Open();
                    OleDbCommand command = connection.CreateCommand();
                    try
                    {
                        IVistaDBDDA dda = VistaDBEngine.Connections.OpenDDA();
                        // Opened exclusively, so nothing else can use the file while the copy
                        // runs; the finally below closes it.
                        IVistaDBDatabase database = dda.OpenDatabase(Constants.VistaDBDatabaseFile, VistaDBDatabaseOpenMode.ExclusiveReadWrite, null);
                        try
                        {
                            command.CommandText = Constants.SelectConfigurationsScript;
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                    oldConfiguration.Add((string)reader[Constants.Name], (string)reader[Constants.Value]);
                            }

                            command.CommandText = Constants.SelectLogScript;
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                // Each target table is opened, filled row by row with Insert, the
                                // Put calls and Post, then closed before the next reader starts.
                                IVistaDBTable table = database.OpenTable(Constants.LogTable, true, false);
                                while (reader.Read())
                                {
                                    table.Insert();
                                    table.PutInt32(Constants.LogIdColumn, (int)reader[Constants.LogIdColumn]);
                                    table.PutDateTime(Constants.DateColumn, (DateTime)reader[Constants.DateColumn]);
                                    table.PutString(Constants.Users, (string)reader[Constants.Users]);

                                    string description = (string)reader[Constants.DescriptionColumn];
                                    // Log descriptions longer than 3000 characters are cut to
                                    // their first 3000.
                                    if (description.Length > 3000)
                                        description = description.Substring(0, 3000);
                                    table.PutString(Constants.DescriptionColumn, description);

                                    table.Post();
                                }
                                table.Close();
                            }

                            // Groups, homes and users are copied before user-groups and
                            // permissions, because those later tables look up the id maps filled
                            // here.
                            command.CommandText = Constants.SelectGroupsScript;
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                IVistaDBTable table = database.OpenTable(Constants.GroupsTable, true, false);
                                while (reader.Read())
                                {
                                    table.Insert();
                                    table.PutString(Constants.NameColumn, (string)reader[Constants.NameColumn]);
                                    table.PutString(Constants.DescriptionColumn, (string)reader[Constants.DescriptionColumn]);
                                    table.PutDateTime(Constants.CreatedColumn, (DateTime)reader[Constants.CreatedColumn]);

                                    // Nullable columns are checked with IsDBNull first, because
                                    // casting DBNull to DateTime would throw.
                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.ModifiedColumn)))
                                        table.PutNull(Constants.ModifiedColumn);
                                    else
                                        table.PutDateTime(Constants.ModifiedColumn, (DateTime)reader[Constants.ModifiedColumn]);

                                    table.Post();
                                    // Read after Post, so the map gets the id the new table
                                    // assigned. Example: old group 7 saved as new row 2 stores 7 →
                                    // 2.
                                    groupIds.Add((int)reader[Constants.GroupIdColumn], (int)table.Get(Constants.GroupIdColumn).Value);
                                }
                                table.Close();
                            }

                            command.CommandText = Constants.SelectHomesScript;
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                IVistaDBTable table = database.OpenTable(Constants.HomesTable, true, false);
                                while (reader.Read())
                                {
                                    table.Insert();
                                    table.PutString(Constants.NameColumn, (string)reader[Constants.NameColumn]);
                                    table.PutString(Constants.PathColumn, (string)reader[Constants.PathColumn]);
                                    table.PutString(Constants.DescriptionColumn, (string)reader[Constants.DescriptionColumn]);
                                    table.PutDateTime(Constants.CreatedColumn, (DateTime)reader[Constants.CreatedColumn]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.ModifiedColumn)))
                                        table.PutNull(Constants.ModifiedColumn);
                                    else
                                        table.PutDateTime(Constants.ModifiedColumn, (DateTime)reader[Constants.ModifiedColumn]);

                                    table.Post();
                                    homeIds.Add((int)reader[Constants.HomeIdColumn], (int)table.Get(Constants.HomeIdColumn).Value);
                                }
                                table.Close();
                            }

                            string[] userFlagColumns = new string[] {
                                Constants.UserFlag1Column, Constants.UserFlag2Column, Constants.UserFlag3Column,
                                Constants.UserFlag4Column, Constants.UserFlag5Column };

                            command.CommandText = Constants.SelectUsersScript;
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                IVistaDBTable table = database.OpenTable(Constants.Users, true, false);
                                while (reader.Read())
                                {
                                    table.Insert();
                                    table.PutString(Constants.NameColumn, (string)reader[Constants.NameColumn]);
                                    table.PutString(Constants.UserText1Column, (string)reader[Constants.UserText1Column]);
                                    table.PutString(Constants.UserText2Column, (string)reader[Constants.UserText2Column]);
                                    table.PutString(Constants.DescriptionColumn, (string)reader[Constants.DescriptionColumn]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.UserNumber1Column)))
                                        table.PutNull(Constants.UserNumber1Column);
                                    else
                                        table.PutInt32(Constants.UserNumber1Column, (int)reader[Constants.UserNumber1Column]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.UserData1Column)))
                                        table.PutNull(Constants.UserData1Column);
                                    else
                                        table.PutBinary(Constants.UserData1Column, (byte[])reader[Constants.UserData1Column]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.UserData2Column)))
                                        table.PutNull(Constants.UserData2Column);
                                    else
                                        table.PutBinary(Constants.UserData2Column, (byte[])reader[Constants.UserData2Column]);

                                    // The flag columns share one loop. Each must be non-null in
                                    // the old row, since the cast to bool throws on DBNull.
                                    foreach (string column in userFlagColumns)
                                        table.PutBoolean(column, (bool)reader[column]);

                                    table.PutDateTime(Constants.CreatedColumn, (DateTime)reader[Constants.CreatedColumn]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.ModifiedColumn)))
                                        table.PutNull(Constants.ModifiedColumn);
                                    else
                                        table.PutDateTime(Constants.ModifiedColumn, (DateTime)reader[Constants.ModifiedColumn]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.UserDate1Column)))
                                        table.PutNull(Constants.UserDate1Column);
                                    else
                                        table.PutDateTime(Constants.UserDate1Column, (DateTime)reader[Constants.UserDate1Column]);

                                    table.PutInt32(Constants.UserNumber2Column, (int)reader[Constants.UserNumber2Column]);
                                    table.PutBoolean(Constants.UserFlag6Column, (bool)reader[Constants.UserFlag6Column]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.UserData3Column)))
                                        table.PutNull(Constants.UserData3Column);
                                    else
                                        table.PutBinary(Constants.UserData3Column, (byte[])reader[Constants.UserData3Column]);

                                    table.PutBoolean(Constants.UserFlag7Column, (bool)reader[Constants.UserFlag7Column]);
                                    table.PutDateTime(Constants.UserDate2Column, (DateTime)reader[Constants.UserDate2Column]);

                                    table.Post();
                                    // Fills the user map the same way, for the user-group and
                                    // permission copies that follow.
                                    userIds.Add((int)reader[Constants.UserIdColumn], (int)table.Get(Constants.UserIdColumn).Value);
                                }
                                table.Close();
                            }

                            command.CommandText = Constants.SelectUserGroupsScript;
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                IVistaDBTable table = database.OpenTable(Constants.UserGroupsTable, true, false);
                                while (reader.Read())
                                {
                                    table.Insert();
                                    // Both ids go through the maps. An old id with no copied row
                                    // throws KeyNotFoundException and stops the migration.
                                    table.PutInt32(Constants.UserIdColumn, userIds[(int)reader[Constants.UserIdColumn]]);
                                    table.PutInt32(Constants.GroupIdColumn, groupIds[(int)reader[Constants.GroupIdColumn]]);
                                    table.PutBoolean(Constants.UserGroupFlagColumn, (bool)reader[Constants.UserGroupFlagColumn]);
                                    table.Post();
                                }
                                table.Close();
                            }

                            // The thirteen old flags are copied by name; the eleven flags listed
                            // next are set to false for every permission.
                            string[] permissionFlagColumns = new string[] {
                                Constants.PermissionFlag2Column, Constants.PermissionFlag3Column, Constants.PermissionFlag4Column,
                                Constants.PermissionFlag5Column, Constants.PermissionFlag6Column, Constants.PermissionFlag7Column,
                                Constants.PermissionFlag8Column, Constants.PermissionFlag9Column, Constants.PermissionFlag10Column,
                                Constants.PermissionFlag11Column, Constants.PermissionFlag12Column, Constants.PermissionFlag13Column,
                                Constants.PermissionFlag14Column };

                            string[] newPermissionFlagColumns = new string[] {
                                Constants.PermissionNewFlag1Column, Constants.PermissionNewFlag2Column, Constants.PermissionNewFlag3Column,
                                Constants.PermissionNewFlag4Column, Constants.PermissionNewFlag5Column, Constants.PermissionNewFlag6Column,
                                Constants.PermissionNewFlag7Column, Constants.PermissionNewFlag8Column, Constants.PermissionNewFlag9Column,
                                Constants.PermissionNewFlag10Column, Constants.PermissionNewFlag11Column };

                            command.CommandText = Constants.SelectPermissionsScript;
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                IVistaDBTable table = database.OpenTable(Constants.PermissionsTable, true, false);
                                while (reader.Read())
                                {
                                    table.Insert();
                                    table.PutInt32(Constants.HomeIdColumn, homeIds[(int)reader[Constants.HomeIdColumn]]);
                                    table.PutString(Constants.PermissionText1Column, (string)reader[Constants.PermissionText1Column]);

                                    // A permission may name a user, a group or neither. Null ids
                                    // stay null and the others are remapped.
                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.UserIdColumn)))
                                        table.PutNull(Constants.UserIdColumn);
                                    else
                                        table.PutInt32(Constants.UserIdColumn, userIds[(int)reader[Constants.UserIdColumn]]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.GroupIdColumn)))
                                        table.PutNull(Constants.GroupIdColumn);
                                    else
                                        table.PutInt32(Constants.GroupIdColumn, groupIds[(int)reader[Constants.GroupIdColumn]]);

                                    // This column is always written as null.
                                    table.PutNull(Constants.PermissionEmptyColumn);
                                    table.PutBoolean(Constants.PermissionFlag1Column, (bool)reader[Constants.PermissionFlag1Column]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.PermissionNumber1Column)))
                                        table.PutNull(Constants.PermissionNumber1Column);
                                    else
                                        table.PutInt32(Constants.PermissionNumber1Column, (int)reader[Constants.PermissionNumber1Column]);

                                    if (reader.IsDBNull(reader.GetOrdinal(Constants.PermissionNumber2Column)))
                                        table.PutNull(Constants.PermissionNumber2Column);
                                    else
                                        table.PutInt32(Constants.PermissionNumber2Column, (int)reader[Constants.PermissionNumber2Column]);

                                    table.PutString(Constants.PermissionText2Column, (string)reader[Constants.PermissionText2Column]);

                                    foreach (string column in permissionFlagColumns)
                                        table.PutBoolean(column, (bool)reader[column]);

                                    foreach (string column in newPermissionFlagColumns)
                                        table.PutBoolean(column, false);

                                    table.Post();
                                }
                                table.Close();
                            }
                        }
                        finally
                        {
                            database.Close();
                        }
                    }
                    finally
                    {
                        if (command != null)
                            command.Dispose();
                    }
                }

                // The old database file is deleted once the copy is done. Any failure here is
                // ignored and does not fail the migration.
                try
                {
                    File.Delete(GetDatabaseFilePath(connectionString));
                }
                catch { }
            }
            else
            {
                // Removing the OleDb provider part leaves a string that SqlConnection can take.
                connectionString = connectionString.Replace(Constants.OleDbProviderPart, string.Empty);

                string[] sqlScripts = new string[] {
                    Constants.SqlServerUpdateScript1, Constants.SqlServerUpdateScript2, Constants.SqlServerUpdateScript3,
                    Constants.SqlServerUpdateScript4, Constants.SqlServerUpdateScript5, Constants.SqlServerUpdateScript6,
                    Constants.SqlServerUpdateScript7, Constants.SqlServerUpdateScript8, Constants.SqlServerUpdateScript9,
                    Constants.SqlServerUpdateScript10, Constants.SqlServerUpdateScript11, Constants.SqlServerUpdateScript12,
                    Constants.SqlServerUpdateScript13, Constants.SqlServerUpdateScript14, Constants.SqlServerUpdateScript15,
                    Constants.SqlServerUpdateScript16, Constants.SqlServerUpdateScript17, Constants.SqlServerUpdateScript18,
                    Constants.SqlServerUpdateScript19, Constants.SqlServerUpdateScript20, Constants.SqlServerUpdateScript21,
                    Constants.SqlServerUpdateScript22, Constants.SqlServerUpdateScript23, Constants.SqlServerUpdateScript24,
                    Constants.SqlServerUpdateScript25, Constants.SqlServerUpdateScript26, Constants.SqlServerUpdateScript27,
                    Constants.SqlServerUpdateScript28, Constants.SqlServerUpdateScript29, Constants.SqlServerUpdateScript30,
                    Constants.SqlServerUpdateScript31, Constants.SqlServerUpdateScript32, Constants.SqlServerUpdateScript33,
                    Constants.SqlServerUpdateScript34, Constants.SqlServerUpdateScript35, Constants.SqlServerUpdateScript36,
                    Constants.SqlServerUpdateScript37, Constants.SqlServerUpdateScript38, Constants.SqlServerUpdateScript39,
                    Constants.SqlServerUpdateScript40, Constants.SqlServerUpdateScript41, Constants.SqlServerUpdateScript42,
                    Constants.SqlServerUpdateScript43 };

                using (SqlConnection con = new SqlConnection())
                {
                    con.ConnectionString = connectionString;
                    con.Open();

                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        // The old configuration is read before the scripts run, because its values
                        // are needed for the new configuration below.
                        cmd.CommandText = Constants.SelectSqlConfigurationsScript;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                oldConfiguration.Add((string)reader[Constants.Name], (string)reader[Constants.Value]);
                        }

                        // The 43 scripts run one after another on the same command. A failure
                        // stops the loop and leaves the earlier scripts applied.
                        foreach (string sqlScript in sqlScripts)
                        {
                            cmd.CommandText = sqlScript;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }

            string dataProvider = isFileDatabase ? Constants.VistaDBProvider : Constants.SQLServerProvider;
            // The new target: the VistaDB file for file databases, otherwise the cleaned SQL
            // Server string.
            string dataConnectionString = isFileDatabase ? string.Format(Constants.VistaDBConnectionStringFormat, Constants.VistaDBDatabaseFile) : connectionString;

            // DataManager is built from the new provider and string, so the configuration is
            // written to the migrated database.
            DataManager dm = new DataManager(dataProvider, dataConnectionString);

            Dictionary<string, string> configuration = new Dictionary<string, string>();
            configuration.Add(Constants.whatsnew, "");
            configuration.Add(Constants.LicenseType, Constants.DefaultLicenseType);
            configuration.Add(Constants.LicenseKey, TextBoxLicenceKey.Text.Trim());
            configuration.Add(Constants.LicenseName, "");
            // In the file path, the stored admin group id is an old identity value and is
            // translated through groupIds. Example: a stored "7" with map 7 → 2 becomes "2". The
            // server path keeps the value unchanged.
            configuration.Add(Constants.AdminGroupId, isFileDatabase ? groupIds[int.Parse(oldConfiguration[Constants.AdminGroupId])].ToString() : oldConfiguration[Constants.AdminGroupId]);
            // The indexer throws KeyNotFoundException when the old configuration lacks one of
            // these names.
            configuration.Add(Constants.MigratedSetting1, oldConfiguration[Constants.MigratedSetting1]);
            configuration.Add(Constants.MigratedSetting2, oldConfiguration[Constants.MigratedSetting2]);
            configuration.Add(Constants.MigratedSetting3, oldConfiguration[Constants.MigratedSetting3]);
            configuration.Add(Constants.ModeSetting, string.Compare(appSettings[Constants.ModeAppSetting], Constants.ModeAppSettingValue, StringComparison.OrdinalIgnoreCase) == 0 ? Constants.ModeEnabled : Constants.ModeDisabled);
            // Each of these old app settings counts as true only when it equals Constants.True
            // exactly; any other value, including a missing key, becomes Constants.False.
            configuration.Add(Constants.FlagSetting1, appSettings[Constants.FlagSetting1] == Constants.True ? Constants.True : Constants.False);
            configuration.Add(Constants.FlagSetting2, appSettings[Constants.FlagSetting2] == Constants.True ? Constants.True : Constants.False);
            configuration.Add(Constants.FlagSetting3, appSettings[Constants.FlagSetting3] == Constants.True ? Constants.True : Constants.False);
            configuration.Add(Constants.FlagSetting4, appSettings[Constants.FlagSetting4] == Constants.True ? Constants.True : Constants.False);
            configuration.Add(Constants.datasourceserverdb, appSettings[Constants.datasourceserverdb] == Constants.True ? Constants.True : Constants.False);
            // The combined setting is split in two: all but its last two characters, trimmed, form
            // one value, and the last two characters form the suffix. Example: "25 XY" gives "25"
            // and "XY". An empty or missing value gives an empty first part and the default
            // suffix; a one-character value makes Substring throw.
            configuration.Add(Constants.CombinedSetting, string.IsNullOrEmpty(appSettings[Constants.CombinedSetting]) ? "" : appSettings[Constants.CombinedSetting].Substring(0, appSettings[Constants.CombinedSetting].Length - 2).Trim());
            configuration.Add(Constants.CombinedSettingSuffix, !string.IsNullOrEmpty(appSettings[Constants.CombinedSetting]) ? appSettings[Constants.CombinedSetting].Substring(appSettings[Constants.CombinedSetting].Length - 2, 2) : Constants.DefaultCombinedSettingSuffix);
            // A missing files folder falls back to the VistaDB files virtual path.
            configuration.Add(Constants.FilesFolderSetting, string.IsNullOrEmpty(appSettings[Constants.FilesFolderSetting]) ? Constants.VistaDBFilesVirtualPath : appSettings[Constants.FilesFolderSetting]);
            configuration.Add(Constants.MigratedSetting4, oldConfiguration[Constants.MigratedSetting4]);
            configuration.Add(Constants.MigratedSetting5, oldConfiguration[Constants.MigratedSetting5]);
            configuration.Add(Constants.MigratedSetting6, oldConfiguration[Constants.MigratedSetting6]);
            configuration.Add(Constants.NewSetting1, Constants.False);
            configuration.Add(Constants.NewSetting2, "");
            configuration.Add(Constants.NewSetting3, Constants.NewSetting3Default);
            configuration.Add(Constants.NewSetting4, Constants.NewSetting4Default);
            configuration.Add(Constants.NewSetting5, Constants.NewSetting5Default);
            configuration.Add(Constants.NewSetting6, "");
            configuration.Add(Constants.NewSetting7, "");
            configuration.Add(Constants.NewSetting8, Constants.False);
            dm.CreateConfiguration(configuration);

            // The encryption key is kept aside because Clear removes every setting. Afterwards the
            // saved settings hold only these four keys, with UpdateWasSuccessful empty.
            string encryptionKey = appSettings[Constants.EncryptionKey];
            appSettings.Clear();
            appSettings.Add(Constants.UpdateWasSuccessful, "");
            appSettings.Add(Constants.DataProvider, dataProvider);
            appSettings.Add(Constants.DataConnectionString, dataConnectionString);
            appSettings.Add(Constants.EncryptionKey, encryptionKey);
            ConfigurationPage.SaveAppSettings(appSettings);
        }

        /// <summary>
        /// Runs schema and cleanup scripts, chosen by database type where they differ. It then
        /// creates a default group, makes it the admin group and puts the admin user in it, and
        /// finally adds a files-folder setting and creates that folder. It reads the connection
        /// string that V6 has not yet replaced, since V6 runs later in the chain.
        /// </summary>
        private void UpdateDatabaseV51()
        {
            string connectionString = ResolveConnectionString(appSettings[Constants.DataConnectionString]);
            bool isFileDatabase = IsFileDatabase(connectionString);

            OleDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();
            OleDbCommand command = connection.CreateCommand();

            command.CommandText = isFileDatabase ? Constants.V51FileScript1 : Constants.V51SqlScript1;
            command.ExecuteNonQuery();

            command.CommandText = isFileDatabase ? Constants.V51FileScript2 : Constants.V51SqlScript2;
            command.ExecuteNonQuery();

            // The clear script receives an empty string through a parameter.
            command.CommandText = Constants.V51ClearScript;
            OleDbParameter param = command.Parameters.Add(Constants.EmptyValueParameter, OleDbType.VarWChar, 255);
            param.Value = string.Empty;
            command.ExecuteNonQuery();

            command.CommandText = Constants.V51Script3;
            command.ExecuteNonQuery();

            if (!isFileDatabase)
            {
                // Each new command starts with an empty parameter list, so parameters from the
                // previous statement do not carry over.
                command = connection.CreateCommand();
                command.CommandText = Constants.V51SqlOnlyScript1;
                command.ExecuteNonQuery();

                command.CommandText = Constants.V51SqlOnlyScript2;
                command.ExecuteNonQuery();
            }

            command = connection.CreateCommand();
            command.CommandText = Constants.InsertGroupScript;
            param = command.Parameters.Add(Constants.GroupNameParameter, OleDbType.VarWChar, 30);
            param.Value = Constants.DefaultGroupName;
            param = command.Parameters.Add(Constants.GroupDescriptionParameter, OleDbType.VarWChar, 100);
            param.Value = Constants.DefaultGroupDescription;
            param = command.Parameters.Add(Constants.CreatedParameter, OleDbType.Date);
            param.Value = DateTime.Now;
            command.ExecuteNonQuery();

            command = connection.CreateCommand();
            command.CommandText = Constants.SelectNewGroupIdScript;
            // Must run after the insert above; the returned value is the new group's id, and
            // Convert.ToInt32 accepts whichever numeric type the provider returns.
            int groupId = Convert.ToInt32(command.ExecuteScalar());

            command = connection.CreateCommand();
            command.CommandText = Constants.SelectUserIdScript;
            param = command.Parameters.Add(Constants.UsernameParameter, OleDbType.VarWChar, 50);
            param.Value = Constants.AdminUsername;
            // Looks up the admin user's id by name. If no row matches, ExecuteScalar gives null
            // and Convert.ToInt32 turns it into 0.
            int userId = Convert.ToInt32(command.ExecuteScalar());

            command = connection.CreateCommand();
            // Stores the new group id as the AdminGroupId configuration value for the admin user.
            command.CommandText = Constants.UpdateAdminGroupIdScript;
            param = command.Parameters.Add(Constants.NameParameter, OleDbType.VarWChar, 50);
            param.Value = Constants.AdminGroupId;
            param = command.Parameters.Add(Constants.ValueParameter, OleDbType.VarWChar, 255);
            param.Value = groupId.ToString();
            param = command.Parameters.Add(Constants.UsernameParameter, OleDbType.VarWChar, 50);
            param.Value = Constants.AdminUsername;
            command.ExecuteNonQuery();

            command = connection.CreateCommand();
            command.CommandText = Constants.InsertUserGroupScript;
            param = command.Parameters.Add(Constants.UserIdParameter, OleDbType.Integer);
            param.Value = userId;
            param = command.Parameters.Add(Constants.GroupIdParameter, OleDbType.Integer);
            param.Value = groupId;
            // Links the admin user to the new group, with the membership flag false.
            param = command.Parameters.Add(Constants.MembershipFlagParameter, OleDbType.Boolean);
            param.Value = false;
            command.ExecuteNonQuery();

            connection.Close();

            string filesVirtualPath = Constants.VistaDBFilesVirtualPath;
            appSettings.Add(Constants.FilesFolderSetting, filesVirtualPath);
            ConfigurationPage.SaveAppSettings(appSettings);

            // Creates the physical folder for the virtual path; Directory.CreateDirectory does
            // nothing if the folder already exists.
            Directory.CreateDirectory(FileManagerFolder.GetPhysicalPath(filesVirtualPath));
        }

        /// <summary>
        /// Sets two configuration values through one reused parameterized command, then runs the
        /// schema script and the date script, plus a SQL-only script for server databases. Last, it
        /// generates a new encryption key into the app settings.
        /// </summary>
        private void UpdateDatabaseV5()
        {
            string connectionString = ResolveConnectionString(appSettings[Constants.DataConnectionString]);
            bool isFileDatabase = IsFileDatabase(connectionString);

            OleDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();

            OleDbCommand command = connection.CreateCommand();
            command.CommandText = Constants.UpdateConfigurationScript;
            OleDbParameter param = command.Parameters.Add(Constants.NameParameter, OleDbType.VarWChar, 50);
            OleDbParameter param1 = command.Parameters.Add(Constants.ValueParameter, OleDbType.VarWChar, 255);

            // The same command runs twice with new parameter values, once for each setting.
            param.Value = Constants.MigratedSetting2;
            param1.Value = Constants.MigratedSetting2Value;
            command.ExecuteNonQuery();

            param.Value = Constants.MigratedSetting3;
            param1.Value = Constants.MigratedSetting3Value;
            command.ExecuteNonQuery();

            command = connection.CreateCommand();
            command.CommandText = isFileDatabase ? Constants.V5FileScript : Constants.V5SqlScript;
            command.ExecuteNonQuery();

            command = connection.CreateCommand();
            command.CommandText = Constants.V5DateScript;
            // The date script receives the current local time.
            param = command.Parameters.Add(Constants.DateParameter, OleDbType.Date);
            param.Value = DateTime.Now;
            command.ExecuteNonQuery();

            if (!isFileDatabase)
            {
                command = connection.CreateCommand();
                command.CommandText = Constants.V5SqlOnlyScript;
                command.ExecuteNonQuery();
            }

            connection.Close();

            // A fresh key from CryptoManager.CreateKey(64), upper-cased. It replaces any existing
            // key, or is added if none exists.
            string encryptionKey = CryptoManager.CreateKey(64).ToUpperInvariant();
            if (appSettings[Constants.EncryptionKey] != null)
                appSettings[Constants.EncryptionKey] = encryptionKey;
            else
                appSettings.Add(Constants.EncryptionKey, encryptionKey);

            ConfigurationPage.SaveAppSettings(appSettings);
        }

        /// <summary>
        /// Oldest migration. It runs a cleanup script whose failure is ignored, the schema script
        /// for the database type, and three configuration updates, then sets one app setting to
        /// true and removes an obsolete one.
        /// </summary>
        private void UpdateDatabaseV4()
        {
            string connectionString = ResolveConnectionString(appSettings[Constants.DataConnectionString]);
            bool isFileDatabase = IsFileDatabase(connectionString);

            OleDbConnection connection = new OleDbConnection(connectionString);
            connection.Open();
            OleDbCommand command = connection.CreateCommand();
            try
            {
                command.CommandText = Constants.V4CleanupScript;
                command.ExecuteNonQuery();
            }
            catch { }

            command = connection.CreateCommand();
            command.CommandText = isFileDatabase ? Constants.V4FileScript : Constants.V4SqlScript;
            command.ExecuteNonQuery();

            command = connection.CreateCommand();
            command.CommandText = Constants.UpdateConfigurationScript;
            OleDbParameter param = command.Parameters.Add(Constants.NameParameter, OleDbType.VarWChar, 50);
            OleDbParameter param1 = command.Parameters.Add(Constants.ValueParameter, OleDbType.VarWChar, 255);

            param.Value = Constants.MigratedSetting4;
            // Stored as the string form of the number.
            param1.Value = 16383.ToString();
            command.ExecuteNonQuery();

            param.Value = Constants.MigratedSetting5;
            param1.Value = Constants.MigratedSetting5Value;
            command.ExecuteNonQuery();

            param.Value = Constants.MigratedSetting6;
            param1.Value = Constants.MigratedSetting6Value;
            command.ExecuteNonQuery();

            connection.Close();

            // Set if present, added otherwise, so the key ends up holding the single value
            // Constants.True.
            if (appSettings[Constants.AddedAppSetting] != null)
                appSettings[Constants.AddedAppSetting] = Constants.True;
            else
                appSettings.Add(Constants.AddedAppSetting, Constants.True);

            if (appSettings[Constants.ObsoleteAppSetting] != null)
                appSettings.Remove(Constants.ObsoleteAppSetting);

            ConfigurationPage.SaveAppSettings(appSettings);
        }

        /// <summary>
        /// Checks the key typed on the licence page and throws ApplicationException with a
        /// user-facing message for each failure; ButtonNext_Click shows that message and steps
        /// back.
        /// </summary>
        private void ValidateLicenceKey()
        {
            License license = null;

            try
            {
                license = new License(TextBoxLicenceKey.Text.Trim(), Constants.AppKey);
            }
            catch
            {
                throw new ApplicationException(Resources.ApplicationKeyInvalid);
            }

            // Keys for another product id are refused, as are keys whose product version is below
            // the running major version.
            if (license.ProductID != 1)
                throw new ApplicationException(Resources.ApplicationKeywrong);

            if (license.ProductVersion < version.Major)
                throw new ApplicationException(Resources.ApplicationKeyOldLicence);
        }

        /// <summary>
        /// Returns the parsed old licence, or null when the key is empty or the License constructor
        /// throws.
        /// </summary>
        private License CheckLicenceKeyForUpgrade(string licenceKey)
        {
            License license = null;

            if (!string.IsNullOrEmpty(licenceKey))
            {
                try
                {
                    license = new License(licenceKey, Resources.LicenceKeyFileName, true);
                }
                catch
                {
                    license = null;
                }
            }

            return license;
        }

        /// <summary>
        /// Works out which version the database belongs to. A missing configuration table returns
        /// Constants.False, and a stored version string returns its major and minor digits joined.
        /// Otherwise a chain of probe commands is tried, and each failure points to an older
        /// schema.
        /// </summary>
        private string GetMetaInfo()
        {
            string metaInfo = string.Empty;
            string providerName = appSettings[Constants.DataProvider];

            IDbConnection con;
            IDbCommand cmd;

            // Uses the named ADO.NET provider factory when a provider is set; settings with no
            // provider fall back to OleDb with the resolved path.
            if (!string.IsNullOrEmpty(providerName))
            {
                string connectionString = appSettings[Constants.DataConnectionString];

                con = DbProviderFactories.GetFactory(providerName).CreateConnection();
                con.ConnectionString = connectionString;
                cmd = con.CreateCommand();
            }
            else
            {
                string connectionString = ResolveConnectionString(appSettings[Constants.DataConnectionString]);

                con = new OleDbConnection(connectionString);
                cmd = con.CreateCommand();
            }

            con.Open();

            cmd.CommandText = Constants.ConfigurationExist;
            // The cast needs the scalar to be an Int32.
            int count = (int)cmd.ExecuteScalar();

            if (count == 0)
            {
                //configuration table does not exist.
                con.Close();
                return Constants.False;
            }

            cmd.CommandText = Constants.MetaInfoScript;
            string metaValue = (string)cmd.ExecuteScalar();

            if (!string.IsNullOrEmpty(metaValue))
            {
                con.Close();
                System.Version tempVersion = new System.Version(metaValue); ;
                // Example: "8.0.1" gives Major 8 and Minor 0, so the code is "80"; "10.2" would
                // give "102".
                return (tempVersion.Major.ToString() + tempVersion.Minor.ToString());
            }

            // Probe chain. If the first command succeeds, metaInfo stays empty, and PageLoad shows
            // the LessVersionError label and disables Next. Each failed probe sets a code and
            // tries the next one; if all three fail, a count of 0 from the last query picks
            // Version8 instead of Version7.
            try
            {
                cmd.CommandText = Constants.DataSourceFQDNScript;
                int res = cmd.ExecuteNonQuery();
            }
            catch
            {
                metaInfo = Constants.Version5;
                try
                {
                    cmd.CommandText = Constants.V70Script;
                    int res = cmd.ExecuteNonQuery();
                }
                catch
                {
                    metaInfo = Constants.Version6;

                    try
                    {
                        cmd.CommandText = Constants.V60Script;
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        metaInfo = Constants.Version7;

                        cmd.CommandText = Constants.V51Script;
                        int result = (int)cmd.ExecuteScalar();

                        if (result == 0)
                            metaInfo = Constants.Version8;
                    }
                }
            }

            // Reached only on the probe path; the earlier returns close the connection themselves.
            con.Close();

            return metaInfo;
        }

        /// <summary>
        /// For a file database whose path begins with either app-relative prefix, this swaps that
        /// path in the connection string for the physical path from Server.MapPath. Any other
        /// string is returned unchanged.
        /// </summary>
        private string ResolveConnectionString(string connectionString)
        {
            if (IsFileDatabase(connectionString))
            {
                Match match = Regex.Match(connectionString, Constants.RexPhysicalPath, RegexOptions.IgnoreCase);
                string databaseFileName = match.Groups[1].Value;

                if (databaseFileName.StartsWith(Constants.AppRootPath) || databaseFileName.StartsWith(Constants.useRelativeRoot))
                {
                    // String.Replace swaps every occurrence of the path text in the string.
                    return connectionString.Replace(databaseFileName, HttpContext.Current.Server.MapPath(databaseFileName));
                }
            }

            return connectionString;
        }

        /// <summary>
        /// Extracts the database file path from the connection string and maps app-relative paths
        /// to physical ones, without checking the provider first.
        /// </summary>
        private string GetDatabaseFilePath(string connectionString)
        {
            Match match = Regex.Match(connectionString, Constants.RexPhysicalPath, RegexOptions.IgnoreCase);
            string databaseFileName = match.Groups[1].Value;

            if (databaseFileName.StartsWith(Constants.AppRootPath) || databaseFileName.StartsWith(Constants.useRelativeRoot))
            {
                databaseFileName = HttpContext.Current.Server.MapPath(databaseFileName);
            }

            return databaseFileName;
        }

        /// <summary>
        /// True when the provider named in the connection string equals the file database provider,
        /// ignoring case. If the regex finds no match, the group value is an empty string.
        /// </summary>
        private bool IsFileDatabase(string connectionString)
        {
            Match match = Regex.Match(connectionString, Constants.RexProvider, RegexOptions.IgnoreCase);
            return string.Compare(match.Groups[1].Value, Constants.FileDatabaseProvider, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Opens the database the same way as GetMetaInfo, runs the configuration query and returns
        /// the Value column of its first row, or an empty string when the query returns no rows.
        /// </summary>
        private string GetOldLicenceKey()
        {
            string licenceKey = string.Empty;
            string providerName = appSettings[Constants.DataProvider];

            string connectionString;

            IDbConnection con;
            IDbCommand cmd;

            if (!string.IsNullOrEmpty(providerName))
            {
                connectionString = appSettings[Constants.DataConnectionString];

                con = DbProviderFactories.GetFactory(providerName).CreateConnection();
                con.ConnectionString = connectionString;
                cmd = con.CreateCommand();
            }
            else
            {
                connectionString = ResolveConnectionString(appSettings[Constants.DataConnectionString]);

                con = new OleDbConnection(connectionString);
                cmd = con.CreateCommand();
            }

            con.Open();
            cmd.CommandText = Constants.configuration;

            using (IDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    licenceKey = (string)reader[Constants.Value];
                }
            }

            con.Close();

            return licenceKey;
        }
    }
}
