/*
 * Holds the application's shared state in static members and sends its events to the event log and
 * to notification mail. A static constructor watches the configuration file and reloads it when it
 * changes. Initialize then loads settings from the database and checks the license once, under a
 * lock. Most file manager and login handlers build a plain-text description, write it through
 * LogEvent when the matching EventTypes bit is set, and hand it to SendNotificationMail. That
 * method mails subscribers on a background thread, using notification trees cached from the ACL
 * entries. A map from user names to file manager state ids lets those session entries be dropped
 * at logout.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using GleamTech.AspNet;
using GleamTech.Globalization;
using GleamTech.IO;
using GleamTech.Cryptography;
using GleamTech.FileVista.Models;
using GleamTech.Web.UI;
using System.Net.Mail;
using System.Net;
using System.Web;
using System.Security;
using System.IO;
using System.Xml;
using GleamTech.FileUltimate;
using GleamTech.Configuration;
using GleamTech.Web;
using HashidsNet;

namespace GleamTech.FileVista
{
    /// <summary>
    /// Being static, every member is shared by all requests in the application domain, so a value
    /// set here is seen by every user at once.
    /// </summary>
    public static class ApplicationContext
    {
        /// <summary>
        /// Set only after LoadSettings and InitializeLicense both succeed. The context overload of
        /// LogUnhandledException reads it to skip logging while Settings may still be unset.
        /// </summary>
        private static bool _initialized;
        private static readonly object _initializationLock = new object();
        private static FileChangeMonitor _changeMonitor;

        /// <summary>
        /// Runs once before the class is first used, so the configuration file is watched from the
        /// start, even before Initialize has run.
        /// </summary>
        static ApplicationContext()
        {
            SetChangeMonitorPath(FileVistaConfiguration.DefaultConfigFilePath);
        }

        public static void Initialize()
        {
            // The check and the load share one lock, so concurrent first requests run LoadSettings
            // and InitializeLicense only once. Later callers return as soon as the flag is set.
            lock (_initializationLock)
            {
                if (_initialized)
                    return;

                // If either step throws, for example on a database error or when there are too
                // many users for the license, the flag stays false and the next call to Initialize
                // retries from the beginning.
                LoadSettings();
                InitializeLicense();

                _initialized = true;
            }
        }

        public static void Reinitialize()
        {
            // Rereads the configuration file first. The flag is then cleared so that Initialize
            // loads settings and checks the license again against the fresh values.
            ReloadConfig(FileVistaConfiguration.DefaultConfigFilePath);
            _initialized = false;
            Initialize();
        }

        private static void SetChangeMonitorPath(PhysicalPath filePath)
        {
            // Any earlier monitor is disposed before the new one is made, so a single monitor
            // watches the file.
            if (_changeMonitor != null)
                _changeMonitor.Dispose();

            // ReloadConfig is passed as the callback, with a 200 ms interval.
            _changeMonitor = new FileChangeMonitor(filePath, ReloadConfig, TimeSpan.FromMilliseconds(200));
        }

        private static void ReloadConfig(PhysicalPath filePath)
        {
            // Any exception while reading or loading is swallowed by the empty catch, so a failed
            // reload never reaches the caller or the monitor that triggered it.
            try
            {
                // The file is read before the values are cleared, so one that is locked or
                // malformed while it is edited leaves them in place. Clearing before loading
                // ensures keys removed from the file do not survive. If the file is missing, the
                // configuration stays empty, which IsConfigurationRequired then reports.
                if (File.Exists(filePath))
                    new XmlDocument().Load(filePath);

                FileVistaConfiguration.Current.Clear();

                if (File.Exists(filePath))
                    FileVistaConfiguration.Current.Load(filePath);
            }
            catch { }
        }

        public static bool IsConfigurationRequired
        {
            get
            {
                // Either condition alone is enough: a blank connection string, or no configuration
                // file at the default path.
                return string.IsNullOrWhiteSpace(FileVistaConfiguration.Current.DbConnectionString) || 
                    !File.Exists(FileVistaConfiguration.DefaultConfigFilePath);
            }
        }

        public static bool IsUpdateRequired
        {
            get
            {
                // Any difference counts, whether the stored schema version is older or newer than
                // the one the assembly expects.
                return FileVistaConfiguration.Current.DbSchemaVersion != FileVistaConfiguration.AssemblyInfo.DbSchemaVersion;
            }
        }

        public static void LoadSettings()
        {
            // Settings must be assigned first, because the two cultures, the language and
            // LoadLogSize all read from it.
            Settings = new Settings(DataContext.GetSettings());
            DefaultDisplayCulture = CultureInfo.GetCultureInfo(Settings.DisplayCulture);
            DefaultFormatCulture = CultureInfo.GetCultureInfo(Settings.FormatCulture);
            // The default language is linked to the display culture, not the format culture.
            DefaultLanguage= LanguageManager.GetLinkedLanguage(DefaultDisplayCulture);
            
            // A blank location leaves the temporary folder of the shared configuration unchanged.
            // Otherwise the setting is resolved to a physical path before it is stored.
            if (!string.IsNullOrWhiteSpace(Settings.TemporaryFilesLocation))
                GleamTechConfiguration.Current.TemporaryFolder = (string)Hosting.ResolvePhysicalPath(Settings.TemporaryFilesLocation);

            LoadLogSize();
        }

        public static void LoadLogSize()
        {
            // The count is read only when at least one event type is logged. With EventTypes.None
            // it keeps its previous value, which is 0 at start.
            if (Settings.LogEvents > EventTypes.None)
                _dbEventCount = DataContext.GetNumberOfEvents();
        }

        internal static void InitializeLicense()
        {
            // Trial allows 5 users and has no License object. Purchased builds a License from the
            // stored key and takes the user total of its edition. Any other mode returns before
            // users are counted, leaving License and MaximumUsers as they were.
            switch (Settings.LicenseMode)
            {
                case LicenseMode.Trial:
                    License = null;
                    MaximumUsers = 5;
                    break;

                case LicenseMode.Purchased:
                    License = new License(Settings.LicenseKey, FileVistaConfiguration.AssemblyInfo, false);
                    MaximumUsers = License.EditionTotalUsers;
                    break;

                default:
                    return;
            }

            var numberOfUsers = DataContext.GetNumberOfUsers();
            // Example: a trial with 7 users gives 7 > 5, so this throws with "Trial License" in
            // the message. The throw happens inside Initialize, so the application stays
            // uninitialized until users are deleted.
            if (numberOfUsers > MaximumUsers)
                throw new ApplicationException(string.Format("Number of users ({0}) exceeds maximum users limit ({1}) of the license type ({2}). Please delete the users in excess to activate the license.",
                    numberOfUsers, MaximumUsers, License != null ? License.EditionName : "Trial License"));
        }

        public static AuthenticationManager AuthenticationManager
        {
            get
            {
                // Created on first access and then reused by every later caller.
                if (_authenticationManager != null)
                    return _authenticationManager;

                _authenticationManager = new AuthenticationManager();
                return _authenticationManager;
            }
        }

        public static DataContext DataContext
        {
            get
            {
                if (_dataContext != null)
                    return _dataContext;

                // Built once, from the provider, connection string and authentication key present
                // at first access. Later configuration reloads do not replace this instance.
                _dataContext = new DataContext(
                    FileVistaConfiguration.Current.DbProvider,
                    FileVistaConfiguration.Current.DbConnectionString,
                    FileVistaConfiguration.Current.AuthenticationKey);

                return _dataContext;
            }
        }

        public static Settings Settings { get; private set; }

        public static int MaximumUsers { get; private set; }

        internal static License License { get; private set; }

        public static CultureInfo DefaultDisplayCulture { get; private set; }

        public static CultureInfo DefaultFormatCulture { get; private set; }

        public static Language DefaultLanguage { get; private set; }

        public static IEnumerable<CultureInfo> AvailableDisplayCultures
        {
            get
            {
                // The same culture set that FindMatchingBrowserLanguage searches, so a language
                // picked from this list can also be matched from a browser.
                return LanguageManager.Get("FileVista").Cultures;
            }
        }

        public static string FindMatchingBrowserLanguage(HttpContext context)
        {
            // UserLanguages holds the Accept-Language entries in header order and is null when the
            // request has no such header.
            var userLanguages = context.Request.UserLanguages;
            if (userLanguages == null)
                return null;

            var cultureManager = LanguageManager.Get("FileVista");

            foreach (var userLanguage in userLanguages)
            {
                // Drops the quality part of an entry: "de-DE;q=0.8" becomes "de-DE".
                var userCultureName = userLanguage.
                    Split(new[] { ';' })[0];

                //Find closest culture with neutrals allowed
                var matchingCulture = cultureManager.FindClosestCulture(userCultureName, true);

                // The first browser language with any match wins, so header order decides. The
                // method returns null when none of them match.
                if (matchingCulture != null)
                    return matchingCulture.Name;
            }

            return null;
        }

        public static void LogEvent(EventTypes eventType, string user, string description)
        {
            // The count is checked before each insert. Example: with LogSize 1000 and a count of
            // 1001, events older than LogClearDays are deleted and the count is read again from
            // the database, so it reflects what the deletion actually removed.
            if (_dbEventCount > Settings.LogSize)
            {
                DataContext.DeleteOldEvents(Settings.LogClearDays);
                _dbEventCount = DataContext.GetNumberOfEvents();
            }

            DataContext.CreateEvent((int)eventType, user, description);
            // Incremented locally rather than recounted, so the database is counted only when the
            // limit has been passed.
            _dbEventCount++;
        }

        public static SmtpClient CreateCustomSmtpClient(Settings settings)
        {
            // Built from the Settings passed in, which need not be the current ones, so any
            // Settings instance can be turned into a client.
            var smtpClient = new SmtpClient();

            // An unrecognised delivery method leaves the client with its default settings.
            switch (settings.EmailDeliveryMethod)
            {
                case "SmtpServer":
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;

                    try
                    {
                        // Wrapped so that a host name the client rejects surfaces as an
                        // ApplicationException, with the original as the inner exception.
                        smtpClient.Host = settings.SmtpHost;
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("Cannot set SMTP server name.", ex);
                    }

                    try
                    {
                        smtpClient.Port = settings.SmtpPort;
                    }
                    catch (Exception ex)
                    {
                        // Under partial trust the port setter can throw SecurityException. That
                        // exception is swapped for one naming the likely cause, and is then
                        // wrapped like any other failure.
                        if (ex is SecurityException)
                            ex = new ApplicationException("Unable to use a port other than 25 due to restricted permissions (Medium Trust).");

                        throw new ApplicationException("Cannot set SMTP server port.", ex);
                    }

                    // Anonymous clears the credentials, Windows uses the process's default
                    // credentials, and Custom uses the stored user name and password. Any other
                    // value leaves the credential properties untouched.
                    switch (settings.SmtpAuthentication)
                    {
                        case "Anonymous":
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = null;
                            break;

                        case "Windows":
                            smtpClient.UseDefaultCredentials = true;
                            break;

                        case "Custom":
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = new NetworkCredential(settings.SmtpUserName, settings.SmtpPassword);
                            break;
                    }

                    smtpClient.EnableSsl = settings.SmtpUseSsl;

                    break;

                case "SpecifiedPickupDirectory":
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    // The stored pickup location is a forward-slash path resolved to a physical
                    // folder. The host is set even though no network connection is made.
                    smtpClient.PickupDirectoryLocation = Hosting.ResolvePhysicalPath((ForwardSlashPath)settings.EmailPickupLocation, null);
                    smtpClient.Host = "localhost";
                    break;

                case "PickupDirectoryFromIis":
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.PickupDirectoryFromIis;
                    smtpClient.Host = "localhost";   //Only required to make PickupDirectoryFromIis work
                    break;
            }

            return smtpClient;
        }

        public static SmtpClient CreateSmtpClient()
        {
            try
            {
                // Uses the current Settings. Any failure is rewrapped with a hint to check the
                // SMTP settings, and the original is kept as the inner exception.
                return CreateCustomSmtpClient(Settings);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("\n\nUnable to initialize SMTP settings." +
                    "\nPlease check SMTP configuration on the Application Settings dialog.\n\n", ex);
            }
        }

        private static void SendNotificationMail(NotificationTypes notificationType, int currentUserId, string currentUserName,
            string description, int rootFolderId, string path, string ipAddress = null)
        {
            // The work sits in a delegate so the request does not wait on database reads or SMTP.
            // It finds the tree for the root folder, then the entry list for the path, and returns
            // quietly if either is missing.
            Action asyncCallback = delegate
            {
                NotificationTree notificationTree;
                if (!GetNotificationTrees().TryGetValue(rootFolderId, out notificationTree))
                    return;

                var entryList = notificationTree.GetEntryList(path);
                if (entryList == null)
                    return;

                SmtpClient smtpClient = null;
                NotificationMail mail = null;

                try
                {
                    foreach (var entry in entryList.Entries)
                    {
                        var userId = entry.Key;
                        var notificationEntry = entry.Value;

                        // Recipients are the subscribers on the path, other than the acting user,
                        // who asked for this notification type and have an email address.
                        if (userId != currentUserId &&
                            notificationEntry.CheckNotification(notificationType) &&
                            !string.IsNullOrEmpty(notificationEntry.Email))
                        {
                            // The client and the message are created lazily and once, so nothing
                            // is built when there is no recipient, and all recipients share them.
                            if (smtpClient == null)
                                smtpClient = CreateSmtpClient();

                            if (mail == null)
                                mail = new NotificationMail(DefaultLanguage, Settings.FromEmailAddress, notificationType, currentUserName, ipAddress, description);

                            // A bad address or send failure for one recipient is swallowed so
                            // the remaining recipients are still tried.
                            try
                            {
                                using (var mailMessage = mail.GetMailMessage(notificationEntry.Email, notificationEntry.Name, notificationEntry.FullName))
                                    smtpClient.Send(mailMessage);
                            }
                            catch
                            {
                                //Sink SMTP failures here.
                            }
                        }
                    }
                }
                finally
                {
                    // Disposed in finally, so the client is released even when building a later
                    // message throws after the client exists.
                    if (smtpClient != null)
                        smtpClient.Dispose();
                }
            };

            // BeginInvoke runs the delegate on a thread pool thread and returns at once. EndInvoke
            // rethrows whatever escaped the delegate, such as a database or SMTP setup error. It
            // is logged with only the user name, since that thread has no HttpContext.
            asyncCallback.BeginInvoke(ar =>
            {
                try
                {
                    asyncCallback.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    LogUnhandledException(currentUserName, ex);
                }
            }, null);
        }

        public static void RefreshNotificationTrees()
        {
            // Only marks the trees stale. The rebuild happens on the next GetNotificationTrees
            // call, that is, when the next notification is sent.
            lock (_notificationTreesLock)
                _isNotificationTreeDirty = true;
        }

        /// <summary>
        /// The trees are rebuilt from the database on first use and after RefreshNotificationTrees.
        /// Otherwise the cached dictionary is returned as is. The lock keeps other threads from
        /// reading a dictionary that is still being filled, and makes a refresh during a rebuild
        /// wait for it, so that refresh is not lost when the rebuild clears the flag.
        /// </summary>
        private static Dictionary<int, NotificationTree> GetNotificationTrees()
        {
            lock (_notificationTreesLock)
            {
                if (!_isNotificationTreeDirty && _notifyTrees != null)
                    return _notifyTrees;

                var notifyTrees = new Dictionary<int, NotificationTree>();

                // Entries are grouped by root folder id, then by ACL path. Each tree holds one
                // entry list per path, created from the first ACL entry seen for that path.
                foreach (var entry in DataContext.GetAclEntries())
                {
                    NotificationTree notificationTree;
                    if (!notifyTrees.TryGetValue(entry.ParentAccessControlListModel.RootFolderId, out notificationTree))
                    {
                        notificationTree = new NotificationTree();
                        notifyTrees.Add(entry.ParentAccessControlListModel.RootFolderId, notificationTree);
                    }

                    NotificationEntryList entryList;
                    if (!notificationTree.EntryLists.TryGetValue(entry.ParentAccessControlListModel.Path, out entryList))
                    {
                        entryList = new NotificationEntryList(entry);
                        notificationTree.EntryLists.Add(entry.ParentAccessControlListModel.Path, entryList);
                    }

                    // An entry with user id 0 still creates its path's list and node but adds no
                    // recipient. Several entries for the same user on one path are merged by
                    // CombineExplicit instead of being added twice.
                    if (entry.UserModel.Id != 0)
                    {
                        NotificationEntry notificationEntry;
                        if (!entryList.Entries.TryGetValue(entry.UserModel.Id, out notificationEntry))
                        {
                            notificationEntry = new NotificationEntry(entry);
                            entryList.Entries.Add(entry.UserModel.Id, notificationEntry);
                        }
                        else
                            notificationEntry.CombineExplicit(entry);
                    }

                    notificationTree.InheritanceTree.AddNode(entry.ParentAccessControlListModel.Path, entryList);
                }

                // Cascade runs only after the entries of every tree have been added, so each tree
                // has all of its paths in place before it cascades.
                foreach (var notificationTree in notifyTrees.Values)
                    notificationTree.InheritanceTree.Cascade();

                // The trees are kept and the dirty flag is cleared only after a successful build.
                // If the database read throws, the next call tries again.
                _notifyTrees = notifyTrees;
                _isNotificationTreeDirty = false;

                return _notifyTrees;
            }
        }

        /// <summary>
        /// Does nothing, so expanding a folder is neither logged nor mailed.
        /// </summary>
        internal static void FileManager_Expanded(object sender, FileManagerExpandedEventArgs e)
        {
        }

        internal static void FileManager_Listed(object sender, FileManagerListedEventArgs e)
        {
            // A refresh returns before anything is logged or mailed.
            if (e.IsRefresh)
                return;

            // Most file manager handlers below follow this pattern. They read the signed-in User
            // from the request, build a tab-indented description, log it when the matching bit is
            // set in Settings.LogEvents, find the root folder id through the user's RootFolders by
            // root name, and send mail when notifications are on.
            var currentUser = (User)HttpContext.Current.User;
            var description = "Path: \n\t" + e.Folder.FullPath + "\n";

            // Bit test: with LogEvents set to Browse | Upload this logs the listing; with only
            // Upload set it does not.
            if ((Settings.LogEvents & EventTypes.Browse) == EventTypes.Browse)
                LogEvent(EventTypes.Browse, currentUser.Name, description);

            // This id and e.Folder.Path together select the tree and the entry list inside
            // SendNotificationMail.
            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            // Only send email notification for first-time list event.
            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnBrowse, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Failed(object sender, FileManagerFailedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            // The failed action's name, its folder when known, and each of its parameters are
            // written one per line.
            var description = "Failed Action: \n\t" + e.FailedActionInfo.Name + "\n";
            if (e.Folder != null)
                description += "Path: \n\t" + e.Folder.FullPath + "\n";

            description += "Parameters: \n";
            // Parameters is cast to a string-keyed dictionary. Null values print as "<null>" and
            // string arrays are joined, so { "a.txt", "b.txt" } becomes "a.txt, b.txt".
            foreach (var item in (Dictionary<string, object>)e.FailedActionInfo.Parameters)
            {
                description += "\t" + item.Key + ": ";

                if (item.Value == null)
                    description += "<null>";
                else if (item.Value is string[])
                    description += string.Join(", ", (string[])item.Value);
                else
                    description += item.Value;  //String representation uses CurrentCulture.ToString()

                description += "\n";
            }

            // Each newline in the exception text gets a tab after it, so the stack trace stays
            // indented under "Error:".
            description += "Error: \n\t" + e.Exception.ToString().Replace("\n", "\n\t") + "\n";
            // Any Data pairs attached to the exception follow as "key: value" lines.
            if (e.Exception.Data.Count > 0)
            {
                description += "Exception extra details:\n";

                foreach (var item in e.Exception.Data)
                {
                    var entry = (DictionaryEntry)item;
                    description += string.Format("{0}: {1}\n", entry.Key, entry.Value);
                }

                description += "\n";
            }

            if ((Settings.LogEvents & EventTypes.Failure) == EventTypes.Failure)
                LogEvent(EventTypes.Failure, currentUser.Name, description);

            // Without a folder there is no root folder to look up, so the failure is logged but
            // not mailed.
            if (e.Folder == null)
                return;

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnFailure, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Created(object sender, FileManagerCreatedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            // e.ItemName is the created folder. The mail goes to subscribers of the folder it was
            // created in.
            description += "Created Folder: \n\t" + e.ItemName + "\n";

            if ((Settings.LogEvents & EventTypes.Create) == EventTypes.Create)
                LogEvent(EventTypes.Create, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnCreate, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Deleted(object sender, FileManagerDeletedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Deleted Items: \n";
            // One line per deleted item. The path shown is the folder the items were in.
            foreach (var itemName in e.ItemNames)
                description += "\t" + itemName + "\n";

            if ((Settings.LogEvents & EventTypes.Delete) == EventTypes.Delete)
                LogEvent(EventTypes.Delete, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnDelete, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Renamed(object sender, FileManagerRenamedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Old Item Name: \n\t" + e.ItemName + "\n";
            // Both the old and the new name are kept, so the log shows the rename in full.
            description += "New Item Name: \n\t" + e.ItemNewName + "\n";

            if ((Settings.LogEvents & EventTypes.Rename) == EventTypes.Rename)
                LogEvent(EventTypes.Rename, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnRename, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Copied(object sender, FileManagerCopiedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            // The description leads with the target folder and lists the source names and target
            // names separately.
            var description = "Path: \n\t" + e.TargetFolder.FullPath + "\n";
            description += "From Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Copied Items: \n";
            foreach (var itemName in e.ItemNames)
                description += "\t" + itemName + "\n";
            description += "Target Item Names: \n";
            foreach (var itemName in e.TargetItemNames)
                description += "\t" + itemName + "\n";

            if ((Settings.LogEvents & EventTypes.Copy) == EventTypes.Copy)
                LogEvent(EventTypes.Copy, currentUser.Name, description);

            // The lookup uses the source folder e.Folder rather than the target, so subscribers of
            // the source path receive the mail.
            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnCopy, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Moved(object sender, FileManagerMovedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.TargetFolder.FullPath + "\n";
            description += "From Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Moved Items: \n";
            foreach (var itemName in e.ItemNames)
                description += "\t" + itemName + "\n";

            if ((Settings.LogEvents & EventTypes.Move) == EventTypes.Move)
                LogEvent(EventTypes.Move, currentUser.Name, description);

            // As with copies, the root folder and path come from the source folder, so its
            // subscribers are the ones notified.
            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnMove, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Compressed(object sender, FileManagerCompressedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            // Records the archive that was created and the items packed into it.
            description += "Zip File: \n\t" + e.ZipFileName + "\n";
            description += "Compressed Items: \n";
            foreach (var itemName in e.ItemNames)
                description += "\t" + itemName + "\n";

            if ((Settings.LogEvents & EventTypes.Compress) == EventTypes.Compress)
                LogEvent(EventTypes.Compress, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnCompress, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Extracted(object sender, FileManagerExtractedEventArgs e)
        {
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Archive File: \n\t" + e.ArchiveFileName + "\n";
            // Records the archive and the value of ToSubfolder for the extraction.
            description += "Extracted to Subfolder: \n\t" + e.ToSubfolder + "\n";

            if ((Settings.LogEvents & EventTypes.Extract) == EventTypes.Extract)
                LogEvent(EventTypes.Extract, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnExtract, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Uploaded(object sender, FileManagerUploadedEventArgs e)
        {
            var context = HttpContext.Current;
            // The request context is read as well, for the browser and the IP address written into
            // the description.
            var currentUser = (User)context.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Upload Method: \n\t" + e.Queue.Method.ToString() + "\n";
            description += "Browser: \n\t" + context.Request.Browser.Browser + " " + context.Request.Browser.Version + "\n";
            description += "IP: \n\t" + context.Request.UserHostAddress + "\n";
            description += "Files: \n";
            foreach (UploadItem item in e.Items)
            {
                description += "\tName: " + item.Name + "\n";
                description += "\tSize: " + item.SizeAsString + "\n";
                description += "\tUploaded Size: " + item.UploadedSizeAsString + "\n";
                description += "\tStatus: " + item.Status.ToString() + "\n";
                if (!string.IsNullOrEmpty(item.StatusMessage))
                    description += "\tStatus Message: " + Regex.Replace(item.StatusMessage, @"\n+", "\n\t\t") + "\n";
                description += "\n";
            }

            // The queue totals cover the whole upload and are written once, after the per-file
            // lines.
            description += "Total Uploaded Size: \n\t" + e.Queue.TotalUploadedSizeAsString + "\n";
            description += "Elapsed Time: \n\t" + e.Queue.ElapsedTimeAsString + "\n";
            description += "Transfer Rate: \n\t" + e.Queue.TransferRateAsString + "\n";

            if ((Settings.LogEvents & EventTypes.Upload) == EventTypes.Upload)
                LogEvent(EventTypes.Upload, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnUpload, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Downloaded(object sender, FileManagerDownloadedEventArgs e)
        {
            var context = HttpContext.Current;
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Download File Name: \n\t" + e.DownloadFileName + "\n";
            // The OpenInBrowser flag is written as its ToString text.
            description += "Opened in browser: \n\t" + e.OpenInBrowser.ToString() + "\n";
            description += "Browser: \n\t" + context.Request.Browser.Browser + " " + context.Request.Browser.Version + "\n";
            description += "IP: \n\t" + context.Request.UserHostAddress + "\n";
            description += "Downloaded Items: \n";
            foreach (var itemName in e.ItemNames)
                description += "\t" + itemName + "\n";
            description += "Total Downloaded Size: \n\t" + e.TotalDownloadedSizeAsString + "\n";
            description += "Elapsed Time: \n\t" + e.ElapsedTimeAsString + "\n";
            description += "Transfer Rate: \n\t" + e.TransferRateAsString + "\n";

            if ((Settings.LogEvents & EventTypes.Download) == EventTypes.Download)
                LogEvent(EventTypes.Download, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnDownload, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void FileManager_Previewed(object sender, FileManagerPreviewedEventArgs e)
        {
            var context = HttpContext.Current;
            var currentUser = (User)HttpContext.Current.User;

            var description = "Path: \n\t" + e.Folder.FullPath + "\n";
            description += "Previewed File: \n\t" + e.ItemName + "\n";
            // The previewer is written with ToString, next to the browser and IP lines.
            description += "Previewer: \n\t" + e.PreviewerType.ToString() + "\n";
            description += "Browser: \n\t" + context.Request.Browser.Browser + " " + context.Request.Browser.Version + "\n";
            description += "IP: \n\t" + context.Request.UserHostAddress + "\n";

            if ((Settings.LogEvents & EventTypes.Preview) == EventTypes.Preview)
                LogEvent(EventTypes.Preview, currentUser.Name, description);

            int rootFolderId = currentUser.RootFolders[e.Folder.RootName].ModelId;

            if (Settings.SendEmailNotifications)
            {
                SendNotificationMail(NotificationTypes.OnPreview, currentUser.ModelId, currentUser.Name,
                    description, rootFolderId, e.Folder.Path);
            }
        }

        internal static void User_LoggedIn(HttpContext context)
        {
            var currentUser = (User)HttpContext.Current.User;

            // Only logs and never sends mail. The description is built only when the Login bit is
            // set.
            if ((Settings.LogEvents & EventTypes.Login) == EventTypes.Login)
            {
                var description = "IP: \n\t" + context.Request.UserHostAddress + "\n";
                description += "Browser: \n\t" + context.Request.Browser.Browser + " " + context.Request.Browser.Version + "\n";
                LogEvent(EventTypes.Login, currentUser.Name, description);
            }
        }

        internal static void User_LoggedOut(User user)
        {
            if ((Settings.LogEvents & EventTypes.Logout) == EventTypes.Logout)
            {
                // The duration is now minus the login time, formatted from its hour, minute and
                // second parts. Whole days are dropped, so 1 day 2 h 3 min 4 s shows as 02:03:04.
                var loginDuration = DateTime.Now - user.LoginTime;
                var description = "Session Duration: \n\t" + string.Format("{0:00}:{1:00}:{2:00}",
                    loginDuration.Hours, loginDuration.Minutes, loginDuration.Seconds) + "\n";

                LogEvent(EventTypes.Logout, user.Name, description);
            }
        }

        internal static void PublicLinkReceiving(HttpContext context, PublicLinkModel publicLink)
        {
            var user = HttpContext.Current.User as User;

            // An anonymous visitor has no User, so the name comes from language entry 718 and the
            // id is 0.
            var userName = user == null ? ApplicationContext.DefaultLanguage.GetEntry("718") : user.Name;
            var userId = user == null ? 0 : user.ModelId;
            var description = "Path: \n\t" + FileManagerRootFolder.GetFullPath
                (publicLink.RootFolderName, publicLink.Path) + "\n";

            // Folder links are logged as opened folders and file links as downloads.
            if (publicLink.IsFolder)
                description += "Opened Folder: \n\t" + publicLink.Name + "\n";
            else
                description += "Downloaded File: \n\t" + publicLink.Name + "\n";

            description += "Public Link URL: \n\t" + context.Request.Url.AbsoluteUri + "\n";
            description += "IP: \n\t" + context.Request.UserHostAddress + "\n";
            description += "Browser: \n\t" + context.Request.Browser.Browser + " " +
                context.Request.Browser.Version + "\n";

            if ((Settings.LogEvents & EventTypes.PublicLink) == EventTypes.PublicLink)
                LogEvent(EventTypes.PublicLink, userName, description);

            // Only file links send mail, as an OnDownload notification that also carries the
            // visitor's IP. Opening a folder link is only logged.
            if (!publicLink.IsFolder)
            {
                if (Settings.SendEmailNotifications)
                {
                    // Id 0 excludes no subscriber, because entries with user id 0 are never added
                    // as recipients.
                    SendNotificationMail(NotificationTypes.OnDownload, userId, userName,
                        description, publicLink.RootFolderId, publicLink.Path, HttpContext.Current.Request.UserHostAddress);
                }
            }
        }

        internal static void LogAuthenticationFailure(HttpContext context, Exception exception)
        {
            // Requests served by the default handler or the static file handler return early, so
            // failures on plain files do not fill the log.
            if (context.CurrentHandler != null)
            {
                //If request is for a file
                if (context.CurrentHandler is DefaultHttpHandler ||
                    context.CurrentHandler.GetType().FullName.Equals("System.Web.StaticFileHandler", StringComparison.OrdinalIgnoreCase))
                    return;
            }

            var user = context.User as User;

            // Unlike the file manager handlers, this logs regardless of the LogEvents setting.
            var userName = user == null ? ApplicationContext.DefaultLanguage.GetEntry("718") : user.Name;
            var description = "Failed login attempt.\n\n";

            // An ApplicationException carries a reason meant for the user, so only its message is
            // kept. Anything else is logged in full, with its stack trace and Data pairs.
            if (exception is ApplicationException)
            {
                description += "Reason:\n";
                description += exception.Message + "\n\n";
            }
            else
            {
                description += "Exception information:\n";
                description += exception + "\n\n";

                if (exception.Data.Count > 0)
                {
                    description += "Exception extra details:\n";

                    foreach (var item in exception.Data)
                    {
                        var entry = (DictionaryEntry)item;
                        description += string.Format("{0}: {1}\n", entry.Key, entry.Value);
                    }

                    description += "\n";
                }
            }

            description += "Request information:\n";
            description += "\tRequest Url: " + context.Request.Url.AbsoluteUri + "\n";
            description += "\tIP: " + context.Request.UserHostAddress + "\n";
            description += "\tBrowser: " + context.Request.Browser.Browser + " " +
                context.Request.Browser.Version + "\n";

            LogEvent(EventTypes.Failure, userName, description);
        }

        internal static void LogUnhandledException(HttpContext context, Exception exception)
        {
            if (context.CurrentHandler != null)
            {
                //If request is for a file
                if (context.CurrentHandler is DefaultHttpHandler ||
                    context.CurrentHandler.GetType().FullName.Equals("System.Web.StaticFileHandler", StringComparison.OrdinalIgnoreCase))
                    return;
            }

            // Before Initialize succeeds, Settings and DefaultLanguage may be unset, so nothing is
            // logged then.
            if (!_initialized)
                return;

            var user = context.User as User;

            var userName = user == null ? ApplicationContext.DefaultLanguage.GetEntry("718") : user.Name;
            var description = "An unhandled exception has occurred.\n\n";

            description += "Exception information:\n";
            description += exception + "\n\n";

            if (exception.Data.Count > 0)
            {
                description += "Exception extra details:\n";

                foreach (var item in exception.Data)
                {
                    var entry = (DictionaryEntry)item;
                    description += string.Format("{0}: {1}\n", entry.Key, entry.Value);
                }

                description += "\n";
            }

            description += "Request information:\n";
            description += "\tRequest Url: " + context.Request.Url.AbsoluteUri + "\n";
            description += "\tIP: " + context.Request.UserHostAddress + "\n";
            description += "\tBrowser: " + context.Request.Browser.Browser + " " +
                context.Request.Browser.Version + "\n";

            // Logged as a Failure event, the same type the failed-login log uses.
            LogEvent(EventTypes.Failure, userName, description);
        }

        internal static void LogUnhandledException(string userName, Exception exception)
        {
            // Writes the same text as the context overload but without the request section. It
            // serves callers with no request, such as the notification thread.
            var description = "An unhandled exception has occurred.\n\n";

            description += "Exception information:\n";
            description += exception + "\n\n";

            if (exception.Data.Count > 0)
            {
                description += "Exception extra details:\n";

                foreach (var item in exception.Data)
                {
                    var entry = (DictionaryEntry)item;
                    description += string.Format("{0}: {1}\n", entry.Key, entry.Value);
                }

                description += "\n";
            }

            LogEvent(EventTypes.Failure, userName, description);
        }

        /// <summary>
        /// An exception no page handled (Application_Error) is logged.
        /// </summary>
        internal static void HandleError(HttpContext context, Exception exception)
        {
            LogUnhandledException(context, exception);
        }

        /// <summary>
        /// An exception of an action is logged, unless it is an ApplicationException, whose message
        /// is meant for the user and goes back to the client.
        /// </summary>
        internal static void HandleException(HttpContext context, Exception exception)
        {
            if (!(exception is ApplicationException))
                LogUnhandledException(context, exception);
        }

        /// <summary>
        /// A failed login is logged as an authentication failure.
        /// </summary>
        internal static void HandleLoginException(HttpContext context, Exception exception)
        {
            LogAuthenticationFailure(context, exception);
        }

        /// <summary>
        /// After a login, forgets the file manager states bound to the user that its session no
        /// longer holds (their sessions have ended).
        /// </summary>
        internal static void DisposeMissingSession(HttpContext context)
        {
            List<string> stateIds;
            // Nothing to do if no state was ever bound, or none was bound for this user name.
            if (_activeFileManagers == null || !_activeFileManagers.TryGetValue(context.User.Identity.Name, out stateIds))
                return;

            // Locks the user's list while it is pruned. Ids whose session entry has disappeared
            // are dropped and the others stay bound.
            lock (stateIds)
                stateIds.RemoveAll(stateId => context.Session[FileManagerStateKeyPrefix + stateId] == null);
        }

        /// <summary>
        /// At logout, removes the states of the user's file managers from the session.
        /// </summary>
        internal static void DisposeSessionFormData(User user)
        {
            List<string> stateIds;
            // TryRemove detaches the list from the map first, so a later bind for this user starts
            // a new list.
            if (_activeFileManagers == null || !_activeFileManagers.TryRemove(user.Name, out stateIds))
                return;

            var session = HttpContext.Current.Session;
            // The file manager instances are removed from the session first, and then each bound
            // state key.
            FileManager.RemoveInstances(session);
            lock (stateIds)
                foreach (var stateId in stateIds)
                    session.Remove(FileManagerStateKeyPrefix + stateId);
        }

        //The session key under which the file manager control keeps a state (FileManager.GetState)
        private const string FileManagerStateKeyPrefix = "FileManagerState_";

        internal static string EncryptInstallTime(bool firstTime)
        {
            // Produces an encrypted "InstallTime=" or "TrialStartTime=" token followed by the UTC
            // time in the "u" sortable format. That format contains no "=", which GetTrialDaysLeft
            // relies on when it splits.
            return CryptoManager.Encrypt((firstTime ? "InstallTime=" : "TrialStartTime=") + DateTime.UtcNow.ToString("u"),
                FileVistaConfiguration.PublicKeyVersion);
        }

        internal static int GetTrialDaysLeft(string trialCode, out bool trialNotStarted)
        {
            trialNotStarted = false;
            int trialDaysLeft;

            try
            {
                // A code that does not decrypt, has no "=", or holds a time that will not parse
                // ends up in the catch and gives 0 days.
                var token = CryptoManager.Decrypt(trialCode, FileVistaConfiguration.PublicKeyVersion).Split('=');

                // An install token means the trial clock has not started. It reports the full 30
                // days and sets trialNotStarted when the current mode is not Trial.
                if (token[0].Equals("InstallTime", StringComparison.OrdinalIgnoreCase))
                {
                    trialDaysLeft = 30;
                    if (Settings.LicenseMode != LicenseMode.Trial)
                        trialNotStarted = true;
                }
                else
                {
                    var trialStartTime = DateTime.Parse(token[1]);
                    // Only whole days count: a start 12 days and 5 hours ago gives 12, so 18 days
                    // remain.
                    var numberOfDays = (DateTime.Now - trialStartTime).Days;
                    // A start in the future, giving negative days, or one 30 or more days back
                    // yields 0.
                    if (numberOfDays < 0 || numberOfDays >= 30)
                        trialDaysLeft = 0;
                    else
                        trialDaysLeft = 30 - numberOfDays;
                }
            }
            catch
            {
                trialDaysLeft = 0;
            }

            return trialDaysLeft;
        }

        public static void BindFileManagerState(User user, string stateId)
        {
            // The map is created on the first bind. Until then, DisposeMissingSession and
            // DisposeSessionFormData find nothing to do.
            if (_activeFileManagers == null)
                _activeFileManagers = new ConcurrentDictionary<string, List<string>>();

            // A user's first state creates a one-item list. Later states are appended to that same
            // list, duplicates included.
            _activeFileManagers.AddOrUpdate(user.Name, key => new List<string> { stateId },
                (key, oldValue) => { oldValue.Add(stateId); return oldValue; });
        }

        public static void NormalizeToCookiePath(HttpContext context)
        {
            // Redirects only when the URL starts with the base cookie path in a different letter
            // case. Example: with base "/App/", the raw URL "/app/list" passes the first test,
            // fails the second, and redirects to "/App/list". Browsers match cookie paths
            // case-sensitively, so cookies set for that path are sent again.
            if (context.Request.RawUrl.StartsWith(FileVistaConfiguration.BaseCookieVirtualPath, StringComparison.OrdinalIgnoreCase) &&
                !context.Request.RawUrl.StartsWith(FileVistaConfiguration.BaseCookieVirtualPath, StringComparison.Ordinal))
            {
                string redirectUrl =
                    FileVistaConfiguration.BaseCookieVirtualPath + context.Request.RawUrl.Substring(FileVistaConfiguration.BaseCookieVirtualPath.Length);

                context.Response.Redirect(redirectUrl);
            }
        }

        internal static ForwardSlashPath GetPublicLinkHandlerPath(string pathInfo)
        {
            // The classic pipeline uses the handler's default URL. The integrated pipeline uses
            // the route named ExtensionlessPublicLinkHandler.
            if (!HttpRuntime.UsingIntegratedPipeline)
                return HandlerRouter.GetUrl<PublicLinkHandler>(pathInfo, null, null);
            else
                return HandlerRouter.GetUrl<PublicLinkHandler>(pathInfo, "ExtensionlessPublicLinkHandler", null);
        }

        /// <summary>
        /// Both are filled on first access by their properties.
        /// </summary>
        private static DataContext _dataContext;
        private static AuthenticationManager _authenticationManager;

        /// <summary>
        /// An in-memory count of event rows, compared with LogSize before each insert. It is read
        /// from the database at load and after each cleanup.
        /// </summary>
        private static int _dbEventCount;

        private static readonly object _notificationTreesLock = new object();
        /// <summary>
        /// Starts false. Because _notifyTrees starts null, the first call builds the trees anyway.
        /// </summary>
        private static bool _isNotificationTreeDirty;
        private static Dictionary<int, NotificationTree> _notifyTrees;

        /// <summary>
        /// Maps a user name to the ids of file manager states bound in that user's session. It
        /// stays null until the first bind.
        /// </summary>
        private static ConcurrentDictionary<string, List<string>> _activeFileManagers;

        private static Hashids _idHasher;
        /// <summary>
        /// Created on first use with the authentication key as salt, no minimum length, and a fixed
        /// alphabet and separator set. Changing any of these changes every id it produces.
        /// </summary>
        public static Hashids IdHasher => _idHasher ?? (_idHasher = new Hashids(
            FileVistaConfiguration.Current.AuthenticationKey, 0,
            "0123456789abcdefghijklmnopqrstuvwxyz", "cfhistuCFHISTU"));
    }
}
