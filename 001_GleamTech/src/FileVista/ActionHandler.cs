/*
 * Serves JSON-callable actions for an administration console: sign-in and sign-out, listings of
 * users, groups, root folders, events and public links, folder browsing under a root folder,
 * deletes and renames, and importing users from a directory. Most actions follow one path:
 * GetSignedInUser reads the user from Context.User, a role check runs (RequireAdministrator, or
 * RequireAdministratorOrGroupManager when a managedGroupId is given), and the work goes to
 * ApplicationContext.DataContext. Listing actions return a CollectionResult whose rows are object
 * arrays, with dates formatted by DisplayDateTimeString. Data-layer exceptions pass through
 * ApplicationContext.HandleException and are then rethrown. SetContext must run before any action,
 * because it fills the Context, Request and Response that the actions use.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Web;

using GleamTech.AspNet;
using GleamTech.FileSystems;
using GleamTech.FileSystems.Physical;
using GleamTech.Web.UI;
using GleamTech.Globalization;
using GleamTech.FileVista.Models;
using GleamTech.IO;
using GleamTech.Util;
using Language = GleamTech.Globalization.Language;
using LanguageManager = GleamTech.Globalization.LanguageManager;
using Newtonsoft.Json;

namespace GleamTech.FileVista
{
    /// <summary>
    /// The class-level session mode applies to every action except Login and Logout, which set
    /// their own mode with the same attribute.
    /// </summary>
    [HandlerSession(HandlerSessionMode.RequiredForWrite)]
    public class ActionHandler : JsonMethodHandler
    {
        /// <summary>
        /// GetSignedInUser throws this exact string as its message when the request has no User, so
        /// a caller can tell an expired session apart from other failures.
        /// </summary>
        private const string SESSION_EXPIRED_OR_USER_NOT_FOUND = "SessionExpiredOrUserNotFound";

        private HttpContext _context;
        private HttpRequest _request;
        private HttpResponse _response;

        /// <summary>
        /// Sets the context information of the current request.
        /// </summary>
        /// <param name="context">An <see cref="IHttpContext"/> object that represents the context information of the current request.</param>
        public override void SetContext(IHttpContext context)
        {
            // The base call must come first, because the three lines after it read the abstract
            // context that it stores.
            base.SetContext(context);
            // These casts unwrap the abstract wrappers into System.Web types. The Context, Request
            // and Response properties below hide the base members, so code in this class sees the
            // concrete HttpContext types.
            this.Context = (HttpContext)base.Context.OriginalContext;
            this.Request = (HttpRequest)base.Request.OriginalRequest;
            this.Response = (HttpResponse)base.Response.OriginalResponse;
        }

        /// <summary>
        /// Holds the System.Web context assigned in SetContext. Its session and User are what the
        /// actions read, so this stays null until SetContext has run.
        /// </summary>
        public HttpContext Context
        {
            get
            {
                return _context;
            }
            private set
            {
                _context = value;
            }
        }

        public HttpRequest Request
        {
            get
            {
                return _request;
            }
            private set
            {
                _request = value;
            }
        }

        public HttpResponse Response
        {
            get
            {
                return _response;
            }
            private set
            {
                _response = value;
            }
        }

        /// <summary>
        /// Login writes the per-user invalid-login counter into the session, so it needs a writable
        /// session even though the class-level mode differs.
        /// </summary>
        [HandlerSession(HandlerSessionMode.Writable)]
        public bool Login(string userName, string password, string languageName, bool remember)
        {
            try
            {
                // Resolved before the branches so that every error message below, including those
                // thrown before authentication, uses the language the client asked for.
                Language loginLanguage = LanguageManager.GetLinkedLanguage(languageName);

                // In recovery mode the password is never checked. The LoginUser overload gets null
                // for the password, and any user it returns is signed in.
                if (FileVistaConfiguration.Current.RecoveryModeEnabled)
                {
                    var user = ApplicationContext.AuthenticationManager.LoginUser(Context, true, userName, null, languageName);
                    if (user != null)
                    {
                        // Resets the password state but passes the existing PasswordModifiedTime
                        // back, so the modification time stays as it was.
                        user.SetPasswordState(true, false, true, user.PasswordModifiedTime); //Unlock(active) and disable security question 
                        // Clears the failed-attempt counter that the branch below builds up, so
                        // earlier failures do not count toward a later lockout.
                        Context.Session["FileVista.InvalidLoginCount." + userName] = 0;

                        // Recovery mode is turned off and the configuration is saved right away,
                        // so only the first successful recovery login skips the password check.
                        FileVistaConfiguration.Current.RecoveryModeEnabled = false;
                        // The save runs inside the access scope returned by TemporaryFolder for
                        // the configuration file's parent folder, and that scope is disposed once
                        // the save is done.
                        using (new TemporaryFolder(FileVistaConfiguration.DefaultConfigFilePath.Parent()).Access())
                            FileVistaConfiguration.Current.Save(FileVistaConfiguration.DefaultConfigFilePath);
                    }
                    else
                        throw new ApplicationException(loginLanguage.GetEntry("523"));
                }
                else if (ApplicationContext.AuthenticationManager.LoginUser(userName, password, languageName)) //Validate using provider
                {
                    // On success the counter for this user name is reset before the account state
                    // is checked, so a disabled or locked account also starts again from zero.
                    Context.Session["FileVista.InvalidLoginCount." + userName] = 0;

                    // After a successful LoginUser the authenticated user is read back from
                    // Context.User, and the cast assumes it is this application's User type.
                    User user = (User)Context.User;

                    // The credentials were valid, but the account cannot be used. The user is
                    // logged out again, so no signed-in session is left behind before the
                    // exception is thrown.
                    if (user.IsDisabled || user.IsLockedOut)
                    {
                        ApplicationContext.AuthenticationManager.LogoutUser(user);

                        if (user.IsDisabled)
                            throw new ApplicationException(loginLanguage.GetEntry("526") + "\n" + loginLanguage.GetEntry("525"));
                        else
                            throw new ApplicationException(loginLanguage.GetEntry("653") + "\n" + loginLanguage.GetEntry("525"));
                    }
                    else
                    {
                        //Neet users to input actual passwords for remember feature to get a persistent logon credential (PasswordHashed) 
                        remember = (user.LogonCredential == null) && remember;

                        //Create remember cookie
                        ApplicationContext.AuthenticationManager.CreateRememberedUserCookie(user.Name, languageName, remember);
                    }
                }
                else
                {
                    // The failed-attempt counter is kept only for user names that exist, so
                    // mistyped names never create session entries. Both cases still reach the same
                    // "523" exception at the end.
                    if (ApplicationContext.DataContext.UserExists(userName))
                    {
                        // The counter lives in the session under a key built from the user name,
                        // so it counts attempts per browser session, not across sessions.
                        var invalidLoginCount = (Context.Session["FileVista.InvalidLoginCount." + userName] == null) ? 0 : (int)Context.Session["FileVista.InvalidLoginCount." + userName];

                        invalidLoginCount++;

                        // Lockout fires only when the count equals the limit exactly. With a limit
                        // of 3, the first and second failures store 1 and 2, and the third reaches
                        // 3 and locks the account.
                        if (invalidLoginCount == ApplicationContext.Settings.MaximumInvalidLoginAttempts)
                        {
                            // The entered name is lower-cased before it is compared with the demo
                            // administrator name, so a differently cased name reaches the same
                            // guard.
                            var demoAdmin = FileVistaConfiguration.Current.DemoMode.AdministratorName;
                            if (FileVistaConfiguration.Current.DemoMode.Enabled && userName.ToLowerInvariant() == demoAdmin)
                                throw new ApplicationException("Can not lock out \"" + demoAdmin + "\" in demo mode!");

                            // After the account is locked, the thrown message is the same one
                            // shown to an already locked user on a valid login, so both cases read
                            // alike.
                            ApplicationContext.DataContext.LockOutUser(userName);
                            throw new ApplicationException(loginLanguage.GetEntry("653") + "\n" + loginLanguage.GetEntry("525"));
                        }
                        else
                            Context.Session["FileVista.InvalidLoginCount." + userName] = invalidLoginCount;
                    }

                    // Reached on every failed password check that does not hit the lockout,
                    // whether or not the user exists, so both cases get the same message.
                    throw new ApplicationException(loginLanguage.GetEntry("523"));
                }

                // Returned only when no branch has thrown, that is, after a recovery login or a
                // normal login by an enabled, unlocked user.
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including the lockout and account-state exceptions above, goes
                // through the login-specific handler and is then rethrown to the caller unchanged.
                ApplicationContext.HandleLoginException(Context, ex);
                throw;
            }
        }

        /// <summary>
        /// Does not require a signed-in user: with no User on the context it skips LogoutUser but
        /// still deletes the remember cookie and returns true.
        /// </summary>
        [HandlerSession(HandlerSessionMode.Writable)]
        public bool Logout()
        {
            //Match with LocalUserSession.CheckForSessionTimeout()
            var user = Context.User as User;
            if (user != null)
                ApplicationContext.AuthenticationManager.LogoutUser(user);

            ApplicationContext.AuthenticationManager.DeleteRememberedUserCookie(true);

            return true;
        }

        /// <summary>
        /// Used by every action except Login and Logout. It throws
        /// SESSION_EXPIRED_OR_USER_NOT_FOUND when Context.User is missing or is not this
        /// application's User type.
        /// </summary>
        private User GetSignedInUser()
        {
            var result = Context.User as User;
            if (result == null)
                throw new ApplicationException(SESSION_EXPIRED_OR_USER_NOT_FOUND);

            return result;
        }

        /// <summary>
        /// Throws an ApplicationException unless the user has the Administrator role. Callers run
        /// it before their try block, so a denial does not pass through HandleException.
        /// </summary>
        private void RequireAdministrator(User user)
        {
            if (!user.IsInRole("Administrator"))
                throw new ApplicationException("Only administrator can execute this action.");
        }

        /// <summary>
        /// Passes for any Administrator. Otherwise the user needs all three: the GroupManager role,
        /// an entry for managedGroupId in user.Groups, and that entry's IsManager flag. A manager
        /// of group 5 who calls with group 7 is refused.
        /// </summary>
        private void RequireAdministratorOrGroupManager(User user, int managedGroupId)
        {
            if (!user.IsInRole("Administrator") &&
                (!user.IsInRole("GroupManager") || !user.Groups.ContainsKey(managedGroupId) || !user.Groups[managedGroupId].IsManager))
                throw new ApplicationException("Only administrator or group manager can execute this action.");
        }

        /// <summary>
        /// Null gives an empty string. Most formats return a sortable "u" value and a
        /// culture-formatted value joined by a pipe, for example a sortable date and time, then
        /// "|", then the short local display. "displayonly" returns only the display part.
        /// </summary>
        private string DisplayDateTimeString(DateTime? dateTime, string format = null)
        {
            if (!dateTime.HasValue)
                return string.Empty;

            // Format names are matched ordinally and case-sensitively, so "DateOnly" is not
            // recognized and falls through to the default date-and-time pair.
            if (string.Equals(format, "dateonly", StringComparison.Ordinal))
                return dateTime.Value.ToString("u") + "|" + dateTime.Value.ToString("d");
            else if (string.Equals(format, "timeonly", StringComparison.Ordinal))
                return dateTime.Value.ToString("HH:mm:ss") + "|" + dateTime.Value.ToString("T");
            else if (string.Equals(format, "displayonly", StringComparison.Ordinal))
                return dateTime.Value.ToString("g");

            // This default pair is used by every listing column except the event date and time
            // columns and the expiration text of public links.
            return dateTime.Value.ToString("u") + "|" + dateTime.Value.ToString("g");
        }

        /// <summary>
        /// With a managedGroupId, only users tied to that group are listed, and the caller's id and
        /// the administrators group id go to the data layer. Without one, all users are listed, and
        /// only administrators may do this.
        /// </summary>
        public CollectionResult GetUsers(
            int? managedGroupId
        )
        {
            var user = GetSignedInUser();

            // The role check runs before the try block, so a failed check reaches the caller
            // without HandleException.
            if (managedGroupId.HasValue)
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);
            else
                RequireAdministrator(user);

            try
            {
                var result = new CollectionResult
                {
                    Users = new List<object[]>()
                };

                // The position of each value in a row is the contract with the client: id,
                // description, name, full name, login count, then last login, creation and last
                // modified times.
                foreach (var u in managedGroupId.HasValue ?
                    ApplicationContext.DataContext.GetUsers(managedGroupId.Value, user.ModelId, ApplicationContext.Settings.AdministratorsGroupId) :
                    ApplicationContext.DataContext.GetUsers())
                    result.Users.Add(new object[] { u.Id, u.Description, u.Name, u.FullName, u.LoginCount, DisplayDateTimeString(u.LastLoginTime), DisplayDateTimeString(u.CreationTime), DisplayDateTimeString(u.LastModifiedTime) });

                return result;
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }
        }

        /// <summary>
        /// Administrator only. Each row holds id, description, name, member count, creation time
        /// and last modified time.
        /// </summary>
        public CollectionResult GetGroups()
        {
            var user = GetSignedInUser();
            RequireAdministrator(user);

            try
            {
                var result = new CollectionResult
                {
                    Groups = new List<object[]>()
                };

                // The rows follow the order in which GroupGetAll returns the groups, since no
                // sorting is done here.
                foreach (var g in ApplicationContext.DataContext.GroupGetAll())
                    result.Groups.Add(new object[] { g.Id, g.Description, g.Name, g.MemberCount, DisplayDateTimeString(g.CreationTime), DisplayDateTimeString(g.LastModifiedTime) });

                return result;
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }
        }

        /// <summary>
        /// With a group id, only root folders linked to that group are returned. Otherwise all root
        /// folders are returned, and only administrators may ask.
        /// </summary>
        public CollectionResult GetRootFolders(
            int? managedGroupId
        )
        {
            var user = GetSignedInUser();

            if (managedGroupId.HasValue)
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);
            else
                RequireAdministrator(user);

            try
            {
                var result = new CollectionResult
                {
                    RootFolders = new List<object[]>()
                };

                // The stored location string is parsed again for each row, so that the value sent
                // to the client is the censored form, not the raw string.
                foreach (var rf in managedGroupId.HasValue ?
                    ApplicationContext.DataContext.GetRootFoldersByGroup(managedGroupId.Value) :
                    ApplicationContext.DataContext.GetRootFolders())
                {
                    // A stored location that cannot be parsed stops the whole listing. The
                    // exception goes through HandleException, and no partial result is returned.
                    Location rfLocation = Location.Parse(rf.Location);

                    result.RootFolders.Add(new object[]
                    {
                        rf.Id,
                        rf.Description,
                        rf.Name,
                        rfLocation.ToCensoredString(), //Censor the sensitive information within the location such as user name and password
                        DisplayDateTimeString(rf.CreationTime),
                        DisplayDateTimeString(rf.LastModifiedTime)
                    });
                }

                return result;
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }
        }

        /// <summary>
        /// Filters events by type mask, user name and date range. Missing filters are filled with
        /// defaults before the query.
        /// </summary>
        public CollectionResult GetEvents(
            int? managedGroupId,
            int? types,
            string userName,
            string fromDate,
            string toDate
        )
        {
            var user = GetSignedInUser();

            if (managedGroupId.HasValue)
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);
            else
                RequireAdministrator(user);

            try
            {
                // A null types value becomes EventSetTypes.All, so leaving out the parameter
                // returns every event type.
                var typesValue = types.GetValueOrDefault((int)EventSetTypes.All);
                var userNameValue = userName ?? string.Empty;

                // Read once, so both defaults below are based on the same instant.
                DateTime now = DateTime.Now;

                DateTime fromDateValue;
                // An unparsable or null fromDate falls back to today. The time of day is then cut
                // off, so the range starts at midnight.
                if (!DateTime.TryParse(fromDate, out fromDateValue))
                    fromDateValue = now;
                // Example: a call at 15:30 with no dates gives a range from today 00:00 to
                // tomorrow 00:00, covering only today.
                fromDateValue = new DateTime(fromDateValue.Year, fromDateValue.Month, fromDateValue.Day); //Remove time component

                DateTime toDateValue;
                // A supplied toDate is cut to midnight as well. A toDate equal to the fromDate day
                // gives a range of zero length, whatever the data layer does with its end point.
                if (!DateTime.TryParse(toDate, out toDateValue))
                    toDateValue = now.AddDays(1);
                toDateValue = new DateTime(toDateValue.Year, toDateValue.Month, toDateValue.Day); //Remove time component

                var result = new CollectionResult
                {
                    Events = new List<object[]>()
                };

                // The two data-layer calls take their arguments in different orders, so the
                // filters must be mapped to each one separately. Each row holds id, type, date
                // part, time part and user.
                foreach (var e in managedGroupId.HasValue ?
                    ApplicationContext.DataContext.LogEvents(typesValue, userNameValue, fromDateValue, toDateValue, managedGroupId.Value, user.ModelId, ApplicationContext.Settings.AdministratorsGroupId) :
                    ApplicationContext.DataContext.GetEventModels(userNameValue, fromDateValue, toDateValue, typesValue))
                    result.Events.Add(new object[] { e.Id, e.Type, DisplayDateTimeString(e.DateTime, "dateonly"), DisplayDateTimeString(e.DateTime, "timeonly"), e.User });

                return result;
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }
        }

        /// <summary>
        /// Has two modes. In search mode, rootFolderId, path and name are all given, and the
        /// results are filtered by the caller's role. Otherwise it is a plain listing, for
        /// administrators or group managers only.
        /// </summary>
        public CollectionResult GetPublicLinks(
            int? managedGroupId,
            int? rootFolderId,
            string path,
            string name
        )
        {
            var user = GetSignedInUser();

            // Search mode needs all three values. If any one is null, the call becomes a
            // management listing and the role checks below apply.
            bool searching = rootFolderId.HasValue && (path != null) && (name != null);

            if (!searching)
            {
                if (managedGroupId.HasValue)
                    RequireAdministratorOrGroupManager(user, managedGroupId.Value);
                else
                    RequireAdministrator(user);
            }

            try
            {
                var result = new CollectionResult
                {
                    PublicLinks = new List<object[]>()
                };

                IEnumerable<PublicLinkModel> publicLinks;
                // In search mode the role picks the scope. An administrator gets no owner filter,
                // a group manager passes their id with the administrators group id, and anyone
                // else passes their own id as owner, so they see only their own links.
                if (searching)
                {
                    if (user.IsInRole("Administrator"))
                        publicLinks = ApplicationContext.DataContext.GetPublicLinks(rootFolderId.Value, path, name, null, null, null);
                    else if (user.IsInRole("GroupManager"))
                        publicLinks = ApplicationContext.DataContext.GetPublicLinks(rootFolderId.Value, path, name, null, user.ModelId, ApplicationContext.Settings.AdministratorsGroupId);
                    else
                        publicLinks = ApplicationContext.DataContext.GetPublicLinks(rootFolderId.Value, path, name, user.ModelId, null, null);
                }
                else
                {
                    // In the non-search mode a managedGroupId limits results to links visible to
                    // that manager. Without one, every public link is returned.
                    publicLinks = managedGroupId.HasValue ?
                        ApplicationContext.DataContext.GetPublicLinksByGroupManager(managedGroupId.Value, user.ModelId, ApplicationContext.Settings.AdministratorsGroupId) :
                        ApplicationContext.DataContext.GetPublicLinks();
                }
                // Expiration and hit-limit cells are empty when no limit is set. Otherwise they
                // hold a localized state label with the value in parentheses, for example a "not
                // reached" label followed by "(10)" for a hit limit of 10.
                foreach (var publicLink in publicLinks)
                    result.PublicLinks.Add(new object[] 
                    { 
                        publicLink.Id, 
                        PublicLinkHandler.GetResourceName(publicLink), 
                        PublicLinkHandler.GetAbsolutePath(publicLink),  
                        publicLink.UserName, 
                        publicLink.HitCount,
                        DisplayDateTimeString(publicLink.LastHitTime), 
                        !publicLink.ExpirationTime.HasValue ? 
                            string.Empty : 
                            (PublicLinkHandler.IsExpired(publicLink) ? user.Language.GetEntry("FileVista.Label.Expired") : user.Language.GetEntry("FileVista.Label.NotExpired")) + " (" + DisplayDateTimeString(publicLink.ExpirationTime, "displayonly") + ")",
                        !publicLink.HitLimit.HasValue ? 
                            string.Empty :
                            (PublicLinkHandler.IsHitLimitReached(publicLink) ? user.Language.GetEntry("FileVista.Label.Reached") : user.Language.GetEntry("FileVista.Label.NotReached")) + " (" + publicLink.HitLimit.ToString() + ")",
                        DisplayDateTimeString(publicLink.CreationTime), 
                        DisplayDateTimeString(publicLink.LastModifiedTime)  
                    });

                return result;
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }
        }

        /// <summary>
        /// searchFor selects what to search: 1 for users then groups, 2 for users, 3 for groups,
        /// and 4 for members of the managed group. Any other value returns an empty list. Each row
        /// starts with "U" or "G" so that users and groups can be told apart.
        /// </summary>
        public CollectionResult SearchUsersAndGroups(
            int searchFor,
            string searchCriteria,
            int? managedGroupId
        )
        {
            var user = GetSignedInUser();

            if (managedGroupId.HasValue)
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);
            else
                RequireAdministrator(user);

            try
            {
                var result = new CollectionResult
                {
                    UsersAndGroups = new List<object[]>()
                };

                // Case 1 lists all matching users before any group, so the client gets users
                // first.
                switch (searchFor)
                {
                    case 1: //Users and Groups
                        {
                            foreach (var u in ApplicationContext.DataContext.GetUsersLike(searchCriteria))
                                result.UsersAndGroups.Add(new object[] { "U", u.Id, u.Name });
                            foreach (var g in ApplicationContext.DataContext.GetGroupsLike(searchCriteria))
                                result.UsersAndGroups.Add(new object[] { "G", g.Id, g.Name });
                        }
                        break;
                    // Same as the user half of case 1.
                    case 2:
                        {
                            foreach (var u in ApplicationContext.DataContext.GetUsersLike(searchCriteria))
                                result.UsersAndGroups.Add(new object[] { "U", u.Id, u.Name });
                        }
                        break;
                    // Same as the group half of case 1.
                    case 3:
                        {
                            foreach (var g in ApplicationContext.DataContext.GetGroupsLike(searchCriteria))
                                result.UsersAndGroups.Add(new object[] { "G", g.Id, g.Name });
                        }
                        break;
                    // Case 4 reads managedGroupId.Value, so it relies on the caller having sent a
                    // group id.
                    case 4:
                        {
                            foreach (var u in ApplicationContext.DataContext.GetGroupMemberUserList(searchCriteria, managedGroupId.Value, user.ModelId, ApplicationContext.Settings.AdministratorsGroupId))
                                result.UsersAndGroups.Add(new object[] { "U", u.Id, u.Name });
                        }
                        break;
                }

                return result;
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }
        }

        /// <summary>
        /// Lists the subfolders of folderPath under a root folder, either one stored by id or a
        /// location the client sends. It can create the folder when it is missing, and it applies
        /// the hidden and system folder settings.
        /// </summary>
        public CollectionResult GetFoldersOfRootFolders(
            int? rootFolderId,
            string name,
            string location,
            string folderPath,
            int? managedGroupId,
            bool createIfNotExists
        )
        {
            var user = GetSignedInUser();

            // A group manager may browse only root folders their group already has access control
            // on, so a missing rootFolderId is refused in this branch.
            if (managedGroupId.HasValue)
            {
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);

                // Short-circuit order matters: the access check runs only when rootFolderId has a
                // value, so .Value is never read on null.
                if (!rootFolderId.HasValue || !ApplicationContext.DataContext.AccessControlOfGroupExists(rootFolderId.Value, managedGroupId.Value))
                    throw new ApplicationException("Group does not have access to this root folder.");
            }
            else
                RequireAdministrator(user);

            // Stays null unless it is loaded from the database below. In that case it falls back
            // to the client-supplied location.
            Location rootFolderLocation = null;

            //always check for rootFolderId to read root folder from dbo, especially when demo mode is enabled and user is not related to a group, rootFolderId will be 0 and will cause dbo to create a rootfolder
            if (rootFolderId.HasValue)
            {
                //When specifying an existing root folder id, we must always read the location or name from dbo, otherwise client can get an arbitrary folder path
                if (managedGroupId.HasValue || FileVistaConfiguration.Current.DemoMode.Enabled)
                {
                    // In this branch the stored name and location replace the client values, so
                    // the folder browsed is the one recorded for that id.
                    var rootFolder = ApplicationContext.DataContext.GetRootFolder(rootFolderId.Value);

                    if (rootFolder == null)
                        throw new ApplicationException("Root folder is not found.");

                    // The client's name is overwritten only here. When the administrator branch
                    // passes a rootFolderId outside demo mode, the client-supplied name and
                    // location are still used.
                    name = rootFolder.Name;
                    rootFolderLocation = rootFolder.Location;
                }
            }
            else if (FileVistaConfiguration.Current.DemoMode.Enabled)
                throw new ApplicationException(user.Language.GetEntry("591")); //"Folders cannot be referenced directly in live demo mode."


            // The client location string becomes a Location through an implicit conversion at this
            // assignment.
            if (rootFolderLocation == null)
                rootFolderLocation = location;

            // Checks the text form of the location, not the object, so a location that is present
            // but blank is still refused.
            if (string.IsNullOrWhiteSpace(rootFolderLocation.ToString()))
                throw new ApplicationException(user.Language.GetEntry("590")); //"Folder path is empty."

            var result = new CollectionResult
            {
                FoldersOfRootFolder = new List<object[]>()
            };

            // A location that still contains variables returns an empty listing, not an error,
            // since it cannot be browsed without values for those variables.
            if (RootFolder.ContainsVariables(rootFolderLocation))
                return result;

            //Logged on user credential to be used for folder access on impersonation details are not specified
            if (user.LogonCredential != null)
            {
                // Only physical locations with no impersonation info get the signed-in user's
                // logon credentials. A location that has its own impersonation keeps it.
                PhysicalLocation physicalLocation = rootFolderLocation as PhysicalLocation;
                if (physicalLocation != null && physicalLocation.ImpersonationInfo == null)
                {
                    physicalLocation.UserName = user.LogonCredential.UserName;
                    physicalLocation.Password = user.LogonCredential.Password;
                }
            }

            // A throwaway FileManagerRootFolder is built only so that GetFolder can resolve
            // folderPath relative to the chosen location.
            var fileManagerRootFolder = new FileManagerRootFolder();
            fileManagerRootFolder.Name = name;
            fileManagerRootFolder.Location = rootFolderLocation;

            // The file system is disposed when the using block ends, including on the early return
            // for a missing path.
            using (FileSystem fs = fileManagerRootFolder.GetFolder(folderPath).GetFileSystem())
            {
                List<IFolder> folders;

                try
                {
                    // The listing is made into a list at once, so a folder-not-found error is
                    // raised inside this try block and not later in the loop.
                    folders = fs.GetFolders().ToList();
                }
                catch (FileSystemException ex)
                {
                    // Only FolderNotFound is handled. Every other file system error is rethrown.
                    if (ex.Kind == FileSystemExceptionKind.FolderNotFound)
                    {
                        if (createIfNotExists)
                        {
                            // Creates the missing folder and lists it again. A new folder normally
                            // yields an empty list.
                            fs.Create();
                            folders = fs.GetFolders().ToList();
                        }
                        else
                        {
                            // Reports the missing folder through a flag on an empty result, not an
                            // exception, so the client can offer to create it.
                            result.PathNotExists = true;
                            return result;
                        }
                    }
                    else
                        throw;
                }

                var showHiddenFilesAndFolders = ApplicationContext.Settings.ShowHiddenFilesAndFolders;
                var showSystemFilesAndFolders = ApplicationContext.Settings.ShowSystemFilesAndFolders;

                // Each row is the folder name and whether it has subfolders, which lets the client
                // decide whether to show an expand control.
                foreach (var folder in folders)
                {
                    // A null IsHidden or IsSystem counts as false, so a folder without those
                    // attributes is always listed.
                    if (!showHiddenFilesAndFolders && folder.IsHidden.GetValueOrDefault())
                        continue;

                    if (!showSystemFilesAndFolders && folder.IsSystem.GetValueOrDefault())
                        continue;

                    result.FoldersOfRootFolder.Add(new object[] { folder.Name, folder.HasFolders });
                }

                return result;
            }
        }

        /// <summary>
        /// A group manager removes the user from their managed group only when the user also
        /// belongs to another group, and deletes the user outright otherwise. An administrator
        /// always deletes the user.
        /// </summary>
        public bool DeleteUser(
            int userId,
            int? managedGroupId
        )
        {
            var user = GetSignedInUser();

            // Set only in the group-manager branch, so on the administrator path a full delete
            // always happens.
            bool userHasAnotherMembership = false;

            if (managedGroupId.HasValue)
            {
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);

                // Neither path lets the caller delete their own account.
                if (userId == user.ModelId)
                    throw new ApplicationException(user.Language.GetEntry("633"));

                //regardless of group manager, it cannot remove admin from group
                if (ApplicationContext.DataContext.MembershipExists(userId, ApplicationContext.Settings.AdministratorsGroupId))
                    throw new ApplicationException(user.Language.GetEntry("517"));

                // The administrators-group check runs first, so an administrator who is also in
                // the managed group gets the "517" message, not this one.
                if (!ApplicationContext.DataContext.MembershipExists(userId, managedGroupId.Value))
                    throw new ApplicationException("Cannot delete a user which is not member of the managed group.");

                // Blocks removing a co-manager. The caller was already excluded above by the id
                // comparison.
                if (ApplicationContext.DataContext.GroupManagerExists(userId, managedGroupId.Value))
                    throw new ApplicationException("Cannot delete another manager of the same group.");

                // MembershipCount counts every group the user is in, including the managed one. A
                // user in two groups gives 2 and only loses the membership, while a user in one
                // group gives 1 and is deleted.
                userHasAnotherMembership = (ApplicationContext.DataContext.MembershipCount(userId) > 1);
            }
            else
            {
                RequireAdministrator(user);

                if (userId == user.ModelId)
                    throw new ApplicationException(user.Language.GetEntry("633"));

                if (ApplicationContext.DataContext.MembershipExists(userId, ApplicationContext.Settings.AdministratorsGroupId))
                    throw new ApplicationException(user.Language.GetEntry("517"));
            }

            try
            {
                // Only this call is wrapped in HandleException. The permission checks above throw
                // straight to the caller.
                if (userHasAnotherMembership)
                    ApplicationContext.DataContext.DeleteMembership(userId, managedGroupId.Value);
                else
                    ApplicationContext.DataContext.DeleteUser(userId);
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }

            // Thrown after the membership has already been removed, so the caller gets the "634"
            // message, not true, even though the change took effect.
            if (userHasAnotherMembership)
                throw new ApplicationException(user.Language.GetEntry("634"));

            return true;
        }

        /// <summary>
        /// Runs the DeleteUser checks for each id in turn. Ids handled before a failing one have
        /// already been deleted or removed from the group, and ids after it are not processed.
        /// </summary>
        public bool DeleteUsers(int[] userIds, int? managedGroupId)
        {
            var user = GetSignedInUser();

            if (managedGroupId.HasValue)
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);
            else
                RequireAdministrator(user);

            // Unlike DeleteUser, removing only the membership here does not throw afterwards, so
            // the loop carries on and returns true at the end.
            foreach (var userId in userIds)
            {
                bool userHasAnotherMembership = false;

                if (managedGroupId.HasValue)
                {
                    if (userId == user.ModelId)
                        throw new ApplicationException(user.Language.GetEntry("633"));

                    //regardless of group manager, it cannot remove admin from group
                    if (ApplicationContext.DataContext.MembershipExists(userId, ApplicationContext.Settings.AdministratorsGroupId))
                        throw new ApplicationException(user.Language.GetEntry("517"));

                    if (!ApplicationContext.DataContext.MembershipExists(userId, managedGroupId.Value))
                        throw new ApplicationException("Cannot delete a user which is not member of the managed group.");

                    if (ApplicationContext.DataContext.GroupManagerExists(userId, managedGroupId.Value))
                        throw new ApplicationException("Cannot delete another manager of the same group.");

                    userHasAnotherMembership = (ApplicationContext.DataContext.MembershipCount(userId) > 1);
                }
                else
                {
                    if (userId == user.ModelId)
                        throw new ApplicationException(user.Language.GetEntry("633"));

                    if (ApplicationContext.DataContext.MembershipExists(userId, ApplicationContext.Settings.AdministratorsGroupId))
                        throw new ApplicationException(user.Language.GetEntry("517"));
                }

                // Each id's data call goes through HandleException on its own. The first error
                // stops the loop and is rethrown.
                try
                {
                    if (userHasAnotherMembership)
                        ApplicationContext.DataContext.DeleteMembership(userId, managedGroupId.Value);
                    else
                        ApplicationContext.DataContext.DeleteUser(userId);
                }
                catch (Exception ex)
                {
                    ApplicationContext.HandleException(Context, ex);
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// New names must not clash with any user or group name. Group managers may rename
        /// themselves and plain members of their group. Administrators may rename anyone except
        /// other administrators and, in demo mode, the demo administrator.
        /// </summary>
        public bool RenameUser(
            int userId,
            string newUserName,
            int? managedGroupId
        )
        {
            var user = GetSignedInUser();

            if (managedGroupId.HasValue)
            {
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);

                // A group manager can never rename a member of the administrators group, and this
                // includes themselves if they belong to it.
                if (ApplicationContext.DataContext.MembershipExists(userId, ApplicationContext.Settings.AdministratorsGroupId))
                    throw new ApplicationException(user.Language.GetEntry("663"));

                if (!ApplicationContext.DataContext.MembershipExists(userId, managedGroupId.Value))
                    throw new ApplicationException("Cannot rename a user which is not member of the managed group.");

                // The self-rename exception is on purpose: a manager may rename their own account
                // but no co-manager of the group.
                if (userId != user.ModelId && ApplicationContext.DataContext.GroupManagerExists(userId, managedGroupId.Value))
                    throw new ApplicationException("Cannot rename another manager of the same group.");
            }
            else
            {
                RequireAdministrator(user);

                // The demo administrator is matched by id, so this guard still holds after the
                // name changes.
                if (FileVistaConfiguration.Current.DemoMode.Enabled && userId == FileVistaConfiguration.Current.DemoMode.AdministratorId)
                    throw new ApplicationException(user.Language.GetEntry("519"));

                // An administrator may rename themselves, but no other member of the
                // administrators group.
                if (userId != user.ModelId && ApplicationContext.DataContext.MembershipExists(userId, ApplicationContext.Settings.AdministratorsGroupId))
                    throw new ApplicationException(user.Language.GetEntry("663"));
            }

            // Users and groups share one namespace, so a new user name equal to an existing group
            // name is refused too.
            if (ApplicationContext.DataContext.UserOrGroupExists(newUserName))
                throw new ApplicationException(user.Language.GetEntry("520"));

            try
            {
                ApplicationContext.DataContext.RenameUser(userId, newUserName);
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Administrator only. Deleting the administrators group itself is refused before any data
        /// call.
        /// </summary>
        public bool DeleteGroup(
            int groupId
        )
        {
            var user = GetSignedInUser();
            RequireAdministrator(user);

            // Compared by the configured id, not by name, so renaming the administrators group
            // does not get around this check.
            if (groupId == ApplicationContext.Settings.AdministratorsGroupId)
                throw new ApplicationException(user.Language.GetEntry("662"));

            try
            {
                ApplicationContext.DataContext.DeleteGroup(groupId);
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// The uniqueness check spans both users and groups, the same as RenameUser.
        /// </summary>
        public bool RenameGroup(
            int groupId,
            string newGroupName
        )
        {
            var user = GetSignedInUser();
            RequireAdministrator(user);

            // The check runs before the try block, so a name clash is reported without going
            // through HandleException.
            if (ApplicationContext.DataContext.UserOrGroupExists(newGroupName))
                throw new ApplicationException(user.Language.GetEntry("520"));

            try
            {
                ApplicationContext.DataContext.RenameGroup(groupId, newGroupName);
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Administrator only, and refused while demo mode is on.
        /// </summary>
        public bool DeleteRootFolder(
            int rootFolderId
        )
        {
            var user = GetSignedInUser();
            RequireAdministrator(user);

            // The demo-mode check comes after the role check, so a non-administrator gets the role
            // message even in demo mode.
            if (FileVistaConfiguration.Current.DemoMode.Enabled)
                throw new ApplicationException(user.Language.GetEntry("518"));

            try
            {
                ApplicationContext.DataContext.DeleteRootFolder(rootFolderId);
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// The new name must not match an existing root folder. User and group names are not
        /// checked here.
        /// </summary>
        public bool RenameRootFolder(
            int rootFolderId,
            string newRootFolderName
        )
        {
            var user = GetSignedInUser();
            RequireAdministrator(user);

            // Refused in demo mode, the same as DeleteRootFolder, but with its own message entry.
            if (FileVistaConfiguration.Current.DemoMode.Enabled)
                throw new ApplicationException(user.Language.GetEntry("521"));

            // Root folder names are checked only among root folders. Unlike user and group
            // renames, they do not share a namespace with users or groups.
            if (ApplicationContext.DataContext.RootFolderExists(newRootFolderName))
                throw new ApplicationException(user.Language.GetEntry("522"));

            new FileManagerRootFolder().Name = newRootFolderName;

            try
            {
                ApplicationContext.DataContext.RenameRootFolder(rootFolderId, newRootFolderName);
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// The owner is looked up before any permission check, because every later rule depends on
        /// who created the link.
        /// </summary>
        public bool DeletePublicLink(
            int publicLinkId,
            int? managedGroupId
        )
        {
            var user = GetSignedInUser();

            // A link's owner can always delete their own link on both paths. The other rules apply
            // only when the owner is someone else.
            int publicLinkUserId = ApplicationContext.DataContext.GetPublicLinkOwnerId(publicLinkId);

            if (managedGroupId.HasValue)
            {
                RequireAdministratorOrGroupManager(user, managedGroupId.Value);

                // A group manager may delete a link created by another user only if that user is a
                // plain member of the managed group: not an administrator and not a co-manager.
                if (publicLinkUserId != user.ModelId)
                {
                    //regardless of group manager, it cannot remove admin from group
                    if (ApplicationContext.DataContext.MembershipExists(publicLinkUserId, ApplicationContext.Settings.AdministratorsGroupId))
                        throw new ApplicationException("Cannot delete a public link created by an administrator.");

                    if (!ApplicationContext.DataContext.MembershipExists(publicLinkUserId, managedGroupId.Value))
                        throw new ApplicationException("Cannot delete a public link created by a user which is not member of the managed group.");

                    if (ApplicationContext.DataContext.GroupManagerExists(publicLinkUserId, managedGroupId.Value))
                        throw new ApplicationException("Cannot delete a public link created by another group manager.");
                }
            }
            else
            {
                //Root Folder Options >> Local File System >> Public Links
                if (!user.IsInRole("Administrator") && publicLinkUserId != user.ModelId)
                {
                    // Without a managedGroupId, a non-administrator may delete another user's link
                    // only if they have the GroupManager role and the data layer confirms they
                    // manage a group of the link owner.
                    if (!user.IsInRole("GroupManager") || !ApplicationContext.DataContext.GroupManagerOfUserExists(publicLinkUserId, user.ModelId, ApplicationContext.Settings.AdministratorsGroupId))
                        throw new ApplicationException("Cannot delete a public link created by another user.");
                }
            }

            try
            {
                ApplicationContext.DataContext.DeletePublicLink(publicLinkId);
            }
            catch (Exception ex)
            {
                ApplicationContext.HandleException(Context, ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Administrator only, and disabled in demo mode. It queries a machine, domain or
        /// application directory for user accounts and returns them as ImportedUser rows for
        /// ImportUserPrincipals.
        /// </summary>
        public List<ImportedUser> GetUserPrincipals(
            ContextType contextType,
            string name,
            string container,
            string user,
            string password,
            bool useUpn,
            string nameStartsWith)
        {
            RequireAdministrator(GetSignedInUser());

            if (FileVistaConfiguration.Current.DemoMode.Enabled)
                throw new Exception("This feature is disabled in live demo.");

            // Blank strings become null so PrincipalContext treats them as left out and does not
            // use them as values.
            if (String.IsNullOrWhiteSpace(container)) container = null;
            // A blank user name drops the password too, so the query runs with the default
            // credentials and never with a password alone.
            if (String.IsNullOrWhiteSpace(user))
            {
                user = null;
                password = null;
            }

            var result = new List<ImportedUser>();

            UserType type;

            // The context type fixes the user type stored on import. Domain maps to
            // ActiveDirectoryDs, ApplicationDirectory to ActiveDirectoryLds, and any other context
            // to Machine.
            switch (contextType)
            {
                case ContextType.Domain:
                    type = UserType.ActiveDirectoryDs;
                    break;
                // Forcing useUpn here overrides the caller's choice for this context type.
                case ContextType.ApplicationDirectory: //ADLDS doesn't have SamAccountName, inject UPN instead
                    type = UserType.ActiveDirectoryLds;
                    useUpn = true;
                    break;
                default:
                    type = UserType.Machine;
                    break;
            }

            // The principal acts as a query-by-example filter for PrincipalSearcher. All three
            // objects are disposed when the block ends.
            using (var principalContext = new PrincipalContext(contextType, name, container, user, password))
            using (var principal = new UserPrincipal(principalContext))
            using (var searcher = new PrincipalSearcher(principal))
            {
                // A prefix filter is set only when one is given, with a trailing wildcard on the
                // property being matched. Example: "jo" becomes "jo*". An empty prefix leaves the
                // filter empty, so all accounts match.
                if (!String.IsNullOrWhiteSpace(nameStartsWith))
                {
                    if (useUpn)
                        principal.UserPrincipalName = nameStartsWith + "*";
                    else
                        principal.SamAccountName = nameStartsWith + "*";
                }

                // Results that are not UserPrincipal are skipped, as are accounts whose chosen
                // name property is blank.
                foreach (var searchResult in searcher.FindAll())
                {
                    var userPrincipal = searchResult as UserPrincipal;

                    if (userPrincipal != null)
                    {
                        // The returned name comes from the same property that was filtered on, so
                        // the filter and the imported user name agree.
                        string principalUserName = useUpn ? (userPrincipal.UserPrincipalName) : (userPrincipal.SamAccountName);

                        if (!String.IsNullOrWhiteSpace(principalUserName))
                        {
                            // SAM account names get the context name as a prefix with a backslash.
                            // For example, with name "EXAMPLE", the account "john" becomes
                            // "EXAMPLE\john". UPNs are used as they are.
                            if (!useUpn)
                                principalUserName = name + "\\" + principalUserName;

                            result.Add(new ImportedUser
                            {
                                userName = principalUserName,
                                fullName = userPrincipal.DisplayName,
                                email = userPrincipal.EmailAddress,
                                description = userPrincipal.Description,
                                type = type
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Carries one directory account from GetUserPrincipals to the client and back into
        /// ImportUserPrincipals. The lower-case property names become the JSON keys.
        /// </summary>
        public class ImportedUser
        {
            /// <summary>
            /// Used as the login name on import and checked for duplicates with UserExists.
            /// </summary>
            public string userName { get; set; }

            public string fullName { get; set; }

            public string email { get; set; }

            public string description { get; set; }

            public GleamTech.FileVista.Models.UserType type { get; set; }

            /// <summary>
            /// Ignoring default values keeps the two import status fields out of the JSON while
            /// they are null, so listing results do not carry them.
            /// </summary>
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
            public bool? importSuccess { get; set; }

            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string importMessage { get; set; }
        }

        /// <summary>
        /// Imports each user after a license check for the whole batch. A failure on one user is
        /// written into that user's status fields and does not stop the rest.
        /// </summary>
        public List<ImportedUser> ImportUserPrincipals(
            List<ImportedUser> users
        )
        {
            User user = GetSignedInUser();

            RequireAdministrator(user);

            if (FileVistaConfiguration.Current.DemoMode.Enabled)
                throw new Exception("This feature is disabled in live demo.");

            int userCount = ApplicationContext.DataContext.GetNumberOfUsers();
            // The batch counts against the limit in full, even if some of its users already exist.
            // For example, 95 users plus 10 to import against a maximum of 100 gives 105, so
            // nothing is imported.
            if (userCount + users.Count > ApplicationContext.MaximumUsers)
                throw new Exception("Can not import " + users.Count + " users as this action exceeds your license limit.<br/><br/>" +
                    "Current user count: " + userCount + "<br/>" +
                    "Maximum user count: " + ApplicationContext.MaximumUsers + "<br/>" +
                    "Remaining user count: " + (ApplicationContext.MaximumUsers - userCount) + "<br/><br/>" +
                    user.Language.GetEntry("613"));

            var result = new List<ImportedUser>();

            // The incoming objects are updated in place and added to the result, so the result
            // keeps the input order.
            foreach (var importedUser in users)
            {
                // An existing user name is reported as failed without calling CreateUser, so
                // duplicates are not overwritten.
                if (ApplicationContext.DataContext.UserExists(importedUser.userName))
                {
                    importedUser.importSuccess = false;
                    importedUser.importMessage = "Import failed: User already exists.";
                }
                else
                {
                    try
                    {
                        // Full name and description are truncated to 50 and 100 characters, and
                        // any null left after truncation becomes an empty string. The email is
                        // passed untruncated, with null becoming empty.
                        ApplicationContext.DataContext.CreateUser(
                            importedUser.userName,
                            importedUser.fullName.Truncate(50) ?? string.Empty,
                            importedUser.email ?? string.Empty,
                            importedUser.description.Truncate(100) ?? string.Empty,
                            importedUser.type
                        );

                        importedUser.importSuccess = true;
                        importedUser.importMessage = "Import successful.";
                    }
                    catch (Exception ex)
                    {
                        importedUser.importSuccess = false;
                        importedUser.importMessage = "Import failed: Could not create user. Error: " + ex.Message;
                    }
                }

                // Every input user ends up in the result with importSuccess set, whether it
                // succeeded, already existed or failed.
                result.Add(importedUser);
            }

            return result;
        }
    }
}
