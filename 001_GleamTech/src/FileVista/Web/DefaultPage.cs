using System;
using System.IO;
using System.Web;
using GleamTech.IO;
using GleamTech.Web;
using GleamTech.Web.UI;

namespace GleamTech.FileVista.Web
{
    /// <summary>
    /// The main page: the file manager over the root folders the signed-in user's access control
    /// grants, with links to administration (administrators and group managers) and to log out.
    /// </summary>
    public class DefaultPage : ApplicationPage
    {
        protected string UserTitle;
        protected string UserFullName;
        protected string AdministrationUrl;
        protected string LogoutAction;
        protected string LoginUrl;

        protected FileManager FileManager;

        protected override void PageLoad(object sender, EventArgs e)
        {
            UserTitle = Language.GetEntry("FileVista.Label.LoggedInAs", User.Name);
            UserFullName = HttpUtility.HtmlEncode(string.IsNullOrEmpty(User.FullName) ? User.Name : User.FullName);
            // Only administrators and group managers may open the administration page.
            if (User.IsInRole("Administrator") || User.IsInRole("GroupManager"))
                AdministrationUrl = FileVistaConfiguration.GetUrl("administration.aspx");
            // Users signed in externally or through Windows get no logout option.
            if (!User.LoggedInByExternal && !User.LoggedInByWindows)
                LogoutAction = (string)FileVistaConfiguration.ActionHandlerPath("Logout");
            LoginUrl = FileVistaConfiguration.GetUrl("login.aspx");

            var settings = ApplicationContext.Settings;
            // The plain client posts its uploads with the Browser method; another is used only when
            // the settings do not offer Browser.
            FileManager.UploadMethod = settings.UploadMethods == null || settings.UploadMethods.Count == 0 || settings.UploadMethods.Contains(UploadMethod.Browser)
                ? UploadMethod.Browser
                : settings.UploadMethods[0];
            FileManager.ShowFileExtensions = settings.ShowFileExtensions;
            FileManager.ShowSystemTypeDescriptions = settings.ShowSystemTypeDescriptions;
            FileManager.ShowHiddenFilesAndFolders = settings.ShowHiddenFilesAndFolders;
            FileManager.ShowSystemFilesAndFolders = settings.ShowSystemFilesAndFolders;
            FileManager.MaxZipFileSize = settings.MaxSizeToCompress == null ? string.Empty : ToSizeText(settings.MaxSizeToCompress);
            // The control takes an existing folder, so the configured one is made when missing.
            if (!string.IsNullOrWhiteSpace(settings.TemporaryFilesLocation))
            {
                var temporaryFolder = FileManagerFolder.GetPhysicalPath(settings.TemporaryFilesLocation);
                Directory.CreateDirectory(temporaryFolder);
                FileManager.TemporaryFolder = temporaryFolder;
            }
            FileManager.Language = User.DisplayCulture.Name;

            foreach (var rootFolder in User.RootFolders.Values)
                FileManager.RootFolders.Add(CreateRootFolder(rootFolder));

            FileManager.Failed += ApplicationContext.FileManager_Failed;
            FileManager.Listed += ApplicationContext.FileManager_Listed;
            FileManager.Created += ApplicationContext.FileManager_Created;
            FileManager.Deleted += ApplicationContext.FileManager_Deleted;
            FileManager.Renamed += ApplicationContext.FileManager_Renamed;
            FileManager.Copied += ApplicationContext.FileManager_Copied;
            FileManager.Moved += ApplicationContext.FileManager_Moved;
            FileManager.Compressed += ApplicationContext.FileManager_Compressed;
            FileManager.Extracted += ApplicationContext.FileManager_Extracted;
            FileManager.Uploaded += ApplicationContext.FileManager_Uploaded;
            FileManager.Downloaded += ApplicationContext.FileManager_Downloaded;

            // The state is dropped from the session when the user logs out.
            ApplicationContext.BindFileManagerState(User, FileManager.InstanceID);
        }

        /// <summary>
        /// The control's root folder for a root folder of the user: the access control of its root
        /// path, and one subfolder for each access control of a path below it (already combined with
        /// the inherited ones).
        /// </summary>
        private static FileManagerRootFolder CreateRootFolder(RootFolder rootFolder)
        {
            var fileManagerRootFolder = new FileManagerRootFolder(rootFolder.Name, string.Empty) { Location = rootFolder.Location, ID = rootFolder.ModelId };

            foreach (var accessControl in rootFolder.AccessControls.Values)
            {
                var relativeName = accessControl.Path.Trim(FileManagerAccessControl.Separator);
                ApplyAccessControl(relativeName.Length == 0
                    ? fileManagerRootFolder
                    : fileManagerRootFolder.AddSubfolder(relativeName, 0, true, 0, QuotaUnit.KB, string.Empty), accessControl);
            }

            return fileManagerRootFolder;
        }

        private static void ApplyAccessControl(FileManagerFolder folder, AccessControl accessControl)
        {
            folder.Permissions = accessControl.AllowedPermissions & ~accessControl.DeniedPermissions;

            if (accessControl.LimitDiskUsage == true && accessControl.Quota != null)
                folder.Quota = ToSizeText(accessControl.Quota);

            if (accessControl.RestrictFileTypes == true)
            {
                folder.AllowedFileTypes = accessControl.AllowedFileTypes?.ToString();
                folder.DeniedFileTypes = accessControl.DeniedFileTypes?.ToString();
            }
        }

        /// <summary>
        /// A size as the control reads it ("10 MB"): it counts in KB and up, so a size in bytes is
        /// given in whole KB, rounded up.
        /// </summary>
        private static string ToSizeText(ByteSizeValue value)
        {
            return value.Unit == ByteSizeUnit.Bytes ? (value.Size + 1023) / 1024 + " KB" : value.Size + " " + value.Unit;
        }
    }
}
