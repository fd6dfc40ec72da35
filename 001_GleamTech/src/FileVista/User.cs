using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using GleamTech.FileVista.Models;
using GleamTech.Globalization;
using GleamTech.Security;

namespace GleamTech.FileVista
{
    /// <summary>
    /// A signed-in user: the account read from [User], its groups, and the root folders it may use
    /// with their access controls, built from the access control entries of the user and of its groups.
    /// </summary>
    public class User : IPrincipal
    {
        public User(UserModel userModel, string languageName, LogonCredential logonCredential)
        {
            ModelId = userModel.Id;
            Name = userModel.Name;
            FullName = userModel.FullName;
            Type = userModel.Type;
            IsDisabled = userModel.IsDisabled;
            IsLockedOut = userModel.IsLockedOut;
            PasswordNeverExpires = userModel.PasswordNeverExpires;
            CannotChangePassword = userModel.CannotChangePassword;
            ForceChangePassword = userModel.ForceChangePassword;
            PasswordModifiedTime = userModel.PasswordModifiedTime;
            LogonCredential = logonCredential;
            NameInfo = new UserNameInfo(Name);
            Identity = new GenericIdentity(Name, "FileVista");
            LoginTime = DateTime.Now;

            // The language chosen at login wins over the one the user last used; without either the
            // application's defaults apply.
            ChangeCulture(!string.IsNullOrEmpty(languageName) ? languageName : userModel.DisplayCulture, userModel.FormatCulture);

            Groups = new Dictionary<int, Group>();
            foreach (var membership in ApplicationContext.DataContext.UserMembershipGetListByUserId(ModelId))
                Groups[membership.GroupModel.Id] = new Group(membership);

            RootFolders = new Dictionary<string, RootFolder>(StringComparer.OrdinalIgnoreCase);
            var rootFoldersById = new Dictionary<int, RootFolder>();
            foreach (var entry in ApplicationContext.DataContext.GetAccessControlEntryModelsOfUser(ModelId))
            {
                var listModel = entry.ParentAccessControlListModel;

                RootFolder rootFolder;
                if (!rootFoldersById.TryGetValue(listModel.RootFolderId, out rootFolder))
                {
                    rootFolder = new RootFolder(listModel.ParentRootFolderModel, this);
                    rootFoldersById.Add(listModel.RootFolderId, rootFolder);
                    RootFolders[rootFolder.Name] = rootFolder;
                }

                AccessControl accessControl;
                if (!rootFolder.AccessControls.TryGetValue(listModel.Path, out accessControl))
                {
                    accessControl = new AccessControl(entry);
                    rootFolder.AccessControls.Add(listModel.Path, accessControl);
                    rootFolder.InheritanceTree.AddNode(listModel.Path, accessControl);
                }
                else
                    accessControl.CombineExplicit(entry);
            }

            foreach (var rootFolder in rootFoldersById.Values)
                rootFolder.InheritanceTree.Cascade();
        }

        public int ModelId { get; private set; }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public UserType Type { get; private set; }

        public UserNameInfo NameInfo { get; private set; }

        /// <summary>
        /// The Windows credentials the user signed in with (null for application users and for
        /// trusted logins); root folders on physical locations are reached with them.
        /// </summary>
        public LogonCredential LogonCredential { get; private set; }

        public DateTime LoginTime { get; private set; }

        public bool IsDisabled { get; private set; }

        public bool IsLockedOut { get; private set; }

        public bool PasswordNeverExpires { get; private set; }

        public bool CannotChangePassword { get; private set; }

        public bool ForceChangePassword { get; private set; }

        public DateTime PasswordModifiedTime { get; private set; }

        public CultureInfo DisplayCulture { get; private set; }

        public CultureInfo FormatCulture { get; private set; }

        public Language Language { get; private set; }

        public bool IsTrialReminded { get; set; }

        public bool LoggedInByExternal { get; set; }

        public bool LoggedInByWindows { get; set; }

        public IDictionary<int, Group> Groups { get; private set; }

        /// <summary>
        /// The user's root folders by their name (after the user variables are replaced).
        /// </summary>
        public IDictionary<string, RootFolder> RootFolders { get; private set; }

        public IIdentity Identity { get; private set; }

        /// <summary>
        /// "Administrator" for a member of the Administrators group, "GroupManager" for a manager of
        /// any group.
        /// </summary>
        public bool IsInRole(string role)
        {
            switch (role)
            {
                case "Administrator":
                    return Groups.ContainsKey(ApplicationContext.Settings.AdministratorsGroupId);
                case "GroupManager":
                    foreach (var group in Groups.Values)
                        if (group.IsManager)
                            return true;
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stores the password state of the account, unlocked, and keeps it on this user.
        /// </summary>
        public void SetPasswordState(bool passwordNeverExpires, bool cannotChangePassword, bool forceChangePassword, DateTime passwordModifiedTime)
        {
            var dataContext = ApplicationContext.DataContext;
            using (var connection = dataContext.OpenConnection())
                dataContext.Update(connection, new UserModel
                    {
                        PasswordNeverExpires = passwordNeverExpires,
                        CannotChangePassword = cannotChangePassword,
                        ForceChangePassword = forceChangePassword,
                        PasswordModifiedTime = passwordModifiedTime,
                        IsLockedOut = false
                    },
                    u => u.PasswordNeverExpires,
                    u => u.CannotChangePassword,
                    u => u.ForceChangePassword,
                    u => u.PasswordModifiedTime,
                    u => u.IsLockedOut,
                    w => w.Id == ModelId);

            PasswordNeverExpires = passwordNeverExpires;
            CannotChangePassword = cannotChangePassword;
            ForceChangePassword = forceChangePassword;
            PasswordModifiedTime = passwordModifiedTime;
            IsLockedOut = false;
        }

        /// <summary>
        /// Sets the user's display and format cultures (each falls back to the application's default)
        /// and the language of the display culture.
        /// </summary>
        public void ChangeCulture(string displayCultureName, string formatCultureName)
        {
            DisplayCulture = !string.IsNullOrEmpty(displayCultureName)
                ? LanguageManager.Get("FileVista").FindClosestCulture(displayCultureName, false)
                : ApplicationContext.DefaultDisplayCulture;
            FormatCulture = !string.IsNullOrEmpty(formatCultureName)
                ? CultureInfo.GetCultureInfo(formatCultureName)
                : ApplicationContext.DefaultFormatCulture;
            Language = LanguageManager.GetLinkedLanguage(DisplayCulture);
        }
    }
}
