using System;
using System.Collections.Generic;
using GleamTech.Cryptography;
using GleamTech.FileSystems;
using GleamTech.FileVista.Models;
using GleamTech.IO;
using GleamTech.Web;
using GleamTech.Web.UI;

namespace GleamTech.FileVista.Web
{
    public partial class ConfigurationPage
    {
        /// <summary>
        /// The last step of the wizard, on the database that step 2 created and tested: creates the
        /// administrator, the Administrators group with the administrator in it, the default settings
        /// (licensed in trial mode, whose 30 days start now), the first root folder with full
        /// permissions for the Administrators group, then writes FileVista.config and initializes the
        /// application from it. Returns true when it fails (the error is shown to the user), false
        /// when the configuration is complete.
        /// </summary>
        private bool FinishConfigurationWizard()
        {
            try
            {
                // Provider name and connection string come from the hidden fields.
                // TestConnectionString fills those only after every check passes, so the text
                // boxes are not used here.
                var dbProvider = FieldProvider.Value;
                var dbConnectionString = FieldConnectionString.Value;
                // A new key is made on each run. The DataContext below and FileVista.config
                // receive the same key.
                var authenticationKey = CryptoManager.CreateRandomKey(32);
                var dataContext = new DataContext(dbProvider, dbConnectionString, authenticationKey);

                // The administrator is created first, because the group membership below needs its
                // id.
                var administratorId = dataContext.CreateUser(TextBoxAdministrator.Text, "Administrator", string.Empty,
                    "Built-in account for administering the application", TextBoxPassword.Text, true, false, false, false);

                // The group has to exist before the root folder, whose access entry refers to its
                // id, and before the settings, which store that id as AdministratorsGroupId.
                var administratorsGroupId = dataContext.CreateGroup("Administrators", "Members can administer the application", 0,
                    new[] { new MembershipModel { UserId = administratorId, IsGroupManager = false } });

                var settings = new Settings
                {
                    DbSchemaVersion = FileVistaConfiguration.AssemblyInfo.DbSchemaVersion,
                    LicenseMode = LicenseMode.Trial,
                    LicenseKey = string.Empty,
                    TrialCode = ApplicationContext.EncryptInstallTime(false),
                    AdministratorsGroupId = administratorsGroupId,
                    ApplicationTitle = "FileVista",
                    DisplayCulture = DisplayLanguagesDropDownList.SelectedValue,
                    FormatCulture = FormatLanguagesDropDownList.SelectedValue,
                    MaximumPasswordAge = 90,
                    MaximumInvalidLoginAttempts = 5,
                    BaseUrl = string.Empty,
                    UploadMethods = UploadMethodList.Parse("Ajax,Browser"),
                    ShowFileExtensions = true,
                    ShowSystemTypeDescriptions = false,
                    ShowHiddenFilesAndFolders = false,
                    ShowSystemFilesAndFolders = false,
                    DownloadOnDoubleClick = false,
                    CheckboxSelectionEnabled = false,
                    TemporaryFilesLocation = "~/App_Data/Temporary",
                    LogEvents = (EventTypes)EventSetTypes.All,
                    LogSize = 10000,
                    LogClearDays = 30,
                    SendEmailNotifications = false,
                    FromEmailAddress = string.Empty,
                    EmailDeliveryMethod = "SmtpServer",
                    SmtpHost = "localhost",
                    SmtpPort = 25,
                    SmtpAuthentication = "Anonymous",
                    SmtpUserName = string.Empty,
                    SmtpPassword = string.Empty,
                    SmtpUseSsl = false,
                    EmailPickupLocation = "~/App_Data/Email",
                    ViewLayout = ViewLayout.LargeIcons,
                    ExcludedExtensionsForPreview = string.Empty,
                    MaximumPublicLinkAge = 0,
                    MaximumPublicLinkHits = 0
                };
                dataContext.CreateSettings(settings.ToSettingModels());
                // The settings dialog saves only while the temporary files folder exists.
                System.IO.Directory.CreateDirectory(GleamTech.AspNet.Hosting.ResolvePhysicalPath(settings.TemporaryFilesLocation));

                // A missing root folder is created, so a new path such as
                // ~/App_Data/TestRootFolder exists before its record is saved.
                var rootFolderLocation = Location.Parse(TextBoxRFPath.Text);
                using (var fileSystem = rootFolderLocation.GetFileSystem())
                    if (!fileSystem.Exists())
                        fileSystem.Create();

                dataContext.CreateRootFolder(TextBoxRFName.Text, TextBoxRFPath.Text, string.Empty, new[]
                {
                    new AccessControlListModel
                    {
                        // The single ACL at the root path gives rights only to the Administrators
                        // group: Full as an int flag mask, nothing denied, no notifications.
                        Path = AccessControlListModel.RootPath,
                        Inherit = false,
                        AccessControlEntryModels = new List<AccessControlEntryModel>
                        {
                            new AccessControlEntryModel
                            {
                                GroupId = administratorsGroupId,
                                AllowedPermissions = (int)PermissionSetType.Full,
                                DeniedPermissions = 0,
                                AllowedNotifications = 0,
                                DeniedNotifications = 0
                            }
                        }
                    }
                });

                // FileVista.config is written only after the database content exists. Its
                // DbSchemaVersion is the same value stored in the settings.
                var configuration = new FileVistaConfiguration
                {
                    DbProvider = dbProvider,
                    DbConnectionString = dbConnectionString,
                    DbSchemaVersion = FileVistaConfiguration.AssemblyInfo.DbSchemaVersion,
                    AuthenticationKey = authenticationKey,
                    RecoveryModeEnabled = false,
                    DemoMode = new DemoMode()
                };
                // Uses the same temporary write access to the config folder that step 1 checked.
                using (new TemporaryFolder(FileVistaConfiguration.DefaultConfigFilePath.Parent()).Access(true))
                    configuration.Save((string)FileVistaConfiguration.DefaultConfigFilePath);

                ApplicationContext.Reinitialize();

                return false;
            }
            catch (Exception ex)
            {
                // Only ex.Message reaches the user. The onload script shows it after the page is
                // returned.
                ClientMessage.Value = "Error occured while completing the configuration:\n\n" + ex.Message;
                BodyTag.Attributes["onload"] = "showClientMessage()";

                // True makes ButtonNext_Click move back to step 3.
                return true;
            }
        }
    }
}
