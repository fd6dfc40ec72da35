/*
 * Reads and writes users, groups, memberships, root folders, access control rows, configuration,
 * events and direct links through ADO.NET. Every command runs on a connection made by one
 * DbProviderFactory with one connection string. The constructor first maps a relative database
 * path to a physical one for one provider, then builds name-to-flag maps for the permission and
 * notification columns and writes the expanded column lists into the shared static SqlStatements
 * strings; every later query that reads those flag columns by name depends on that step. Write
 * methods bind typed, named parameters, and the create methods read the new row's ID back on the
 * same open connection. ValidateUser is the main read path: it checks a salted hash, then merges
 * the access rows of the user's groups and of the user into one permission set per root folder.
 * User and direct-link passwords are stored as a hash of the password followed by the base64 text
 * of a fresh salt, with that salt beside it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using GleamTech.Web.UI;
using GleamTech.Collections.Generic;

namespace GleamTech.FileVista
{
    /// <summary>
    /// Each data method creates, opens and disposes its own connection, so no connection or
    /// transaction spans two calls. The exceptions are CreateConnection, which hands back an
    /// unopened connection, and ExecuteSelect, whose returned reader keeps its connection open
    /// until the reader is closed. The two flag maps are the only state an instance keeps between
    /// calls besides the factory and the connection string.
    /// </summary>
    public class DataManager
    {
        #region Fields

        /// <summary>
        /// Used for every connection this class opens. For the provider matched in the constructor,
        /// it may hold a physical path in place of the relative one passed in.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Trimmed provider name. The constructor compares it against
        /// Resources.DataProvider_VistaDB to decide whether the path rewrite applies.
        /// </summary>
        private string _provider;
        /// <summary>
        /// Set once in the constructor. Every connection and every parameter from CreateParameter
        /// comes from this factory, so all of them belong to the same provider.
        /// </summary>
        private DbProviderFactory _factory;

        /// <summary>
        /// Maps each permission column name of the AccessControl table to its
        /// FileManagerPermissions flag. The same key is used as a column name, with '@' as a
        /// parameter name, and as the reader column name when flags are read back and OR-ed
        /// together.
        /// </summary>
        private Dictionary<string, FileManagerPermissions> _permissions;
        /// <summary>
        /// Maps each notification column name to its Notifications flag. The names carry the
        /// Resources.Notification prefix, so they differ from the bare enum member names.
        /// </summary>
        private Dictionary<string, Notifications> _notifications;

        #endregion

        #region Constructors

        /// <summary>
        /// The provider name selects both the factory and the optional path rewrite.
        /// CreateNativeStatements runs last; every access-control read and write relies on the maps
        /// and statements it prepares.
        /// </summary>
        public DataManager(string provider, string connectionString)
        {
            // The comparison below uses this trimmed copy, while the factory lookup further down
            // receives the argument as passed.
            _provider = provider.Trim();
            _connectionString = connectionString;

            // The comparison is ordinal and ignores case, so any casing of the provider name takes
            // this branch.
            if (String.Compare(_provider, Resources.DataProvider_VistaDB, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Group 1 of the Resources.ConnectionStringPath pattern is taken as the database
                // path inside the connection string. When the pattern does not match,
                // Groups[1].Value is an empty string rather than null, so the StartsWith calls
                // below do not throw.
                Match match = Regex.Match(connectionString, Resources.ConnectionStringPath, RegexOptions.IgnoreCase);
                String vistadbPath = match.Groups[1].Value;

                // Only a path that begins with Resources.TildeSlash or Resources.DotDotSlash is
                // rewritten; any other path is left as written.
                if (vistadbPath.StartsWith(Resources.TildeSlash) || vistadbPath.StartsWith(Resources.DotDotSlash))
                {
                    // Server.MapPath turns the path into a physical one, and Replace swaps every
                    // occurrence of the captured text in the connection string. Outside a web
                    // request HttpContext.Current is null. The resulting exception, like any other
                    // from MapPath, is swallowed, and the connection string passed in is kept.
                    try { _connectionString = connectionString.Replace(vistadbPath, HttpContext.Current.Server.MapPath(vistadbPath)); }
                    catch { }
                }
            }

            // DbProviderFactories.GetFactory throws when no factory is registered under this name,
            // so construction fails before the statements are prepared.
            _factory = DbProviderFactories.GetFactory(provider);

            CreateNativeStatements();
        }

        /// <summary>
        /// The maps must be filled before the lists are built. Each column list and its parameter
        /// list are built in the same loop, so the i-th column always pairs with the i-th parameter
        /// in InsertAccessControl.
        /// </summary>
        private void CreateNativeStatements()
        {
            // A new dictionary on each construction, so an instance never sees another instance's
            // map.
            _permissions = new Dictionary<string, FileManagerPermissions>();

            //Map FileManagerPermissions enum values to column names in AccessControl table
            foreach (FileManagerPermissions permission in Enum.GetValues(typeof(FileManagerPermissions)))
            {
                // Visitor and All are skipped. They get no column and no insert parameter, are
                // never tested flag by flag when writing, and are never OR-ed in as one flag when
                // reading.
                if (permission == FileManagerPermissions.Visitor || permission == FileManagerPermissions.All)
                    continue;

                // The enum member name becomes the column name as it stands, so renaming an enum
                // member also renames the column this code expects.
                _permissions.Add(permission.ToString(), permission);
            }

            // Built like the permission map, but every name gets the Resources.Notification prefix
            // before use as a key.
            _notifications = new Dictionary<string, Notifications>();

            //Map Notifications enum values to column names in AccessControl table
            foreach (Notifications notification in Enum.GetValues(typeof(Notifications)))
                _notifications.Add(Resources.Notification + notification.ToString(), notification);

            // The two builders grow in step: one collects bracketed column names and the other
            // collects '@'-prefixed parameter names in the same order.
            StringBuilder queryFieldList = new StringBuilder();
            StringBuilder queryValueList = new StringBuilder();

            foreach (String permissionName in _permissions.Keys)
            {
                // A separator goes before every item except the first. Keys A, B and C therefore
                // give '[A], [B], [C]' and '@A, @B, @C', with no trailing comma.
                if (queryFieldList.Length > 0)
                {
                    queryFieldList.Append(", ");
                    queryValueList.Append(", ");
                }

                queryFieldList.Append("["); 
                queryFieldList.Append(permissionName);
                queryFieldList.Append("]");

                queryValueList.Append("@");
                queryValueList.Append(permissionName);
            }

            // The permission lists are saved as strings before the builders are reused for the
            // notification columns.
            String queryFieldListStr = queryFieldList.ToString();
            String queryValueListStr = queryValueList.ToString();

            // Clearing lets the same builders produce the notification lists. Without it, those
            // lists would start with the permission names, and the length check would add a
            // leading separator.
            queryFieldList.Clear();
            queryValueList.Clear();

            // Same pattern as the permission loop, walking the notification map in its own
            // enumeration order.
            foreach (String notificationName in _notifications.Keys)
            {
                if (queryFieldList.Length > 0)
                {
                    queryFieldList.Append(", ");
                    queryValueList.Append(", ");
                }

                queryFieldList.Append("[");
                queryFieldList.Append(notificationName);
                queryFieldList.Append("]");

                queryValueList.Append("@");
                queryValueList.Append(notificationName);
            }

            // These hold the notification column list and the matching notification parameter
            // list.
            String queryFieldListStr2 = queryFieldList.ToString();
            String queryValueListStr2 = queryValueList.ToString();

            // InsertAccessControl gets permission columns for {0}, permission parameters for {1},
            // notification columns for {2} and notification parameters for {3}. The statements are
            // static, so this rewrites them for every DataManager at once. A second construction
            // finds no numbered placeholders left, and formatting with the same escaped {Prefix}
            // returns the same text.
            SqlStatements.InsertAccessControl = FormatTemplate(SqlStatements.InsertAccessControl,
                queryFieldListStr, queryValueListStr, queryFieldListStr2, queryValueListStr2);

            // The per-user and per-group access selects receive only the permission column list.
            // ValidateUser reads permissions from these queries by column name and never reads
            // notification columns from them.
            SqlStatements.SelectAccessControlByUser = FormatTemplate(SqlStatements.SelectAccessControlByUser, queryFieldListStr);
            SqlStatements.SelectAccessControlByGroup = FormatTemplate(SqlStatements.SelectAccessControlByGroup, queryFieldListStr);
            // The member selects get the permission list first and notification lists after.
            // CreateAccessControl reads both flag sets by column name from these results.
            SqlStatements.SelectMemberUsers = FormatTemplate(SqlStatements.SelectMemberUsers, queryFieldListStr, queryFieldListStr2, queryFieldListStr2);
            SqlStatements.SelectMemberGroups = FormatTemplate(SqlStatements.SelectMemberGroups, queryFieldListStr, queryFieldListStr2);
            SqlStatements.SelectMemberUsersByGroup = FormatTemplate(SqlStatements.SelectMemberUsersByGroup, queryFieldListStr, queryFieldListStr2, queryFieldListStr2);
            // Gets the permission list as {0} and the notification list as {1}.
            SqlStatements.SelectAccessControlByGroupAndRootFolder = FormatTemplate(SqlStatements.SelectAccessControlByGroupAndRootFolder, queryFieldListStr, queryFieldListStr2);
            // The notification binding query receives only the notification column list, which
            // GetNotificationBindings reads by name.
            SqlStatements.SelectNotificationBindings = FormatTemplate(SqlStatements.SelectNotificationBindings, queryFieldListStr2);
        }

        /// <summary>
        /// String.Format throws FormatException on an item such as {Prefix}, so its braces are
        /// doubled first; formatting then turns them back into the literal text {Prefix}. Example:
        /// the template 'SELECT {0} FROM {Prefix}T' with argument '[A]' becomes 'SELECT [A] FROM
        /// {Prefix}T'. Any other non-numeric brace item in a template would still make Format
        /// throw.
        /// </summary>
        private static string FormatTemplate(string template, params object[] args)
        {
            return String.Format(template.Replace("{Prefix}", "{{Prefix}}"), args);
        }

        #endregion

        /// <summary>
        /// Returns a connection with the connection string set but not opened. The caller owns it
        /// and must open and dispose it.
        /// </summary>
        public DbConnection CreateConnection()
        {
            DbConnection connection = _factory.CreateConnection();
            connection.ConnectionString = _connectionString;

            return connection;
        }

        /// <summary>
        /// The parameter comes from the same factory as the connections, so it is of the provider's
        /// own type and can be added to commands made here.
        /// </summary>
        public DbParameter CreateParameter()
        {
            return _factory.CreateParameter();
        }

        /// <summary>
        /// Runs the statement as given, without substitution, by passing a null replaceSql to the
        /// overload below.
        /// </summary>
        public DbDataReader ExecuteSelect(string sqlStatement, params DbParameter[] parameters)
        {
            return ExecuteSelect(sqlStatement, null, parameters);
        }

        /// <summary>
        /// The connection is not disposed here. CommandBehavior.CloseConnection ties it to the
        /// returned reader, so the caller must close or dispose the reader to release the
        /// connection.
        /// </summary>
        public DbDataReader ExecuteSelect(string sqlStatement, string replaceSql, params DbParameter[] parameters)
        {
            DbConnection connection = _factory.CreateConnection();
            connection.ConnectionString = _connectionString;
            DbCommand command = connection.CreateCommand();

            // With replaceSql, String.Format puts it wherever {0} appears in the statement. Any
            // other unescaped brace in the statement would then make Format throw.
            if (replaceSql == null)
                command.CommandText = sqlStatement;
            else
                command.CommandText = String.Format(sqlStatement, replaceSql);

            // Parameters are added only when any were given. The DbParameter objects themselves
            // are attached to this command.
            if (parameters.Length > 0)
                command.Parameters.AddRange(parameters);

            connection.Open();

            // The reader is returned open. Disposing it closes the connection opened above.
            DbDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
            return reader;
        }

        #region User&Group

        public bool UserOrGroupExists(string name)
        {
            int matchingUsers = 0, matchingGroups = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.UserExists;

                    DbParameter parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.DbType = DbType.String;
                    // The size of 30 is the one used for every user and group name parameter in
                    // this class.
                    parameter.Size = 30;
                    parameter.Value = name;
                    selectCommand.Parameters.Add(parameter);

                    // The COUNT scalar is unboxed straight to Int32. A provider that returns
                    // another numeric type for COUNT would throw InvalidCastException here.
                    matchingUsers = (Int32)selectCommand.ExecuteScalar();

                    // A user match skips the group query and leaves matchingGroups at 0.
                    if (matchingUsers < 1)
                    {
                        // Only the command text changes; the @Name parameter added above stays
                        // bound.
                        selectCommand.CommandText = SqlStatements.GroupExists;
                        matchingGroups = (Int32)selectCommand.ExecuteScalar();
                    }
                }
            }

            // True when either count is positive. A name used by both a user and a group counts
            // once, through the user query.
            if (matchingUsers <= 0 && matchingGroups <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Same as the user half of UserOrGroupExists. The name must match according to the
        /// database's comparison rules for [Name].
        /// </summary>
        public bool UserExists(string name)
        {
            int matchingUsers = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.UserExists;

                    DbParameter parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.DbType = DbType.String;
                    parameter.Size = 30;
                    parameter.Value = name;
                    selectCommand.Parameters.Add(parameter);

                    matchingUsers = (Int32)selectCommand.ExecuteScalar();
                }
            }

            if (matchingUsers <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Overwrites full name, email, description and the five account flags of the user with
        /// this UID, and stamps LastModified. Password, name, culture and login data are not
        /// touched. An unknown UID updates no rows and raises no error.
        /// </summary>
        public void UpdateUser(int UID, string fullname, string email, string description,
            bool passwordNeverExpires, bool cannotChangePassword, bool forceChangePassword, bool isDisabled, bool isLockedOut)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = SqlStatements.UpdateUser;
                    DbParameter updateParameter;

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@FullName";
                    updateParameter.DbType = DbType.String;
                    // Sizes 50, 50 and 100 for full name, email and description match those in
                    // CreateUser.
                    updateParameter.Size = 50;
                    updateParameter.Value = fullname;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@Email";
                    updateParameter.DbType = DbType.String;
                    updateParameter.Size = 50;
                    updateParameter.Value = email;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@Description";
                    updateParameter.DbType = DbType.String;
                    updateParameter.Size = 100;
                    updateParameter.Value = description;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@PasswordNeverExpires";
                    updateParameter.DbType = DbType.Boolean;
                    updateParameter.Value = passwordNeverExpires;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@CannotChangePassword";
                    updateParameter.DbType = DbType.Boolean;
                    updateParameter.Value = cannotChangePassword;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@ForceChangePassword";
                    updateParameter.DbType = DbType.Boolean;
                    updateParameter.Value = forceChangePassword;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@IsDisabled";
                    updateParameter.DbType = DbType.Boolean;
                    updateParameter.Value = isDisabled;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@IsLockedOut";
                    updateParameter.DbType = DbType.Boolean;
                    updateParameter.Value = isLockedOut;
                    updateCommand.Parameters.Add(updateParameter);

                    // DateTime.Now is local time; every timestamp this class writes uses local
                    // time as well.
                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@LastModified";
                    updateParameter.DbType = DbType.DateTime;
                    updateParameter.Value = DateTime.Now;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@UID";
                    updateParameter.DbType = DbType.Int32;
                    updateParameter.Value = UID;
                    updateCommand.Parameters.Add(updateParameter);

                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts the user with a fresh salt and a hash of the password followed by the base64
        /// salt. IsLockedOut, LoginCount, IsOnline and IsApproved always get fixed starting values.
        /// The new ID is then read on the same connection and returned.
        /// </summary>
        public int CreateUser(string username, string fullname, string email, string description, string password,
            bool passwordNeverExpires, bool cannotChangePassword, bool forceChangePassword, bool isDisabled)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand insertCommand = connection.CreateCommand())
                {   
                    insertCommand.CommandText = SqlStatements.InsertUser;
                    DbParameter insertParameter;

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Name";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 30;
                    insertParameter.Value = username;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@FullName";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 50;
                    insertParameter.Value = fullname;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Email";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 50;
                    insertParameter.Value = email;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Description";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 100;
                    insertParameter.Value = description;
                    insertCommand.Parameters.Add(insertParameter);

                    // A new salt for every user, so two users with the same password store
                    // different hashes.
                    byte[] salt = User.CreateSalt();

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@PasswordHash";
                    insertParameter.DbType = DbType.Binary;
                    // The parameter size of 16 bytes is used for both hash and salt here and in
                    // every other password writer in this class.
                    insertParameter.Size = 16;
                    // The hash input is the password followed by the base64 text of the salt.
                    // ValidateUser rebuilds exactly this string from the stored salt, so both
                    // places must change together or existing passwords stop matching.
                    insertParameter.Value = User.CreateHash(password + Convert.ToBase64String(salt));
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Salt";
                    insertParameter.DbType = DbType.Binary;
                    insertParameter.Size = 16;
                    insertParameter.Value = salt;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@PasswordNeverExpires";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = passwordNeverExpires;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@CannotChangePassword";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = cannotChangePassword;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@ForceChangePassword";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = forceChangePassword;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@IsDisabled";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = isDisabled;
                    insertCommand.Parameters.Add(insertParameter);

                    // New users always start unlocked, with a login count of 0 and IsOnline and
                    // IsApproved both false. Only the other flags come from the caller.
                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@IsLockedOut";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = false;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Created";
                    insertParameter.DbType = DbType.DateTime;
                    insertParameter.Value = DateTime.Now;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@LoginCount";
                    insertParameter.DbType = DbType.Int32;
                    insertParameter.Value = 0;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@IsOnline";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = false;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@IsApproved";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = false;
                    insertCommand.Parameters.Add(insertParameter);

                    // Created and LastModified each call DateTime.Now, so the two values can
                    // differ by a few ticks.
                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@LastModified";
                    insertParameter.DbType = DbType.DateTime;
                    insertParameter.Value = DateTime.Now;
                    insertCommand.Parameters.Add(insertParameter);

                    insertCommand.ExecuteNonQuery();

                    // Resources.SelectIdentity runs right after the insert on the same open
                    // connection. The insert parameters are cleared first because this statement
                    // takes none.
                    insertCommand.CommandText = Resources.SelectIdentity;
                    insertCommand.Parameters.Clear();

                    // Convert.ToInt32 accepts whatever numeric type the provider returns for the
                    // identity scalar.
                    return Convert.ToInt32(insertCommand.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Replaces the stored hash and salt with new ones built from the given password. It also
        /// sets ForceChangePassword from the argument, always clears IsLockedOut and stamps
        /// LastModified. An unknown UID updates no rows.
        /// </summary>
        public void SetUserPassword(int UID, string password, bool forceChangePassword)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand pr_updateCommand = connection.CreateCommand())
                {
                    pr_updateCommand.CommandText = SqlStatements.UpdateUserPassword;

                    // A new salt on every call, so hash and salt both change even when the same
                    // password is set again.
                    byte[] salt = User.CreateSalt();

                    DbParameter pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@PasswordHash";
                    pr_updateParameter.DbType = DbType.Binary;
                    pr_updateParameter.Size = 16;
                    // Built the same way as in CreateUser, so ValidateUser checks it with the same
                    // formula.
                    pr_updateParameter.Value = User.CreateHash(password + Convert.ToBase64String(salt));
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@Salt";
                    pr_updateParameter.DbType = DbType.Binary;
                    pr_updateParameter.Size = 16;
                    pr_updateParameter.Value = salt;
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@ForceChangePassword";
                    pr_updateParameter.DbType = DbType.Boolean;
                    pr_updateParameter.Value = forceChangePassword;
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@IsLockedOut";
                    pr_updateParameter.DbType = DbType.Boolean;
                    // Setting a password unlocks the account as a side effect.
                    pr_updateParameter.Value = false;
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@LastModified";
                    pr_updateParameter.DbType = DbType.DateTime;
                    pr_updateParameter.Value = DateTime.Now;
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@UID";
                    pr_updateParameter.DbType = DbType.Int32;
                    pr_updateParameter.Value = UID;
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes description, member limit and LastModified, then rebuilds the group's whole
        /// membership list through UpdateMemberships on a separate connection. The group's name is
        /// changed only by RenameGroup.
        /// </summary>
        public void UpdateGroup(int GID, string description, String memberships, int maximumMembers)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = SqlStatements.UpdateGroup;
                    DbParameter updateParameter;

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@Description";
                    updateParameter.DbType = DbType.String;
                    updateParameter.Size = 100;
                    updateParameter.Value = description;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@MaximumMembers";
                    updateParameter.DbType = DbType.Int32;
                    // Any limit below 1 is stored as NULL: 0 and -3 both become NULL, while 25 is
                    // stored as 25.
                    updateParameter.Value = maximumMembers < 1 ? DBNull.Value : (object)maximumMembers;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@LastModified";
                    updateParameter.DbType = DbType.DateTime;
                    updateParameter.Value = DateTime.Now;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@GID";
                    updateParameter.DbType = DbType.Int32;
                    updateParameter.Value = GID;
                    updateCommand.Parameters.Add(updateParameter);

                    updateCommand.ExecuteNonQuery();
                }
            }

            // Runs after the update connection is disposed, so the group row is written before the
            // membership text is parsed. The memberships string must not be null.
            UpdateMemberships(GID, memberships);
        }

        /// <summary>
        /// Inserts the group, reads its new GID on the same connection with
        /// Resources.SelectIdentity, writes the memberships and returns the GID.
        /// </summary>
        public int CreateGroup(string name, string description, String memberships, int maximumMembers)
        {
            DbParameter insertParameter;
            int GID;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand insertCommand = connection.CreateCommand())
                {
                    insertCommand.CommandText = SqlStatements.InsertGroup;

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Name";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 30;
                    insertParameter.Value = name;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Description";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 100;
                    insertParameter.Value = description;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@MaximumMembers";
                    insertParameter.DbType = DbType.Int32;
                    // Same rule as in UpdateGroup: a limit below 1 is stored as NULL.
                    insertParameter.Value = maximumMembers < 1 ? DBNull.Value : (object)maximumMembers;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Created";
                    insertParameter.DbType = DbType.DateTime;
                    insertParameter.Value = DateTime.Now;
                    insertCommand.Parameters.Add(insertParameter);

                    insertCommand.ExecuteNonQuery();

                    insertCommand.CommandText = Resources.SelectIdentity;
                    insertCommand.Parameters.Clear();

                    // The GID has to be known before UpdateMemberships can write rows for it,
                    // which is why the identity query runs inside this connection.
                    GID = Convert.ToInt32(insertCommand.ExecuteScalar());
                }
            }

            // Runs on its own connection after the insert connection is disposed.
            UpdateMemberships(GID, memberships);

            return GID;
        }

        /// <summary>
        /// Deletes every membership of the group, then inserts one row for each entry parsed from
        /// the memberships text. All statements share one connection and one command.
        /// </summary>
        private void UpdateMemberships(int GID, string memberships)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    // @GID is added for the delete and left in the collection, so the insert below
                    // reuses it; only @UID and @IsManager are added later.
                    command.CommandText = SqlStatements.DeleteMembershipsByGroup;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);
                    command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.InsertMembership;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsManager";
                    parameter.DbType = DbType.Boolean;
                    command.Parameters.Add(parameter);

                    // Entries are split on '/' and empty pieces are dropped. An empty string
                    // therefore removes every membership and adds none, and a leading or trailing
                    // '/' is harmless.
                    String[] membership = memberships.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0; i < membership.Length; i++)
                    {
                        // Each entry is read as a text part, ':' and a member part split on '|';
                        // the text before ':' is ignored. Example: the entry 'a:b12|1' gives the
                        // member part 'b12|1', then UID 12 once its first character is removed,
                        // and IsManager true because the second piece is '1'.
                        String[] data = membership[i].Split(new char[] { ':' });
                        String[] member = data[1].Split(new char[] { '|' });

                        // int.Parse throws FormatException on a non-numeric ID, and a missing ':'
                        // or '|' throws IndexOutOfRangeException. In either case the delete and
                        // any earlier inserts have already run.
                        int UID = int.Parse(member[0].Remove(0, 1));
                        // Only the exact text "1" marks a manager; '0', 'true' or anything else
                        // means a plain member.
                        bool isManager = member[1] == "1";

                        command.Parameters["@UID"].Value = UID;
                        // Set on every pass although it does not change; the value was already
                        // bound for the delete.
                        command.Parameters["@GID"].Value = GID;
                        command.Parameters["@IsManager"].Value = isManager;
                        // One insert per entry. A UID listed twice is inserted twice, unless the
                        // table's constraints reject the second row.
                        command.ExecuteNonQuery();
                    }
                }

            }
        }

        #endregion

        #region RootFolder

        /// <summary>
        /// Counts root folders with exactly this name. The size of 50 matches the name parameters
        /// of CreateRootFolder and RenameRootFolder.
        /// </summary>
        public bool RootFolderExists(string name)
        {
            int matchingRootFolders = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.RootFolderExists;

                    DbParameter parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.DbType = DbType.String;
                    parameter.Size = 50;
                    parameter.Value = name;
                    selectCommand.Parameters.Add(parameter);

                    matchingRootFolders = (Int32)selectCommand.ExecuteScalar();
                }
            }

            if (matchingRootFolders <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Writes description and LastModified, then replaces the folder's access rows. Passing 0
        /// for GID and manager ID selects the full delete in UpdateAccessControlListOfRootFolder. A
        /// null list keeps the existing rows.
        /// </summary>
        public void UpdateRootFolder(int RFID, string description, SortedDictionary<string, AccessControl> accessControlList)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = SqlStatements.UpdateRootFolder;

                    DbParameter parameter;

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@Description";
                    parameter.DbType = DbType.String;
                    parameter.Size = 100;
                    parameter.Value = description;
                    updateCommand.Parameters.Add(parameter);

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@LastModified";
                    parameter.DbType = DbType.DateTime;
                    parameter.Value = DateTime.Now;
                    updateCommand.Parameters.Add(parameter);

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    updateCommand.Parameters.Add(parameter);

                    // Name and path are not changed here; RenameRootFolder changes the name.
                    updateCommand.ExecuteNonQuery();
                }

            }

            //Insert all accessControl items of the root folder
            UpdateAccessControlListOfRootFolder(RFID, accessControlList, 0, 0);
        }

        /// <summary>
        /// Inserts the folder, reads back its RFID on the same connection, writes the access
        /// control list and returns the RFID. With a null list the folder starts with no access
        /// rows.
        /// </summary>
        public int CreateRootFolder(string name, string path, string description, SortedDictionary<string, AccessControl> accessControlList)
        {
            DbCommand insertCommand;
            DbParameter insertParameter;
            int RFID;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (insertCommand = connection.CreateCommand())
                {
                    insertCommand.CommandText = SqlStatements.InsertRootFolder;

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Name";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 50;
                    insertParameter.Value = name;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Path";
                    insertParameter.DbType = DbType.String;
                    // The size of 255 is used for every path parameter in this class.
                    insertParameter.Size = 255;
                    insertParameter.Value = path;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Description";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 100;
                    insertParameter.Value = description;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Created";
                    insertParameter.DbType = DbType.DateTime;
                    insertParameter.Value = DateTime.Now;
                    insertCommand.Parameters.Add(insertParameter);

                    insertCommand.ExecuteNonQuery();

                    insertCommand.CommandText = Resources.SelectIdentity;
                    insertCommand.Parameters.Clear();

                    // The RFID must be known before any access row can reference it.
                    RFID = Convert.ToInt32(insertCommand.ExecuteScalar());
                }
            }

            //Insert all accessControl items of the root folder
            UpdateAccessControlListOfRootFolder(RFID, accessControlList, 0, 0);

            return RFID;
        }

        //Replaces all accessControl items of the root folder
        private void UpdateAccessControlListOfRootFolder(int RFID, SortedDictionary<string, AccessControl> accessControlList, int GID, int managerID)
        {
            // A null list returns before anything is deleted, so existing rows stay. An empty list
            // still runs the delete and then inserts nothing.
            if (accessControlList == null)
                return;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    // GID 0 deletes every access row of the root folder. Any other GID deletes
                    // only the rows chosen by DeleteAccessControlListOfGroupMembers: rows whose
                    // UID is at or above the administrators ID from configuration, and rows tied
                    // to members of the group whose IsManager equals managerID.
                    if (GID == 0)
                        command.CommandText = SqlStatements.DeleteAccessControlListByRootFolder;
                    else
                    {
                        command.CommandText = SqlStatements.DeleteAccessControlListOfGroupMembers;

                        DbParameter pr_deleteParameter = command.CreateParameter();
                        pr_deleteParameter.ParameterName = "@MaxFileVistaUsersID";
                        pr_deleteParameter.DbType = DbType.Int32;
                        // int.Parse throws if the configured administrators ID is missing or not
                        // numeric, and then nothing has been deleted yet.
                        pr_deleteParameter.Value = int.Parse(ApplicationManager.Configuration[Resources.AdministratorsID]);
                        command.Parameters.Add(pr_deleteParameter);

                        pr_deleteParameter = command.CreateParameter();
                        pr_deleteParameter.ParameterName = "@IsGroup";
                        pr_deleteParameter.DbType = DbType.Boolean;
                        // The caller binds this as false for the partial delete, as in every other
                        // group-scoped query in this class.
                        pr_deleteParameter.Value = false;
                        command.Parameters.Add(pr_deleteParameter);

                        pr_deleteParameter = command.CreateParameter();
                        pr_deleteParameter.ParameterName = "@ManagerID";
                        pr_deleteParameter.DbType = DbType.Int32;
                        pr_deleteParameter.Value = managerID;
                        command.Parameters.Add(pr_deleteParameter);

                        pr_deleteParameter = command.CreateParameter();
                        pr_deleteParameter.ParameterName = "@GID";
                        pr_deleteParameter.DbType = DbType.Int32;
                        pr_deleteParameter.Value = GID;
                        command.Parameters.Add(pr_deleteParameter);
                    }

                    DbParameter parameter;

                    // @RFID is added after the branch, so both delete statements receive it.
                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);

                    // The delete runs before any insert on the same connection, so the inserted
                    // rows replace the deleted ones.
                    command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.InsertAccessControl;
                    // Clear drops the delete parameters, including the partial delete's extra
                    // four. The insert parameters are then built from scratch, and references to
                    // them are kept in locals so the loop can set values without lookups.
                    command.Parameters.Clear();

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    command.Parameters.Add(parameter);
                    DbParameter RFIDParameter = parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@Path";
                    parameter.DbType = DbType.String;
                    parameter.Size = 255;
                    command.Parameters.Add(parameter);
                    DbParameter pathParameter = parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    command.Parameters.Add(parameter);
                    DbParameter UIDParameter = parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    command.Parameters.Add(parameter);
                    DbParameter GIDParameter = parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsQuotaUnlimited";
                    parameter.DbType = DbType.Boolean;
                    command.Parameters.Add(parameter);
                    DbParameter quotaUnlimitedParameter = parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@QuotaSize";
                    parameter.DbType = DbType.Int32;
                    command.Parameters.Add(parameter);
                    DbParameter quotaSizeParameter = parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@QuotaUnit";
                    parameter.DbType = DbType.Int32;
                    command.Parameters.Add(parameter);
                    DbParameter quotaUnitParameter = parameter;
                    
                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@AllowedFileTypes";
                    parameter.DbType = DbType.String;
                    parameter.Size = 255;
                    command.Parameters.Add(parameter);
                    DbParameter allowedFileTypesParameter = parameter;

                    // One Boolean parameter for each permission column and one for each
                    // notification column, named '@' plus the map key, matching the value lists
                    // built into InsertAccessControl.
                    foreach (String permissionName in _permissions.Keys)
                    {
                        parameter = command.CreateParameter();
                        parameter.ParameterName = "@" + permissionName;
                        parameter.DbType = DbType.Boolean;
                        command.Parameters.Add(parameter);
                    }

                    foreach (String notificationName in _notifications.Keys)
                    {
                        parameter = command.CreateParameter();
                        parameter.ParameterName = "@" + notificationName;
                        parameter.DbType = DbType.Boolean;
                        command.Parameters.Add(parameter);
                    }
                    
                    // One insert per member of each path: two paths with 3 and 2 members write 5
                    // rows. The sorted dictionary walks the paths in key order, and every row
                    // reuses the same parameter objects.
                    foreach (KeyValuePair<string, AccessControl> accessControl in accessControlList)
                    {
                        foreach (AccessControlMember member in accessControl.Value.Members.Values)
                        {
                            RFIDParameter.Value = RFID;
                            // The dictionary key is the stored path. The empty path is the root
                            // folder itself, as ValidateUser reads it.
                            pathParameter.Value = accessControl.Key;

                            // Exactly one of UID and GID gets a value, depending on whether the
                            // member is a group; the other is NULL.
                            if (member.IsGroup)
                                UIDParameter.Value = DBNull.Value;   //UID is unknown, is NULL
                            else
                                UIDParameter.Value = member.ID;

                            if (member.IsGroup)
                                GIDParameter.Value = member.ID;
                            else
                                GIDParameter.Value = DBNull.Value;   //GID is unknown, is NULL

                            quotaUnlimitedParameter.Value = member.QuotaUnlimited;
                            
                            // With unlimited quota, size and unit are stored as NULL. ValidateUser
                            // and CreateAccessControl read NULL back as 0.
                            if (member.QuotaUnlimited)
                                quotaSizeParameter.Value = DBNull.Value;   //QuotaSize is not used for unlimited quota, is NULL
                            else
                                quotaSizeParameter.Value = member.QuotaSize;

                            if (member.QuotaUnlimited)
                                quotaUnitParameter.Value = DBNull.Value;   //QuotaUnit is not used for unlimited quota, is NULL
                            else
                                quotaUnitParameter.Value = member.QuotaUnit;

                            // Stored as given, including an empty string.
                            allowedFileTypesParameter.Value = member.AllowedFileTypes;

                            // A column gets true only if every bit of its flag is in the member's
                            // mask. With a mask of 6, a flag of 4 gives (6 & 4) == 4, which is
                            // true, and a flag of 1 gives 0, which is false. The lookup name
                            // Resources.At + key must equal the '@' + key name used when the
                            // parameters were added.
                            foreach (KeyValuePair<string, FileManagerPermissions> permission in _permissions)
                                command.Parameters[Resources.At + permission.Key].Value =
                                    (member.Permissions & permission.Value) == permission.Value;

                            // Notification columns follow the same all-bits test against
                            // member.Notifications.
                            foreach (KeyValuePair<string, Notifications> notification in _notifications)
                                command.Parameters[Resources.At + notification.Key].Value =
                                    (member.Notifications & notification.Value) == notification.Value;

                            // Rows are written one statement at a time on the same connection as
                            // the delete.
                            int ret = command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Looks up the user by name. When validated, it builds the User with culture, groups,
        /// roles and merged root folder permissions, then writes back culture, login count and
        /// login time. Returns null when the name is unknown or the password does not match, and
        /// then nothing is written.
        /// </summary>
        public User ValidateUser(bool isTrustedUser, string username, string password, String languageName)
        {
            bool validated = false;
            User user = null;
            int loginCount = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand pr_selectCommand = connection.CreateCommand())
                {
                    pr_selectCommand.CommandText = SqlStatements.SelectUserByName;

                    DbParameter pr_selectParameter = pr_selectCommand.CreateParameter();
                    pr_selectParameter.ParameterName = "@Name";
                    pr_selectParameter.DbType = DbType.String;
                    pr_selectParameter.Size = 30;
                    pr_selectParameter.Value = username;
                    pr_selectCommand.Parameters.Add(pr_selectParameter);

                    // Ordinals follow SelectUserByName: 0 UID, 1 Name, 2 FullName, 3 Culture, 4
                    // PasswordHash, 5 Salt, 6 to 8 the three password flags, 9 IsDisabled, 10
                    // IsLockedOut, 11 LoginCount, 12 LastLogin. Changing the statement's column
                    // order changes what each ordinal returns.
                    using (DbDataReader pr_dataReader = pr_selectCommand.ExecuteReader())
                    {
                        // Only the first row is read; with no row, validated stays false.
                        if (pr_dataReader.Read())
                        {
                            // A trusted caller skips the password check entirely, but the name
                            // must still match a stored user.
                            if (isTrustedUser)
                                validated = true;
                            else
                            {
                                // The casts expect non-null binary values in both columns.
                                Byte[] hashByte = (Byte[])pr_dataReader.GetValue(4);
                                Byte[] saltByte = (Byte[])pr_dataReader.GetValue(5);

                                // Rebuilds the hash from the stored salt the same way CreateUser
                                // and SetUserPassword do.
                                byte[] checkHashByte = User.CreateHash(
                                    password + Convert.ToBase64String(saltByte));

                                // The two byte arrays are compared through their base64 text,
                                // which is equal exactly when the bytes are.
                                if (Convert.ToBase64String(hashByte) == Convert.ToBase64String(checkHashByte))
                                    validated = true;
                            }

                            // The disabled and locked-out flags are handed to User and
                            // SetPasswordState; this method does not refuse such users itself.
                            if (validated)
                            {
                                int UID = pr_dataReader.GetInt32(0);
                                String name = pr_dataReader.GetString(1);
                                String fullname = pr_dataReader.GetString(2);
                                // The Culture column holds an LCID. NULL falls back to
                                // ApplicationManager.DefaultCulture.
                                CultureInfo culture = pr_dataReader.IsDBNull(3) ? ApplicationManager.DefaultCulture : new CultureInfo(pr_dataReader.GetInt32(3));
                                
                                // When the requested language differs, a specific culture for it
                                // replaces the stored one. For example, stored LCID 1033 gives
                                // 'en', and languageName 'de' yields de-DE. If creation throws,
                                // for an unknown or null name, the culture read from the row
                                // stays.
                                if (culture.TwoLetterISOLanguageName != languageName)
                                {
                                    try { culture = CultureInfo.CreateSpecificCulture(languageName); }
                                    catch { }
                                }
                                
                                // Column 9 is IsDisabled and column 10 is IsLockedOut, in that
                                // order.
                                user = new User(UID, name, fullname, culture, pr_dataReader.GetBoolean(9), pr_dataReader.GetBoolean(10));
                                // A NULL LastLogin in column 12, as for a user that has never
                                // logged in, is passed as DateTime.MinValue.
                                user.SetPasswordState(pr_dataReader.GetBoolean(6), pr_dataReader.GetBoolean(7), pr_dataReader.GetBoolean(8), pr_dataReader.IsDBNull(12) ? DateTime.MinValue : pr_dataReader.GetDateTime(12));

                                // Kept for the increment written at the end of this method.
                                loginCount = pr_dataReader.GetInt32(11);
                            }
                        }
                    }

                    // Returning here, before any group or access query, leaves the user's login
                    // data untouched after a failed attempt.
                    if (!validated)
                        return null;

                    //Create groups
                    Dictionary<int, Group> groups = new Dictionary<int, Group>();
                    // Shared by the group pass and the user pass below, so rows from both merge
                    // into one FileManagerRootFolder per RFID.
                    Dictionary<int, FileManagerRootFolder> rootFolders = new Dictionary<int, FileManagerRootFolder>();

                    //Select groups of the user
                    pr_selectCommand.CommandText = SqlStatements.SelectGroupsOfUser;
                    // Each new statement on this reused command takes a different parameter set,
                    // so the collection is cleared first.
                    pr_selectCommand.Parameters.Clear();

                    DbParameter parameter = pr_selectCommand.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = user.ID;
                    pr_selectCommand.Parameters.Add(parameter);

                    // Ordinals follow SelectGroupsOfUser: 0 user name, 1 GID, 2 group name, 3
                    // IsManager.
                    using (DbDataReader pr_dataReader = pr_selectCommand.ExecuteReader())
                    {
                        while (pr_dataReader.Read())
                        {
                            // A user with no memberships yields one row whose group columns are NULL.
                            if (pr_dataReader.IsDBNull(1))
                                continue;

                            // Ordinals 1 to 3 are read as GID, group name and manager flag.
                            Group group = new Group(pr_dataReader.GetInt32(1), pr_dataReader.GetString(2), pr_dataReader.GetBoolean(3));
                            // Add throws ArgumentException if the same GID arrives twice.
                            groups.Add(group.ID, group);

                            // The administrators group gives the Administrators role even if the
                            // user also manages it; any other group the user manages gives
                            // Managers. Roles from several groups add up. The configured ID is
                            // parsed on every row, and a non-numeric value throws.
                            if (group.ID == int.Parse(ApplicationManager.Configuration[Resources.AdministratorsID]))
                                user.AddRole(Resources.Administrators);
                            else if (group.IsManager)
                                user.AddRole(Resources.Managers);
                        }
                    }

                    // Assigned before the access queries, which loop over the keys of this same
                    // dictionary.
                    user.Groups = groups;

                    //Select all access control lists of all groups
                    pr_selectCommand.CommandText = SqlStatements.SelectAccessControlByGroup;
                    // Cleared so the @UID parameter of the group query does not stay bound.
                    pr_selectCommand.Parameters.Clear();

                    parameter = pr_selectCommand.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    // Added without a value. Each loop pass sets it through Resources.At +
                    // Resources.GID, which must name this parameter.
                    pr_selectCommand.Parameters.Add(parameter);

                    // One query per group. A user in no group runs none, and the folders then come
                    // only from the user's own rows.
                    foreach (int GID in groups.Keys)
                    {
                        pr_selectCommand.Parameters[Resources.At + Resources.GID].Value = GID;

                        // Ordinals follow SelectAccessControlByGroup: 0 RFID, 1 root folder name,
                        // 2 root folder path, 3 access path, 4 QuotaUnlimited read into
                        // allowListQuota, 5 QuotaSize, 6 QuotaUnit, 7 AllowedFileTypes. The
                        // permission flags are read by column name.
                        using (DbDataReader pr_dataReader = pr_selectCommand.ExecuteReader())
                        {
                            FileManagerPermissions permissions;
                            int RFID;
                            String path;
                            bool allowListQuota;
                            int quotaSize;
                            QuotaUnit quotaUnit;
                            String allowedFileTypes;
                            FileManagerRootFolder rootFolder;

                            while (pr_dataReader.Read())
                            {
                                // Reset for each row so flags from one row never carry into the
                                // next.
                                permissions = default(FileManagerPermissions);

                                RFID = pr_dataReader.GetInt32(0);
                                path = pr_dataReader.GetString(3);
                                allowListQuota = pr_dataReader.GetBoolean(4);
                                // NULL size and unit, which are written for unlimited quota,
                                // become 0.
                                quotaSize = (pr_dataReader.IsDBNull(5)) ? 0 : pr_dataReader.GetInt32(5);
                                quotaUnit = (pr_dataReader.IsDBNull(6)) ? 0 : (QuotaUnit)pr_dataReader.GetInt32(6);
                                allowedFileTypes = pr_dataReader.GetString(7);

                                // ORs in every permission whose column is true; a row with two
                                // true columns yields a mask with both flags set.
                                foreach (KeyValuePair<string, FileManagerPermissions> permission in _permissions)
                                {
                                    // The cast expects a non-null boolean in each flag column.
                                    if (!(bool)pr_dataReader[permission.Key])
                                        continue;

                                    permissions |= permission.Value;
                                }

                                // Rows are ordered by RFID and then by path, and the empty path
                                // sorts first. A folder's root row therefore arrives before its
                                // subfolder rows within each group's result.
                                if (rootFolders.ContainsKey(RFID))
                                {
                                    rootFolder = rootFolders[RFID];

                                    // An empty path means the row applies to the root folder
                                    // itself, so its settings are combined into the folder.
                                    if (path == String.Empty)
                                        //This is the permission in RootFolder
                                        rootFolder.Combine(permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                    else
                                    {
                                        // A subfolder already added by an earlier row, from this
                                        // group, another group or later the user, is combined;
                                        // otherwise it is added.
                                        if (rootFolder.ContainsSubfolder(path))
                                            //Add more permissions to an existing Subfolder
                                            rootFolder.GetSubfolder(path).Combine(permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                        else
                                        {
                                            //Create a Subfolder permission
                                            rootFolder.AddSubfolder(path, permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                        }
                                    }
                                }
                                else
                                {
                                    // A subfolder row for a folder that no root row has created
                                    // yet is skipped; a root folder only appears after a row with
                                    // an empty path.
                                    if (path == String.Empty)
                                    {
                                        // root folder, create RootFolder permission
                                        rootFolder = new FileManagerRootFolder(Regex.Replace(pr_dataReader.GetString(1), Resources.MacroUserName, user.Name, RegexOptions.IgnoreCase),
                                            Regex.Replace(pr_dataReader.GetString(2), Resources.MacroUserName, user.Name, RegexOptions.IgnoreCase),
                                            permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                        // Keyed by RFID. Later rows from this group, from other
                                        // groups or from the user's own rows combine into this
                                        // object.
                                        rootFolders.Add(RFID, rootFolder);
                                        // The ID is set after construction; the constructor does
                                        // not take it.
                                        rootFolder.ID = RFID;

                                        //Create Root Folder if it does not exist.
                                        try
                                        {
                                            // Works on the raw path from column 2, before macro
                                            // replacement. Only a path holding
                                            // Resources.MacroUserName, matched ignoring case,
                                            // leads to a per-user directory being created.
                                            String path3 = FileManagerFolder.GetPhysicalPath(pr_dataReader.GetString(2));
                                            if (path3.IndexOf(Resources.MacroUserName, StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                String p = Regex.Replace(path3, Resources.MacroUserName, user.Name, RegexOptions.IgnoreCase);
                                                // Directory.CreateDirectory also creates missing
                                                // parent directories. Any exception from path
                                                // mapping or disk access is swallowed, so login goes
                                                // on without the directory.
                                                if (!Directory.Exists(p))
                                                    Directory.CreateDirectory(p);
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }

                    //Select all access control lists of the user
                    pr_selectCommand.CommandText = SqlStatements.SelectAccessControlByUser;
                    pr_selectCommand.Parameters.Clear();

                    parameter = pr_selectCommand.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = user.ID;
                    pr_selectCommand.Parameters.Add(parameter);

                    // Same merge for rows granted to the user directly, processed after all group
                    // rows and using the same ordinals. Unlike the group pass, no directory is
                    // created here.
                    using (DbDataReader pr_dataReader = pr_selectCommand.ExecuteReader())
                    {
                        FileManagerPermissions permissions;
                        int RFID;
                        String path;
                        bool allowListQuota;
                        int quotaSize;
                        QuotaUnit quotaUnit;
                        String allowedFileTypes;
                        FileManagerRootFolder rootFolder;

                        while (pr_dataReader.Read())
                        {
                            // Reset per row, as in the group pass.
                            permissions = default(FileManagerPermissions);

                            RFID = pr_dataReader.GetInt32(0);
                            path = pr_dataReader.GetString(3);
                            allowListQuota = pr_dataReader.GetBoolean(4);
                            quotaSize = (pr_dataReader.IsDBNull(5)) ? 0 : pr_dataReader.GetInt32(5);
                            quotaUnit = (pr_dataReader.IsDBNull(6)) ? 0 : (QuotaUnit)pr_dataReader.GetInt32(6);
                            allowedFileTypes = pr_dataReader.GetString(7);

                            foreach (KeyValuePair<string, FileManagerPermissions> permission in _permissions)
                            {
                                if (!(bool)pr_dataReader[permission.Key])
                                    continue;

                                permissions |= permission.Value;
                            }

                            // A folder already built from group rows combines with the user's own
                            // rows here.
                            if (rootFolders.ContainsKey(RFID))
                            {
                                rootFolder = rootFolders[RFID];

                                if (path == String.Empty)
                                    //This is the permission in RootFolder
                                    rootFolder.Combine(permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                else
                                {
                                    if (rootFolder.ContainsSubfolder(path))
                                        //Add more permissions to an existing Subfolder
                                        rootFolder.GetSubfolder(path).Combine(permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                    else
                                    {
                                        //Create a Subfolder permission
                                        rootFolder.AddSubfolder(path, permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                    }
                                }
                            }
                            else
                            {
                                // As in the group pass, only an empty-path row creates a root
                                // folder.
                                if (path == String.Empty)
                                {
                                    // root folder, create RootFolder permission
                                    rootFolder = new FileManagerRootFolder(Regex.Replace(pr_dataReader.GetString(1), Resources.MacroUserName, user.Name, RegexOptions.IgnoreCase),
                                        Regex.Replace(pr_dataReader.GetString(2), Resources.MacroUserName, user.Name, RegexOptions.IgnoreCase),
                                        permissions, allowListQuota, quotaSize, quotaUnit, allowedFileTypes);
                                    rootFolders.Add(RFID, rootFolder);
                                    // Set after construction, as in the group pass.
                                    rootFolder.ID = RFID;
                                }
                            }
                        }
                    }

                    //Add root folders to the user
                    user.RootFolders = rootFolders;

                    //Update the culture and login information of the user
                    pr_selectCommand.CommandText = SqlStatements.UpdateUserLogin;
                    pr_selectCommand.Parameters.Clear();

                    // The culture saved is the one chosen above, so a language switch made at
                    // login is kept for later logins.
                    parameter = pr_selectCommand.CreateParameter();
                    parameter.ParameterName = "@Culture";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = user.Culture.LCID;
                    pr_selectCommand.Parameters.Add(parameter);

                    parameter = pr_selectCommand.CreateParameter();
                    parameter.ParameterName = "@LoginCount";
                    parameter.DbType = DbType.Int32;
                    // The count read earlier is incremented in code: a stored LoginCount of 41 is
                    // written as 42.
                    parameter.Value = loginCount + 1;
                    pr_selectCommand.Parameters.Add(parameter);

                    parameter = pr_selectCommand.CreateParameter();
                    parameter.ParameterName = "@LoginTime";
                    parameter.DbType = DbType.DateTime;
                    // One timestamp feeds both LastLogin and LastModified through @LoginTime.
                    parameter.Value = DateTime.Now;
                    pr_selectCommand.Parameters.Add(parameter);

                    parameter = pr_selectCommand.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = user.ID;
                    pr_selectCommand.Parameters.Add(parameter);

                    // The login update runs on the same connection after all readers above are
                    // disposed.
                    pr_selectCommand.ExecuteNonQuery();
                }
            }

            return user;
        }

        /// <summary>
        /// Reads every configuration row into a dictionary keyed by the Key column. Add throws
        /// ArgumentException if a key appears twice.
        /// </summary>
        public Dictionary<string, string> GetConfiguration()
        {
            Dictionary<string, string> configuration = new Dictionary<string, string>();

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.SelectConfiguration;

                    using (DbDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                            configuration.Add(reader.GetString(0), reader.GetString(1));
                    }
                }
            }

            return configuration;
        }

        /// <summary>
        /// Adds one member row to the access control list, creating the entry for its path if
        /// needed. Column 1 is read as the path, 2 id, 3 name, 4 unlimited flag, 5 and 6 quota size
        /// and unit, 7 allowed file types; flags are read by column name.
        /// </summary>
        private void CreateAccessControl(int RFID, DbDataReader reader, SortedDictionary<string, AccessControl> accessControlList, bool isGroup)
        {
            // A NULL path is stored under the empty key, the same key as the root folder entry.
            string path = reader.IsDBNull(1) ? String.Empty : reader.GetString(1);
            AccessControl accessControl;
            // Rows for the same path share one AccessControl, so users and groups read in separate
            // passes end up in the same entry.
            if (accessControlList.ContainsKey(path))
                accessControl =  accessControlList[path];
            else
            {
                accessControl = new AccessControl(RFID, path);
                accessControlList.Add(path, accessControl);
            }

            int ID = reader.GetInt32(2);
            String name = reader.GetString(3);
            bool quotaUnlimited = reader.GetBoolean(4);
            int quotaSize = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
            // A NULL unit becomes the QuotaUnit whose value is 0.
            QuotaUnit quotaUnit = (QuotaUnit)(reader.IsDBNull(6) ? 0 : reader.GetInt32(6));

            FileManagerPermissions permissions = default(FileManagerPermissions);
            Notifications notifications = default(Notifications);

            // Both flag sets are read by column name, so the calling query must select every
            // permission column and every notification column.
            foreach (KeyValuePair<string, FileManagerPermissions> permission in _permissions)
            {
                if (!(bool)reader[permission.Key])
                    continue;

                permissions |= permission.Value;
            }

            foreach (KeyValuePair<string, Notifications> notification in _notifications)
            {
                if (!(bool)reader[notification.Key])
                    continue;

                notifications |= notification.Value;
            }

            // NULL allowed file types become an empty string.
            String allowedFileTypes = reader.IsDBNull(7) ? String.Empty : reader.GetString(7);

            AccessControlMember memberAccessControl = new AccessControlMember(ID, isGroup, permissions, quotaUnlimited,
                quotaSize, quotaUnit, allowedFileTypes, notifications);

            // Members are keyed by user or group name within each path entry.
            accessControl.Members.Add(name, memberAccessControl);
        }

        public SortedDictionary<string, AccessControl> GetRootFolderAccessControl(int RFID)
        {
            SortedDictionary<string, AccessControl> accessControlList = new SortedDictionary<string, AccessControl>();

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    //Select members
                    command.CommandText = SqlStatements.SelectMemberUsers;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            CreateAccessControl(RFID, reader, accessControlList, false);
                    }

                    //Select groups
                    command.CommandText = SqlStatements.SelectMemberGroups;

                    // The @RFID parameter from the user query is still bound and serves this
                    // statement.
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            CreateAccessControl(RFID, reader, accessControlList, true);
                    }
                }
            }

            return accessControlList;
        }

        /// <summary>
        /// Reads only user rows. The query limits them to users at or above the administrators ID
        /// from configuration and to members of the group whose IsManager equals managerID.
        /// </summary>
        public SortedDictionary<string, AccessControl> GetRootFolderAccessControlByGroup(int RFID, int GID, int managerID)
        {
            SortedDictionary<string, AccessControl> accessControlList = new SortedDictionary<string, AccessControl>();

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    //Select members
                    command.CommandText = SqlStatements.SelectMemberUsersByGroup;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@MaxFileVistaUsersID";
                    parameter.DbType = DbType.Int32;
                    // int.Parse throws if the configured administrators ID is missing or not
                    // numeric.
                    parameter.Value = int.Parse(ApplicationManager.Configuration[Resources.AdministratorsID]);
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsGroup";
                    parameter.DbType = DbType.Boolean;
                    parameter.Value = false;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@ManagerID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = managerID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            CreateAccessControl(RFID, reader, accessControlList, false);
                    }
                }
            }

            return accessControlList;
        }

        /// <summary>
        /// Maps each member name to Resources.PGID, then the UID, then Resources.Comma, then
        /// Resources.Manager for a manager or nothing otherwise. Example: UID 7, not a manager,
        /// gives PGID + '7' + Comma. The sorted dictionary orders entries by name, and a repeated
        /// name makes Add throw.
        /// </summary>
        public SortedDictionary<string, String> GetGroupMembers(int GID)
        {
            SortedDictionary<string, String> members = new SortedDictionary<string, String>();

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.SelectGroupMembers;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            String value = Resources.PGID + reader.GetInt32(0);
                            String name = reader.GetString(1);
                            // IsManager is read with GetBoolean, so column 2 must not be NULL.
                            String isManager = reader.GetBoolean(2) ? Resources.Manager : String.Empty;
                            value += Resources.Comma + isManager;

                            members.Add(name, value);
                        }
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Inserts each pair with one prepared parameter set, changing only the values between
        /// executions.
        /// </summary>
        public void CreateConfiguration(Dictionary<string, string> configuration)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand insertCommand = connection.CreateCommand())
                {

                    insertCommand.CommandText = SqlStatements.InsertConfiguration;

                    DbParameter parameter = insertCommand.CreateParameter();
                    parameter.ParameterName = "@Key";
                    parameter.DbType = DbType.String;
                    parameter.Size = 50;
                    insertCommand.Parameters.Add(parameter);

                    parameter = insertCommand.CreateParameter();
                    parameter.ParameterName = "@Content";
                    parameter.DbType = DbType.String;
                    parameter.Size = 255;
                    insertCommand.Parameters.Add(parameter);

                    // An empty dictionary opens a connection and inserts nothing.
                    foreach (KeyValuePair<string, string> pair in configuration)
                    {
                        insertCommand.Parameters["@Key"].Value = pair.Key;
                        insertCommand.Parameters["@Content"].Value = pair.Value;

                        int ret = insertCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// A null value deletes the key, and any other value updates its content. An update for a
        /// key that is not stored affects no rows and does not insert it.
        /// </summary>
        public void UpdateConfiguration(Dictionary<string, string> configuration)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                using (DbCommand deleteCommand = connection.CreateCommand())
                {

                    updateCommand.CommandText = SqlStatements.UpdateConfiguration;

                    DbParameter parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@Key";
                    parameter.DbType = DbType.String;
                    parameter.Size = 50;
                    updateCommand.Parameters.Add(parameter);

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@Content";
                    parameter.DbType = DbType.String;
                    parameter.Size = 255;
                    updateCommand.Parameters.Add(parameter);

                    // The delete command gets its own @Key parameter, so the two commands never
                    // share a parameter object.
                    deleteCommand.CommandText = SqlStatements.DeleteConfiguration;

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@Key";
                    parameter.DbType = DbType.String;
                    parameter.Size = 50;
                    deleteCommand.Parameters.Add(parameter);

                    foreach (KeyValuePair<string, string> pair in configuration)
                    {
                        // null and the empty string differ here: null deletes the row, while an
                        // empty string is stored as content.
                        if (pair.Value == null)
                        {
                            deleteCommand.Parameters["@Key"].Value = pair.Key;

                            int ret1 = deleteCommand.ExecuteNonQuery();
                        }
                        else
                        {
                            updateCommand.Parameters["@Key"].Value = pair.Key;
                            updateCommand.Parameters["@Content"].Value = pair.Value;

                            int ret2 = updateCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        public void DeleteUser(int UID)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    command.Parameters.Add(parameter);

                    command.CommandText = SqlStatements.DeleteMembershipsByUser;
                    int ret = command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.DeleteAccessControlListByUser;
                    ret = command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.DeleteDirectLinkByUser;
                    ret = command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.DeleteUser;
                    ret = command.ExecuteNonQuery();
                }
            }
        }

        public void DeleteGroup(int GID)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    command.CommandText = SqlStatements.DeleteMembershipsByGroup;
                    int ret = command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.DeleteAccessControlListByGroup;
                    ret = command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.DeleteGroup;
                    ret = command.ExecuteNonQuery();
                }
            }
        }

        public void DeleteRootFolder(int RFID)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);
          
                    command.CommandText = SqlStatements.DeleteAccessControlListByRootFolder;
                    int ret = command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.DeleteDirectLinkByRootFolder;
                    ret = command.ExecuteNonQuery();

                    command.CommandText = SqlStatements.DeleteRootFolder;
                    ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only the Name column changes. The UID stays, so memberships, access rows and direct
        /// links keyed by UID still point to the user. Event rows store the name as text and are
        /// not changed.
        /// </summary>
        public void RenameUser(int UID, string newName)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = SqlStatements.RenameUser;

                    DbParameter parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.DbType = DbType.String;
                    parameter.Size = 30;
                    parameter.Value = newName;
                    updateCommand.Parameters.Add(parameter);

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    updateCommand.Parameters.Add(parameter);

                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only the Name column changes; memberships and access rows keyed by GID are unaffected.
        /// </summary>
        public void RenameGroup(int GID, string newName)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.RenameGroup;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.DbType = DbType.String;
                    parameter.Size = 30;
                    parameter.Value = newName;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    int ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only the Name column changes; the stored path and all rows keyed by RFID stay as they
        /// are.
        /// </summary>
        public void RenameRootFolder(int RFID, string newName)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = SqlStatements.RenameRootFolder;

                    DbParameter parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.DbType = DbType.String;
                    parameter.Size = 50;
                    parameter.Value = newName;
                    updateCommand.Parameters.Add(parameter);

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    updateCommand.Parameters.Add(parameter);

                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The COUNT scalar of all user rows is unboxed straight to Int32.
        /// </summary>
        public int GetNumberOfUsers()
        {
            int rowCount = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.NumberOfUsers;
                    rowCount = (Int32)selectCommand.ExecuteScalar();
                }
            }

            return rowCount;
        }

        public int GetNumberOfGroupUsers(int GID)
        {
            int rowCount = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.NumberOfGroupUsers;

                    DbParameter parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    selectCommand.Parameters.Add(parameter);

                    rowCount = (Int32)selectCommand.ExecuteScalar();
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Counts event rows by their LogTime values.
        /// </summary>
        public int GetNumberOfEvents()
        {
            int rowCount = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.NumberOfEvents;
                    rowCount = (Int32)selectCommand.ExecuteScalar();
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Deletes events logged at or before now minus the given number of days. A value of 30
        /// removes everything 30 or more days old, 0 removes everything up to now, and a negative
        /// value puts the cutoff in the future.
        /// </summary>
        public void DeleteOldEvents(int days)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.DeleteOldEvents;

                    DbParameter parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@LogTime";
                    parameter.DbType = DbType.DateTime;
                    parameter.Value = DateTime.Now.AddDays(-1 * days);
                    command.Parameters.Add(parameter);

                    int ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes one event row. The user is stored as a name of up to 30 characters and the
        /// description as up to 3000.
        /// </summary>
        public void InsertEvent(EventTypes eventType, String user, String description)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.InsertEvent;

                    DbParameter parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@EventType";
                    parameter.DbType = DbType.Int32;
                    // Stores the bit position of the event flag: 1 gives 0, 8 gives 3. Math.Log
                    // returns a double, which is handed to a parameter declared as Int32.
                    parameter.Value = Math.Log((int)eventType, 2);
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@LogTime";
                    parameter.DbType = DbType.DateTime;
                    parameter.Value = DateTime.Now;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@User";
                    parameter.DbType = DbType.String;
                    parameter.Size = 30;
                    parameter.Value = user;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@Description";
                    parameter.DbType = DbType.String;
                    parameter.Size = 3000;
                    parameter.Value = description;
                    command.Parameters.Add(parameter);

                    int ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// True when at least one row links the user to the group.
        /// </summary>
        public bool MembershipExists(int UID, int GID)
        {
            int count = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.MembershipExists;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    count = (Int32)command.ExecuteScalar();
                }
            }

            if (count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the number of membership rows for the user, which is the number of groups it is
        /// in when no pair repeats.
        /// </summary>
        public int MembershipCount(int UID)
        {
            int count = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.MembershipCount;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    command.Parameters.Add(parameter);

                    count = (Int32)command.ExecuteScalar();
                }
            }

            return count;
        }

        /// <summary>
        /// Removes the link between the user and the group. No error is raised if none exists.
        /// </summary>
        public void DeleteMembership(int UID, int GID)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.DeleteMembership;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    int ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Counts memberships of the user in the group that have IsManager true; any count above 0
        /// means the user manages the group.
        /// </summary>
        public bool GroupManagerExists(int UID, int GID)
        {
            int count = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.GroupManagerExists;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsManager";
                    parameter.DbType = DbType.Boolean;
                    parameter.Value = true;
                    command.Parameters.Add(parameter);

                    count = (Int32)command.ExecuteScalar();
                }
            }

            if (count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Adds the user to the group as a plain member. IsManager is always false here;
        /// UpdateMemberships is the path that sets managers.
        /// </summary>
        public void InsertMembership(int UID, int GID)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.InsertMembership;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsManager";
                    parameter.DbType = DbType.Boolean;
                    parameter.Value = false;
                    command.Parameters.Add(parameter);

                    int ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// True when the group has at least one access row, at any path, on the root folder.
        /// </summary>
        public bool AccessControlOfGroupExists(int RFID, int GID)
        {
            int count = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.AccessControlOfGroupExists;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);
                    count = (Int32)command.ExecuteScalar();
                }
            }

            if (count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Stamps the folder's LastModified, then replaces the access rows within the group's scope
        /// through UpdateAccessControlListOfRootFolder. A GID of 0 there means the full delete
        /// instead. A null list leaves the rows unchanged.
        /// </summary>
        public void UpdateGroupRootFolder(int RFID, SortedDictionary<string, AccessControl> accessControlList, int GID, int managerID)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.UpdateGroupRootFolder;

                    DbParameter parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@LastModified";
                    parameter.DbType = DbType.DateTime;
                    parameter.Value = DateTime.Now;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);

                    int ret = command.ExecuteNonQuery();
                }
            }

            //Insert all accessControl items of the root folder
            UpdateAccessControlListOfRootFolder(RFID, accessControlList, GID, managerID);
        }

        /// <summary>
        /// Lists user names first, then group names not already listed, so a group sharing a name
        /// with a user appears once. Contains scans the list, so the merge takes time proportional
        /// to the square of the name count.
        /// </summary>
        public List<String> GetRootFolderMemberNames(int RFID)
        {
            List<String> members = new List<String>();

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.SelectRootFolderMemberNames;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);
                    
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            members.Add(reader.GetString(0));
                    }

                    // Same command and same bound @RFID parameter for the group query.
                    command.CommandText = SqlStatements.SelectRootFolderMemberNamesOfGroups;

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (!members.Contains(reader.GetString(0)))
                                members.Add(reader.GetString(0));
                        }
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Lists the names of users with access rows on the folder, limited like
        /// GetRootFolderAccessControlByGroup. Groups are not listed.
        /// </summary>
        public List<String> GetRootFolderMemberNamesByGroup(int RFID, int GID, int managerID)
        {
            List<String> members = new List<String>();

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.SelectRootFolderMemberNamesByGroup;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@MaxFileVistaUsersID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = int.Parse(ApplicationManager.Configuration[Resources.AdministratorsID]);
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsGroup";
                    parameter.DbType = DbType.Boolean;
                    parameter.Value = false;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@ManagerID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = managerID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@RFID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = RFID;
                    command.Parameters.Add(parameter);

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            members.Add(reader.GetString(0));
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Runs EventOfGroupExists with the administrators ID, the manager flag, the group and the
        /// EID bound. Returns true when the count is positive.
        /// </summary>
        public bool EventOfGroupExists(int EID, int GID, int managerID)
        {
            int count = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.EventOfGroupExists;

                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@MaxFileVistaUsersID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = int.Parse(ApplicationManager.Configuration[Resources.AdministratorsID]);
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsGroup";
                    parameter.DbType = DbType.Boolean;
                    parameter.Value = false;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@ManagerID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = managerID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@GID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = GID;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@EID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = EID;
                    command.Parameters.Add(parameter);

                    count = (Int32)command.ExecuteScalar();
                }
            }

            if (count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Deletes every event row; compare DeleteOldEvents for a cutoff.
        /// </summary>
        public void DeleteEvents()
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.DeleteEvents;

                    int ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes only the Culture column, which ValidateUser reads back as an LCID.
        /// </summary>
        public void UpdateUserSettings(int UID, int culture)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.UpdateUserSettings;

                    DbParameter parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@Culture";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = culture;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    command.Parameters.Add(parameter);

                    int ret = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Locks the account by name rather than by UID, so an unknown name updates nothing.
        /// UpdateUser and SetUserPassword are the paths that unlock.
        /// </summary>
        public void LockOutUser(string username)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.LockOutUser;

                    DbParameter parameter;

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@IsLockedOut";
                    parameter.DbType = DbType.Boolean;
                    parameter.Value = true;
                    command.Parameters.Add(parameter);

                    parameter = command.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.DbType = DbType.String;
                    parameter.Size = 30;
                    parameter.Value = username;
                    command.Parameters.Add(parameter);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds a map from RFID to path to member ID to NotificationMember from one query.
        /// Members without an email are left out. Rows for the same member under the same RFID and
        /// path combine their notification flags.
        /// </summary>
        public Dictionary<int, Dictionary<string, Dictionary<int, NotificationMember>>> GetNotificationBindings()
        {
            Dictionary<int, Dictionary<string, Dictionary<int, NotificationMember>>> notificationBindings = new Dictionary<int, Dictionary<string, Dictionary<int, NotificationMember>>>();

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = SqlStatements.SelectNotificationBindings;

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int RFID = reader.GetInt32(0);
                            // The path here is column 1, which the query takes from the root
                            // folder row.
                            string path = reader.GetString(1);
                            int ID = reader.GetInt32(2);
                            string name = reader.GetString(3);
                            string fullname = reader.GetString(4);
                            string email = reader.GetString(5);

                            // Starts from no flags and ORs in each notification column that is
                            // true.
                            Notifications notifications = (Notifications)0;
                            foreach (KeyValuePair<string, Notifications> notification in _notifications)
                            {
                                if (!(bool)reader[notification.Key])
                                    continue;

                                notifications |= notification.Value;
                            }

                            //Only members with an email address can be notified
                            if (email != String.Empty)
                            {
                                // The inner dictionaries are created the first time an RFID or a
                                // path is seen.
                                Dictionary<string, Dictionary<int, NotificationMember>> folders;
                                if (!notificationBindings.TryGetValue(RFID, out folders))
                                {
                                    folders = new Dictionary<string, Dictionary<int, NotificationMember>>();
                                    notificationBindings.Add(RFID, folders);
                                }

                                Dictionary<int, NotificationMember> members;
                                if (!folders.TryGetValue(path, out members))
                                {
                                    members = new Dictionary<int, NotificationMember>();
                                    folders.Add(path, members);
                                }

                                NotificationMember notificationMember;
                                // Example: a member listed twice under the same folder, first with
                                // flag A and then with flag B, ends with A and B combined in one
                                // NotificationMember.
                                if (!members.TryGetValue(ID, out notificationMember))
                                {
                                    notificationMember = new NotificationMember(name, fullname, email, notifications);
                                    members.Add(ID, notificationMember);
                                }
                                else
                                    //Combine notifications of the same member
                                    notificationMember.Combine(notifications);
                            }
                        }
                    }
                }
            }

            return notificationBindings;
        }

        /// <summary>
        /// Inserts a link with HitCount 0 and IsDisabled false and returns its new ID, read on the
        /// same connection. A null isInline, expirationTime or hitLimit is stored as NULL. A null
        /// password stores NULL for hash and salt; otherwise the hash is built like a user
        /// password.
        /// </summary>
        public int CreateDirectLink(int UID, int RFID, string subfolder, string name, string nameForURL, bool isFolder,
            bool? isInline, DateTime? expirationTime, int? hitLimit, String password)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand insertCommand = connection.CreateCommand())
                {
                    insertCommand.CommandText = SqlStatements.InsertDirectLink;

                    DbParameter insertParameter;

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@UID";
                    insertParameter.DbType = DbType.Int32;
                    insertParameter.Value = UID;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@RFID";
                    insertParameter.DbType = DbType.Int32;
                    insertParameter.Value = RFID;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Subfolder";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 255;
                    insertParameter.Value = subfolder;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Name";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 255;
                    insertParameter.Value = name;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@NameForURL";
                    insertParameter.DbType = DbType.String;
                    insertParameter.Size = 255;
                    insertParameter.Value = nameForURL;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@IsFolder";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = isFolder;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@IsInline";
                    insertParameter.DbType = DbType.Boolean;
                    // The casts to Object let the conditional mix DBNull with a boxed nullable
                    // value.
                    insertParameter.Value = isInline == null ? DBNull.Value : (Object)isInline;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@ExpirationTime";
                    insertParameter.DbType = DbType.DateTime;
                    insertParameter.Value = expirationTime == null ? DBNull.Value : (Object)expirationTime;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@HitLimit";
                    insertParameter.DbType = DbType.Int32;
                    insertParameter.Value = hitLimit == null ? DBNull.Value : (Object)hitLimit;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@HitCount";
                    insertParameter.DbType = DbType.Int32;
                    insertParameter.Value = 0;
                    insertCommand.Parameters.Add(insertParameter);

                    // The salt is created even when no password is given; it is then not stored.
                    byte[] salt = User.CreateSalt();

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@PasswordHash";
                    insertParameter.DbType = DbType.Binary;
                    insertParameter.Size = 16;
                    insertParameter.Value = password == null ? DBNull.Value : (Object)User.CreateHash(password + Convert.ToBase64String(salt));
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Salt";
                    insertParameter.DbType = DbType.Binary;
                    insertParameter.Size = 16;
                    insertParameter.Value = password == null ? DBNull.Value : (Object)salt;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@IsDisabled";
                    insertParameter.DbType = DbType.Boolean;
                    insertParameter.Value = false;
                    insertCommand.Parameters.Add(insertParameter);

                    insertParameter = insertCommand.CreateParameter();
                    insertParameter.ParameterName = "@Created";
                    insertParameter.DbType = DbType.DateTime;
                    insertParameter.Value = DateTime.Now;
                    insertCommand.Parameters.Add(insertParameter);

                    insertCommand.ExecuteNonQuery();

                    insertCommand.CommandText = Resources.SelectIdentity;
                    insertCommand.Parameters.Clear();

                    // Read with Resources.SelectIdentity after the insert, as in CreateUser.
                    return Convert.ToInt32(insertCommand.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Overwrites every listed column. A null isInline, expirationTime or hitLimit clears the
        /// stored value to NULL instead of keeping it. The password is changed only through
        /// SetDirectLinkPassword.
        /// </summary>
        public void UpdateDirectLink(int DLID, string nameForURL,
            bool? isInline, DateTime? expirationTime, int? hitLimit, bool isDisabled)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = SqlStatements.UpdateDirectLink;

                    DbParameter updateParameter;

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@NameForURL";
                    updateParameter.DbType = DbType.String;
                    updateParameter.Size = 255;
                    updateParameter.Value = nameForURL;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@IsInline";
                    updateParameter.DbType = DbType.Boolean;
                    updateParameter.Value = isInline == null ? DBNull.Value : (Object)isInline;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@ExpirationTime";
                    updateParameter.DbType = DbType.DateTime;
                    updateParameter.Value = expirationTime == null ? DBNull.Value : (Object)expirationTime;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@HitLimit";
                    updateParameter.DbType = DbType.Int32;
                    updateParameter.Value = hitLimit == null ? DBNull.Value : (Object)hitLimit;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@IsDisabled";
                    updateParameter.DbType = DbType.Boolean;
                    updateParameter.Value = isDisabled;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@LastModified";
                    updateParameter.DbType = DbType.DateTime;
                    updateParameter.Value = DateTime.Now;
                    updateCommand.Parameters.Add(updateParameter);

                    updateParameter = updateCommand.CreateParameter();
                    updateParameter.ParameterName = "@DLID";
                    updateParameter.DbType = DbType.Int32;
                    updateParameter.Value = DLID;
                    updateCommand.Parameters.Add(updateParameter);

                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// True when some link already uses this URL name.
        /// </summary>
        public bool DirectLinkExists(string nameForURL)
        {
            int matchingNameForURLs = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.DirectLinkExists;

                    DbParameter parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@NameForURL";
                    parameter.DbType = DbType.String;
                    parameter.Size = 255;
                    parameter.Value = nameForURL;
                    selectCommand.Parameters.Add(parameter);

                    matchingNameForURLs = (Int32)selectCommand.ExecuteScalar();
                }
            }

            if (matchingNameForURLs <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// True when the link was created by the user, so only its owner may change it.
        /// </summary>
        public bool DirectLinkOfUserExists(int DLID, int UID)
        {
            int matchingDirectLinks = 0;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.DirectLinkOfUserExists;

                    DbParameter parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@DLID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = DLID;
                    selectCommand.Parameters.Add(parameter);

                    parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@UID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = UID;
                    selectCommand.Parameters.Add(parameter);

                    matchingDirectLinks = (Int32)selectCommand.ExecuteScalar();
                }
            }

            return matchingDirectLinks > 0;
        }

        /// <summary>
        /// A null password removes protection by storing NULL for hash and salt; otherwise a new
        /// salt and hash replace the old ones.
        /// </summary>
        public void SetDirectLinkPassword(int DLID, string password)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand pr_updateCommand = connection.CreateCommand())
                {
                    pr_updateCommand.CommandText = SqlStatements.UpdateDirectLinkPassword;

                    byte[] salt = User.CreateSalt();

                    DbParameter pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@PasswordHash";
                    pr_updateParameter.DbType = DbType.Binary;
                    pr_updateParameter.Size = 16;
                    pr_updateParameter.Value = password == null ? DBNull.Value : (Object)User.CreateHash(password + Convert.ToBase64String(salt));
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@Salt";
                    pr_updateParameter.DbType = DbType.Binary;
                    pr_updateParameter.Size = 16;
                    pr_updateParameter.Value = password == null ? DBNull.Value : (Object)salt;
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateParameter = pr_updateCommand.CreateParameter();
                    pr_updateParameter.ParameterName = "@DLID";
                    pr_updateParameter.DbType = DbType.Int32;
                    pr_updateParameter.Value = DLID;
                    pr_updateCommand.Parameters.Add(pr_updateParameter);

                    pr_updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the first row for the URL name, or returns null when there is none. The statement
        /// selects all columns, so ordinals 0 to 15 depend on the order of the result's columns.
        /// NULL options become null values, and a NULL hash or salt becomes a null array.
        /// </summary>
        public DirectLink GetDirectLink(string nameForURL)
        {
            DirectLink directLink = null;

            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = SqlStatements.SelectDirectLink;

                    DbParameter parameter = selectCommand.CreateParameter();
                    parameter.ParameterName = "@NameForURL";
                    parameter.DbType = DbType.String;
                    parameter.Size = 255;
                    parameter.Value = nameForURL;
                    selectCommand.Parameters.Add(parameter);

                    using (DbDataReader reader = selectCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            int DLID = reader.GetInt32(0);
                            String fileName = reader.GetString(1);
                            int RFID = reader.GetInt32(2);
                            String subfolder = reader.GetString(3);
                            String name = reader.GetString(4);
                            String nameForURL0 = reader.GetString(5);
                            String email = reader.GetString(6);
                            String username = reader.GetString(7);
                            bool isFolder = reader.GetBoolean(8);
                            bool? isInline = reader.IsDBNull(9) ? (Boolean?)null : reader.GetBoolean(9);
                            DateTime? expirationTime = reader.IsDBNull(10) ? (DateTime?)null : reader.GetDateTime(10);
                            int? hitLimit = reader.IsDBNull(11) ? (Int32?)null : reader.GetInt32(11);
                            int hitCount = reader.GetInt32(12);
                            // A NULL hash or salt becomes null, so the DirectLink receives null
                            // arrays for a link without a password.
                            byte[] passwordHash = reader.IsDBNull(13) ? null : (byte[])reader.GetValue(13);
                            byte[] salt = reader.IsDBNull(14) ? null : (byte[])reader.GetValue(14);
                            bool isDisabled = reader.GetBoolean(15);

                            directLink = new DirectLink(DLID, fileName, RFID, subfolder, name, nameForURL0, email, username,
                                isFolder, isInline, expirationTime, hitLimit, hitCount, passwordHash, salt, isDisabled);
                        }
                    }
                }
            }

            return directLink;
        }

        /// <summary>
        /// Sets the count to the value given, which the caller computes, and stamps LastAccessed
        /// with local time.
        /// </summary>
        public void UpdateDirectLinkHitCount(int DLID, int hitCount)
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();

                using (DbCommand updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = SqlStatements.UpdateDirectLinkHitCount;
                    DbParameter parameter;

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@HitCount";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = hitCount;
                    updateCommand.Parameters.Add(parameter);

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@LastAccessed";
                    parameter.DbType = DbType.DateTime;
                    parameter.Value = DateTime.Now;
                    updateCommand.Parameters.Add(parameter);

                    parameter = updateCommand.CreateParameter();
                    parameter.ParameterName = "@DLID";
                    parameter.DbType = DbType.Int32;
                    parameter.Value = DLID;
                    updateCommand.Parameters.Add(parameter);

                    updateCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Holds the statement texts as mutable static strings shared by every instance; the
        /// constructor rewrites the access-control statements in place. Every statement keeps the
        /// literal {Prefix} text before its table names.
        /// </summary>
        public static class SqlStatements
        {
            public static string SelectConfiguration = @"SELECT [Key], [Content] FROM {Prefix}Configuration";

            public static string InsertConfiguration = @"INSERT INTO {Prefix}Configuration VALUES(@Key, @Content)";

            public static string UpdateConfiguration = @"UPDATE {Prefix}Configuration SET [Content] = @Content WHERE [Key] = @Key";

            public static string DeleteConfiguration = @"DELETE FROM {Prefix}Configuration WHERE [Key] = @Key";

            /// <summary>
            /// The column order here fixes the ordinals ValidateUser reads, so moving a column
            /// changes what it receives.
            /// </summary>
            public static string SelectUserByName = @"SELECT [UID],
                                            [Name],
                                            [FullName],
                                            [Culture],
                                            [PasswordHash],
                                            [Salt],
                                            [PasswordNeverExpires],
                                            [CannotChangePassword],
                                            [ForceChangePassword],
                                            [IsDisabled],
                                            [IsLockedOut],
                                            [LoginCount],
                                            [LastLogin]
                                            FROM {Prefix}Users WHERE [Name] = @Name";

            public static string UpdateUserLogin = @"UPDATE {Prefix}Users SET [Culture] = @Culture, [LoginCount] = @LoginCount, [LastLogin] = @LoginTime, [LastModified] = @LoginTime WHERE [UID] = @UID";

            /// <summary>
            /// The left joins keep the user row even without a membership, so such a user yields
            /// one row with NULL group columns; ValidateUser skips that row by testing ordinal 1.
            /// </summary>
            public static string SelectGroupsOfUser = @"SELECT {Prefix}Users.[Name] AS UserName, {Prefix}Groups.GID, {Prefix}Groups.Name AS GroupName, IsManager
                                                        FROM {Prefix}Users
                                                        LEFT JOIN {Prefix}Memberships ON {Prefix}Users.UID={Prefix}Memberships.UID
                                                        LEFT JOIN {Prefix}Groups ON {Prefix}Memberships.GID={Prefix}Groups.GID                 
                                                        WHERE {Prefix}Users.UID=@UID";

            /// <summary>
            /// A constant 0 or 1 in the GID column tells user rows from group rows in the union,
            /// and ManagerName is always NULL.
            /// </summary>
            public static string SelectUsers = @"SELECT [Name], UID AS ID, [Description], 0 AS GID, NULL AS [MaximumMembers], NULL AS ManagerName
                                                FROM {Prefix}Users
                                                UNION ALL
                                                SELECT [Name], GID AS ID, [Description], 1 AS GID, [MaximumMembers], NULL AS ManagerName
                                                FROM {Prefix}Groups";
            
            public static string SelectUsersOfGroup = @"SELECT Groups.Name AS GroupName,
                                                        Users.Name AS UserName,
                                                        Users.FullName AS FullName
                                                        FROM (
                                                                SELECT GID AS GroupID, Name
                                                                FROM {Prefix}Groups
                                                            ) AS Groups
                                                        LEFT OUTER JOIN
                                                            (
                                                                SELECT GID AS GroupID, Name
                                                                FROM {Prefix}Groups
                                                            ) AS GroupInfos
                                                        ON Groups.GroupID=GroupInfos.GroupID
                                                        INNER JOIN (
                                                                    SELECT UID AS UserID, Name, FullName
                                                                    FROM {Prefix}Users
                                                                   ) AS Users
                                                        ON GroupInfos.UserID=Users.UserID
                                                        WHERE Groups.Name=@GroupName";

            public static string SelectGroups = @"SELECT {Prefix}Groups.GID AS GroupID,
                                                {Prefix}Groups.Name AS GroupName,
                                                {Prefix}Users.Name AS UserName,
                                                {Prefix}Users.FullName AS FullName
                                                FROM {Prefix}Groups
                                                INNER JOIN {Prefix}Users
                                                RIGHT JOIN {Prefix}Memberships
                                                ON {Prefix}Users.UID={Prefix}Memberships.UID
                                                ON {Prefix}Groups.GID={Prefix}Memberships.GID";

            public static string SelectRootFolders = @"SELECT Name AS RootFolderName 
                                                        FROM {Prefix}RootFolders";
            
            public static string SelectRootFoldersOfGroup = @"SELECT {Prefix}RootFolders.[Name] AS RootFolderName
                                                            FROM {Prefix}Groups
                                                            LEFT OUTER JOIN
                                                                (
                                                                    SELECT *
                                                                    FROM {Prefix}RootFolders
                                                                ) AS RootFolderInfos
                                                            ON {Prefix}Groups.GID=RootFolderInfos.RFID
                                                            INNER JOIN {Prefix}RootFolders
                                                            ON RootFolderInfos.RFID={Prefix}RootFolders.RFID
                                                            WHERE {Prefix}Groups.[Name]=@GroupName";

            /// <summary>
            /// Counts matching names; callers treat any count above 0 as taken.
            /// </summary>
            public static string UserExists = @"SELECT COUNT([Name]) AS MatchingNames
                                                FROM {Prefix}Users
                                                WHERE [Name]=@Name";

            /// <summary>
            /// Column list and VALUES list are in the same order.
            /// </summary>
            public static string InsertUser = @"INSERT INTO {Prefix}Users([Name], [FullName], [Email], [Description],
                                            [PasswordHash], [Salt], [PasswordNeverExpires], [CannotChangePassword],
                                            [ForceChangePassword],
                                            [IsDisabled], [IsLockedOut], [LoginCount], [IsOnline], [IsApproved],
                                            [Created], [LastModified])
                                            VALUES(@Name, @FullName, @Email, @Description,
                                            @PasswordHash, @Salt, @PasswordNeverExpires, @CannotChangePassword,
                                            @ForceChangePassword,
                                            @IsDisabled, @IsLockedOut, @LoginCount, @IsOnline, @IsApproved,
                                            @Created, @LastModified)";

            public static string DeleteUser = @"DELETE FROM {Prefix}Users WHERE [UID]=@UID";

            public static string DeleteMembershipsByUser = @"DELETE FROM {Prefix}Memberships WHERE UID=@UID";

            public static string DeleteAccessControlListByUser = @"DELETE FROM {Prefix}AccessControl WHERE UID=@UID";

            public static string RenameUser = @"UPDATE {Prefix}Users SET [Name]=@Name WHERE [UID]=@UID";

            public static string SelectUser = @"SELECT * FROM {Prefix}Users WHERE [UID]=@UID";

            public static string UpdateUser = @"UPDATE {Prefix}Users SET
                                            [FullName]=@FullName,
                                            [Email]=@Email,
                                            [Description]=@Description,
                                            [PasswordNeverExpires]=@PasswordNeverExpires,
                                            [CannotChangePassword]=@CannotChangePassword,
                                            [ForceChangePassword]=@ForceChangePassword,
                                            [IsDisabled]=@IsDisabled,
                                            [IsLockedOut]=@IsLockedOut,
                                            [LastModified]=@LastModified
                                            WHERE [UID]=@UID";

            public static string UpdateUserPassword = @"UPDATE {Prefix}Users SET
                                                    [PasswordHash]=@PasswordHash,
                                                    [Salt]=@Salt,
                                                    [ForceChangePassword]=@ForceChangePassword,
                                                    [IsLockedOut]=@IsLockedOut,
                                                    [LastModified]=@LastModified
                                                    WHERE [UID]=@UID";

            public static string GroupExists = @"SELECT COUNT([Name]) AS MatchingNames
                                                    FROM {Prefix}Groups
                                                    WHERE [Name]=@Name";

            public static string SelectGroup = @"SELECT * FROM {Prefix}Groups WHERE GID=@GID";

            public static string SelectGroupMembers = @"SELECT Users.UserID AS UserID, Users.Name, Memberships.IsManager
                                                        FROM (
                                                                SELECT UID AS UserID 
                                                                FROM {Prefix}Users
                                                             ) AS Users
                                                        LEFT OUTER JOIN
                                                            (
                                                                SELECT UID AS UserID, IsManager
                                                                FROM {Prefix}Memberships 
                                                                WHERE GID=@GID
                                                            ) AS Memberships
                                                        ON Users.UserID=Memberships.UserID
                                                        INNER JOIN {Prefix}Users
                                                        ON Users.UserID=Users.UID
                                                        WHERE IsManager={UserIsManager}
                                                        ORDER BY {Prefix}Users.Name";

            public static string UpdateGroup = @"UPDATE {Prefix}Groups
                                                SET
                                                [Description]=@Description,
                                                [MaximumMembers]=@MaximumMembers,
                                                [LastModified]=@LastModified
                                                WHERE [GID]=@GID";

            /// <summary>
            /// Only these four columns are written at creation.
            /// </summary>
            public static string InsertGroup = @"INSERT INTO {Prefix}Groups([Name], [Description], [MaximumMembers], [Created])
                                            VALUES(@Name, @Description, @MaximumMembers, @Created)";

            public static string DeleteGroup = @"DELETE FROM {Prefix}Groups WHERE GID=@GID";

            public static string DeleteMembershipsByGroup = @"DELETE FROM {Prefix}Memberships WHERE GID=@GID";

            public static string DeleteAccessControlListByGroup = @"DELETE FROM {Prefix}AccessControl WHERE GID=@GID";

            public static string RenameGroup = @"UPDATE {Prefix}Groups SET [Name]=@Name WHERE [GID]=@GID";

            /// <summary>
            /// Used by UpdateMemberships with a manager flag taken from the text, and by
            /// InsertMembership with false.
            /// </summary>
            public static string InsertMembership = @"INSERT INTO {Prefix}Memberships(UID, GID, IsManager)
                                            VALUES(@UID, @GID, @IsManager)";

            public static string SelectRootFolder = @"SELECT * FROM {Prefix}RootFolders WHERE RFID=@RFID";

            /// <summary>
            /// CreateNativeStatements fills {0} with the permission column list and {2} with the
            /// notification column list.
            /// </summary>
            public static string SelectMemberUsers = @"SELECT DISTINCT Memberships.RFID, RootFolders.Path, Users.UID, Users.Name, Users.[QuotaUnlimited], Users.[QuotaSize], Users.[QuotaUnit], Users.[AllowedFileTypes], {2} 
                                                FROM (
                                                        SELECT A.[RFID], B.[Path], A.[UID], A.[{0}]
                                                        FROM {Prefix}AccessControl AS A, {Prefix}RootFolders AS B WHERE A.[RFID]=@RFID AND B.[RFID]=@RFID AND [UID] NOT NULL
                                                     ) AS Memberships
                                                INNER JOIN
                                                     (
                                                        SELECT [UID], [Name]
                                                        FROM {Prefix}Users
                                                     ) AS Users
                                                ON Memberships.UID=Users.UID
                                                INNER JOIN 
                                                     (
                                                        SELECT [RFID], [Path]
                                                        FROM {Prefix}RootFolders
                                                     ) AS RootFolders
                                                ON Memberships.RFID=RootFolders.RFID WHERE Memberships.Path=''
                                                ORDER BY Memberships.RFID, Memberships.Path, Memberships.UID";

            /// <summary>
            /// CreateNativeStatements fills {0} with the permission column list and {1} with the
            /// notification column list.
            /// </summary>
            public static string SelectMemberGroups = @"SELECT DISTINCT Memberships.RFID, RootFolders.[Path], Groups.GID, Groups.Name, Groups.[QuotaUnlimited], Groups.[QuotaSize], Groups.[QuotaUnit], Groups.[AllowedFileTypes], {1}
                                                FROM 
                                                (
                                                    SELECT [RFID], [Path], [GID], [{0}] FROM {Prefix}AccessControl WHERE [RFID]=@RFID AND [GID] NOT NULL
                                                ) AS Memberships,
                                                (
                                                    SELECT [GID], [Name] FROM {Prefix}Groups
                                                ) AS Groups,
                                                (
                                                    SELECT [RFID], [Path]
                                                    FROM {Prefix}RootFolders
                                                ) AS RootFolders
                                                WHERE Memberships.GID=Groups.GID AND Memberships.RFID=RootFolders.RFID
                                                ORDER BY Memberships.RFID, Memberships.[Path], Memberships.GID";

            public static string SelectMemberUsersByGroup = @"SELECT DISTINCT Memberships.RFID, RootFoldersByGroup.[Path], Users.UID, Users.Name, Users.[QuotaUnlimited], Users.[QuotaSize], Users.[QuotaUnit], Users.[AllowedFileTypes], {2}
                                                        FROM 
                                                        (
                                                            SELECT [RFID], [Path], [GID], [UID], [{0}] FROM {Prefix}AccessControl WHERE [RFID]=@RFID AND [UID] NOT NULL
                                                        ) AS Memberships,
                                                        (
                                                            SELECT [RFID], [Path] FROM {Prefix}RootFolders
                                                        ) AS RootFolders,
                                                        (
                                                            SELECT [UID], [Name], [QuotaUnlimited], [QuotaSize], [QuotaUnit], [AllowedFileTypes] FROM {Prefix}Users WHERE [UID] >= @MaxFileVistaUsersID OR [UID] IN
                                                            (
                                                                SELECT [UID] FROM {Prefix}Memberships WHERE [GID]=@GID AND [IsManager]=@ManagerID
                                                            )
                                                        ) AS Users
                                                        WHERE Memberships.RFID=RootFolders.RFID AND Memberships.UID=Users.UID
                                                        ORDER BY Memberships.RFID, Memberships.[Path], Memberships.UID";

            /// <summary>
            /// Counts folders with the same name; RootFolderExists treats any count above 0 as
            /// taken.
            /// </summary>
            public static string RootFolderExists = @"SELECT COUNT([Name]) AS MatchingNames FROM {Prefix}RootFolders WHERE [Name]=@Name";

            public static string InsertRootFolder = @"INSERT INTO {Prefix}RootFolders([Name], [Path], [Description], [Created]) VALUES(@Name, @Path, @Description, @Created)";

            public static string DeleteRootFolder = @"DELETE FROM {Prefix}RootFolders WHERE [RFID]=@RFID";

            public static string RenameRootFolder = @"UPDATE {Prefix}RootFolders SET [NAME]=@Name WHERE [RFID]=@RFID";

            public static string UpdateRootFolder = @"UPDATE {Prefix}RootFolders SET [Description]=@Description, [LastModified]=@LastModified WHERE [RFID]=@RFID";

            /// <summary>
            /// Shared by DeleteRootFolder and by the full replace in
            /// UpdateAccessControlListOfRootFolder.
            /// </summary>
            public static string DeleteAccessControlListByRootFolder = @"DELETE FROM {Prefix}AccessControl WHERE RFID=@RFID";

            #region Permissions

            /// <summary>
            /// Placeholders {0} to {3} become the permission columns, permission parameters,
            /// notification columns and notification parameters. Each column list is built in the
            /// same loop as its parameter list, so they pair up.
            /// </summary>
            public static string InsertAccessControl = @"INSERT INTO {Prefix}AccessControl([RFID], [Path], [UID], [GID], [IsQuotaUnlimited], [QuotaSize], [QuotaUnit], [AllowedFileTypes], {0}, {2}) VALUES(@RFID, @Path, @UID, @GID, @IsQuotaUnlimited, @QuotaSize, @QuotaUnit, @AllowedFileTypes, {1}, {3})";

            /// <summary>
            /// The column order sets the ordinals ValidateUser reads. ORDER BY RFID and then Path
            /// puts each folder's empty path, the root row, first. {0} becomes the permission
            /// column list.
            /// </summary>
            public static string SelectAccessControlByUser = @"SELECT DISTINCT Memberships.RFID, RootFolders.[Name], RootFolders.[Path], Memberships.[Path], Memberships.[QuotaUnlimited], Memberships.[QuotaSize], Memberships.[QuotaUnit], Memberships.[AllowedFileTypes], {0}
                                                        FROM
                                                        (
                                                            SELECT * FROM {Prefix}AccessControl WHERE UID=@UID
                                                        ) AS Memberships,
                                                        (
                                                            SELECT * FROM {Prefix}RootFolders
                                                        ) AS RootFolders
                                                        WHERE Memberships.RFID=RootFolders.RFID
                                                        ORDER BY Memberships.RFID, Memberships.Path";

            /// <summary>
            /// Same shape and column order as the per-user statement, filtered by GID instead.
            /// </summary>
            public static string SelectAccessControlByGroup = @"SELECT DISTINCT Memberships.RFID, RootFolders.[Name], RootFolders.[Path], Memberships.[Path], Memberships.[QuotaUnlimited], Memberships.[QuotaSize], Memberships.[QuotaUnit], Memberships.[AllowedFileTypes], {0}
                                                        FROM
                                                        (
                                                            SELECT * FROM {Prefix}AccessControl WHERE GID=@GID
                                                        ) AS Memberships,
                                                        (
                                                            SELECT * FROM {Prefix}RootFolders
                                                        ) AS RootFolders
                                                        WHERE Memberships.RFID=RootFolders.RFID
                                                        ORDER BY Memberships.RFID, Memberships.Path";

            /// <summary>
            /// The right outer join keeps the root folder row when the group has no access rows,
            /// and IIF turns the missing path into ''.
            /// </summary>
            public static string SelectAccessControlByGroupAndRootFolder = @"SELECT DISTINCT Memberships.RFID, RootFolders.[Name], RootFolders.[Path], IIF(Memberships.[Path] IS NULL, '', Memberships.[Path]) AS [Path], Memberships.[QuotaUnlimited], Memberships.[QuotaSize], Memberships.[QuotaUnit], Memberships.[AllowedFileTypes], {0}
                                                        FROM
                                                        (
                                                            SELECT * FROM {Prefix}AccessControl WHERE GID=@GID AND RFID=@RFID
                                                        ) AS Memberships
                                                        RIGHT OUTER JOIN
                                                        (
                                                            SELECT * FROM {Prefix}RootFolders WHERE RFID=@RFID
                                                        ) AS RootFolders
                                                        ON Memberships.RFID=RootFolders.RFID
                                                        ORDER BY Memberships.RFID, Memberships.Path";

            public static string SearchUsers = @"SELECT [Name] AS SecurityName,
                                            [UID] AS SecurityID,
                                            [Description]
                                            FROM {Prefix}Users
                                            WHERE [Name] LIKE @SearchTerm AND [UID] <> @FirstClientID";

            public static string SearchGroups = @"SELECT [Name] AS SecurityName,
                                            [GID] AS SecurityID,
                                            [Description]
                                            FROM {Prefix}Groups
                                            WHERE [Name] LIKE @SearchTerm AND [GID]<>@FirstClientID";

            /// <summary>
            /// Kind is 0 for user rows and 1 for group rows in the union.
            /// </summary>
            public static string SearchUsersAndGroups = @"SELECT [Name] AS SecurityName,
                                            [UID] AS SecurityID,
                                            [Description],
                                            0 AS Kind
                                            FROM {Prefix}Users
                                            WHERE [Name] LIKE @SearchTerm AND [UID] <> @FirstClientID
                                            UNION ALL
                                            SELECT Users.Name AS SecurityName,
                                            Users.UID AS SecurityID,
                                            '' AS Description,
                                            0 AS Kind
                                            FROM (SELECT Groups.Name AS GroupName,
                                            Users.Name,
                                            Users.UID
                                            FROM (SELECT GID AS GroupID, Name
                                            FROM {Prefix}Groups) AS Groups
                                            INNER JOIN (SELECT GID AS GroupID, UID AS UserID
                                            FROM {Prefix}Memberships) AS Memberships
                                            ON Groups.GroupID=Memberships.GroupID
                                            INNER JOIN (SELECT UID AS UserID, Name
                                            FROM {Prefix}Users) AS Users
                                            ON Memberships.UserID=Users.UserID) AS Users
                                            RIGHT OUTER JOIN (SELECT Users.Name AS UserName,
                                            Users.UID
                                            FROM (SELECT GID AS GroupID, Name
                                            FROM {Prefix}Groups) AS Groups
                                            INNER JOIN (SELECT GID AS GroupID, UID AS UserID
                                            FROM {Prefix}Memberships) AS Memberships
                                            ON Groups.GroupID=Memberships.GroupID
                                            INNER JOIN (SELECT UID AS UserID, Name
                                            FROM {Prefix}Users) AS Users
                                            ON Memberships.UserID=Users.UserID) AS Users
                                            ON Users.UID=UserName
                                            WHERE Users.UID IS NULL AND Users.GroupName LIKE @SearchTerm
                                            UNION ALL
                                            SELECT [Name] AS SecurityName,
                                            [GID] AS SecurityID,
                                            [Description],
                                            1 AS Kind
                                            FROM {Prefix}Groups
                                            WHERE [Name] LIKE @SearchTerm AND [GID]<>@FirstClientID";

            public static string SearchUsersOfGroup = @"SELECT Users.Name AS UserName,
                                                    Users.UID AS UserID,
                                                    Users.FullName AS FullName
                                                    FROM {Prefix}Users
                                                    WHERE [Name] LIKE @SearchTerm";

            /// <summary>
            /// Counts all user rows by UID.
            /// </summary>
            public static string NumberOfUsers = @"SELECT COUNT([UID]) FROM {Prefix}Users";

            /// <summary>
            /// DISTINCT keeps a user counted once even when it has several membership rows.
            /// </summary>
            public static string NumberOfGroupUsers = @"SELECT COUNT(DISTINCT {Prefix}Users.[UID]) AS UserCount
                                                        FROM {Prefix}Users
                                                        LEFT JOIN {Prefix}Memberships ON {Prefix}Memberships.UID={Prefix}Users.UID
                                                        WHERE ({Prefix}Users.UID >= @MaxFileVistaUsersID OR ({Prefix}Memberships.GID=@GID AND {Prefix}Memberships.IsManager=@ManagerID))";

            /// <summary>
            /// The Event column receives the bit position that InsertEvent computes.
            /// </summary>
            public static string InsertEvent = @"INSERT INTO {Prefix}Events(Event, LogTime, [User], Description) VALUES(@EventType, @LogTime, @User, @Description)";

            public static string SelectEvents = @"SELECT *
                                                FROM {Prefix}Events
                                                INNER JOIN (
                                                                SELECT UID AS userID, Name AS userName
                                                                    FROM {Prefix}Users
                                                           ) AS users
                                                ON Events.[User] =Users.userName
                                                ORDER BY Events.LogTime";

            public static string SelectEventsOfGroup = @"SELECT {Prefix}Events.[Event],
                                                        {Prefix}Events.LogTime,
                                                        {Prefix}Events.[User],
                                                        {Prefix}Events.[Description],
                                                        {Prefix}Memberships.GID,
                                                        {Prefix}Memberships.UID
                                                        FROM {Prefix}Events
                                                        INNER JOIN (
                                                                        SELECT UID AS userID, Name AS userName
                                                                            FROM {Prefix}Users
                                                                       ) AS {Prefix}Users
                                                        ON {Prefix}Events.[User]={Prefix}Users.userName
                                                        INNER JOIN (
                                                                        SELECT Memberships.GID
                                                                            FROM {Prefix}Memberships
                                                                            WHERE UID IN(
                                                                                            SELECT UID
                                                                                                FROM {Prefix}Memberships
                                                                                                WHERE GID= @GID AND IsManager= @ManagerID
                                                                                        )
                                                                       ) AS Memberships
                                                        ON Memberships.GID=Memberships.GID
                                                        WHERE {Prefix}Users.userID={Prefix}Memberships.UID OR {Prefix}Users.userID >= @MaxFileVistaUsersID
                                                        ORDER BY {Prefix}Events.LogTime";

            /// <summary>
            /// Any count above 0 means the user is in the group.
            /// </summary>
            public static string MembershipExists = @"SELECT COUNT(*) FROM {Prefix}Memberships WHERE UID=@UID AND GID=@GID";

            /// <summary>
            /// MembershipExists with an extra filter on the manager flag.
            /// </summary>
            public static string GroupManagerExists = @"SELECT COUNT(*) FROM {Prefix}Memberships WHERE UID=@UID AND GID=@GID AND IsManager=@IsManager";

            /// <summary>
            /// Counts the user's membership rows.
            /// </summary>
            public static string MembershipCount = @"SELECT COUNT(GID)
                                                        FROM {Prefix}Memberships
                                                        WHERE UID=@UID";

            public static string DeleteMembership = @"DELETE FROM {Prefix}Memberships WHERE UID=@UID AND GID=@GID";

            /// <summary>
            /// Counts the group's access rows on the folder at any path.
            /// </summary>
            public static string AccessControlOfGroupExists = @"SELECT COUNT(RFID) FROM {Prefix}AccessControl WHERE RFID=@RFID AND GID=@GID";

            public static string DeleteAccessControlListOfGroupMembers = @"DELETE FROM {Prefix}AccessControl WHERE RFID=@RFID AND (UID >= @MaxFileVistaUsersID OR (GID=@GID AND IsGroup=@IsGroup AND UID IN (SELECT UID FROM {Prefix}Memberships WHERE GID=@GID AND IsManager=@ManagerID)))";

            /// <summary>
            /// Only LastModified changes; UpdateGroupRootFolder then writes the access rows.
            /// </summary>
            public static string UpdateGroupRootFolder = @"UPDATE {Prefix}RootFolders SET [LastModified]=@LastModified WHERE [RFID]=@RFID";

            /// <summary>
            /// DISTINCT with ORDER BY returns each user name once, sorted.
            /// </summary>
            public static string SelectRootFolderMemberNames = @"SELECT DISTINCT Users.Name
                                            FROM 
                                            (
                                                SELECT [UID], [Name]
                                                FROM {Prefix}Users
                                            ) AS Users
                                            INNER JOIN
                                            (
                                                SELECT [UID]
                                                FROM {Prefix}AccessControl
                                                WHERE RFID=@RFID AND [UID] NOT NULL
                                            ) AS Memberships
                                            ON Users.UID=Memberships.UID
                                            ORDER BY Users.Name";

            /// <summary>
            /// Group names with access rows on the folder, each once and sorted.
            /// </summary>
            public static string SelectRootFolderMemberNamesOfGroups = @"SELECT DISTINCT [Name]
                                            FROM 
                                            (
                                                SELECT * FROM {Prefix}Groups
                                            ) AS Groups
                                            INNER JOIN
                                            (
                                                SELECT DISTINCT Memberships.GID
                                                FROM 
                                                (
                                                    SELECT [GID] FROM {Prefix}AccessControl WHERE [RFID]=@RFID AND [GID] NOT NULL
                                                ) AS Memberships
                                            ) AS Memberships
                                            ON Groups.GID=Memberships.GID
                                            ORDER BY [Name]";
            
            /// <summary>
            /// The user filter is the same as in SelectMemberUsersByGroup.
            /// </summary>
            public static string SelectRootFolderMemberNamesByGroup = @"SELECT DISTINCT Users.Name
                                            FROM 
                                            (
                                                SELECT [UID], [Name] FROM {Prefix}Users WHERE [UID] >= @MaxFileVistaUsersID OR [UID] IN
                                                (
                                                    SELECT [UID] FROM {Prefix}Memberships WHERE [GID]=@GID AND [IsManager]=@ManagerID
                                                )
                                            ) AS Users
                                            INNER JOIN
                                            (
                                                SELECT [UID], [RFID], [Path] FROM {Prefix}AccessControl WHERE [RFID]=@RFID AND [UID] NOT NULL
                                            ) AS Memberships
                                            ON Memberships.UID=Users.UID
                                            ORDER BY Users.Name";

            /// <summary>
            /// Counts event rows by LogTime.
            /// </summary>
            public static string NumberOfEvents = @"SELECT COUNT([LogTime]) FROM {Prefix}Events";

            public static string DeleteOldEvents = @"DELETE FROM {Prefix}Events WHERE LogTime <= @LogTime";

            public static string SelectEvent = @"SELECT [Event], [User], [LogTime], [Description] FROM {Prefix}Events WHERE LogTime = @LogTime";

            public static string EventOfGroupExists = @"SELECT COUNT(*)
                                                        FROM {Prefix}Events
                                                        INNER JOIN (
                                                                        SELECT UID AS userID, Name AS userName
                                                                            FROM {Prefix}Users
                                                                       ) AS {Prefix}Users
                                                        ON {Prefix}Events.[User]={Prefix}Users.userName
                                                        INNER JOIN (
                                                                        SELECT Memberships.GID
                                                                            FROM {Prefix}Memberships
                                                                            WHERE UID IN(
                                                                                            SELECT UID
                                                                                                FROM {Prefix}Memberships
                                                                                                WHERE GID= @GID AND IsManager= @ManagerID
                                                                                        )
                                                                       ) AS Memberships
                                                        ON Memberships.GID=Memberships.GID
                                                        WHERE ({Prefix}Users.userID={Prefix}Memberships.UID OR {Prefix}Users.userID >= @MaxFileVistaUsersID) AND {Prefix}Events.LogTime=@LogTime";
            /// <summary>
            /// Removes every event row.
            /// </summary>
            public static string DeleteEvents = @"DELETE FROM {Prefix}Events";

            /// <summary>
            /// Touches only Culture.
            /// </summary>
            public static string UpdateUserSettings = @"UPDATE {Prefix}Users SET [Culture]=@Culture WHERE [UID]=@UID";

            /// <summary>
            /// Matches by name, not UID.
            /// </summary>
            public static string LockOutUser = @"UPDATE {Prefix}Users SET [IsLockedOut]=@IsLockedOut WHERE [Name]=@Name";

            /// <summary>
            /// {0} becomes the notification column list, and rows come out ordered by UID.
            /// </summary>
            public static string SelectNotificationBindings = @"SELECT RootFolders.[RFID], RootFolders.[Path], Users.UID, Users.Name, Users.FullName, Users.Email, {0} 
                                                FROM (
                                                        SELECT [UID], [Name], [FullName], [Email]
                                                        FROM {Prefix}Users
                                                     ) AS Users
                                                INNER JOIN
                                                     (
                                                        SELECT [UID], [RFID], [Path]
                                                        FROM {Prefix}AccessControl
                                                     ) AS Memberships
                                                ON Users.UID=Memberships.UID
                                                INNER JOIN 
                                                     (
                                                        SELECT [RFID], [Path]
                                                        FROM {Prefix}RootFolders
                                                     ) AS RootFolders
                                                ON Memberships.RFID=RootFolders.RFID
                                                ORDER BY Users.UID";

            #endregion

            #region DirectLink

            /// <summary>
            /// Column list and VALUES list are in the same order.
            /// </summary>
            public static string InsertDirectLink = @"INSERT INTO {Prefix}DirectLinks([UID], [RFID], [Subfolder], [Name], [NameForURL], [IsFolder],
                                            [IsInline], [ExpirationTime], [HitLimit], [HitCount], [PasswordHash], [Salt], [IsDisabled], [Created])
                                            VALUES(@UID, @RFID, @Subfolder, @Name, @nameForURL, @IsFolder,
                                            @IsInline, @ExpirationTime, @HitLimit, @HitCount, @PasswordHash, @Salt, @IsDisabled, @Created)";

            /// <summary>
            /// Every listed column is overwritten, so a NULL parameter clears the stored value.
            /// </summary>
            public static string UpdateDirectLink = @"UPDATE {Prefix}DirectLinks SET
                                            [NameForURL]=@NameForURL,
                                            [IsInline]=@IsInline,
                                            [ExpirationTime]=@ExpirationTime,
                                            [HitLimit]=@HitLimit,
                                            [IsDisabled]=@IsDisabled,
                                            [LastModified]=@LastModified
                                            WHERE [DLID]=@DLID";

            /// <summary>
            /// Counts links that use this URL name.
            /// </summary>
            public static string DirectLinkExists = @"SELECT COUNT([NameForURL]) AS MatchingNameForURLs
                                                FROM {Prefix}DirectLinks
                                                WHERE [NameForURL]=@NameForURL";

            /// <summary>
            /// Matches only when the link's UID is the given one.
            /// </summary>
            public static string DirectLinkOfUserExists = @"SELECT COUNT(*) FROM {Prefix}DirectLinks WHERE [DLID]=@DLID AND [UID]=@UID";

            /// <summary>
            /// DeleteUser runs this before removing the user row.
            /// </summary>
            public static string DeleteDirectLinkByUser = @"DELETE FROM {Prefix}DirectLinks WHERE [UID]=@UID";

            /// <summary>
            /// DeleteRootFolder runs this before removing the folder row.
            /// </summary>
            public static string DeleteDirectLinkByRootFolder = @"DELETE FROM {Prefix}DirectLinks WHERE [RFID]=@RFID";

            /// <summary>
            /// Hash and salt change in the same statement, so a stored hash is never paired with a
            /// different salt.
            /// </summary>
            public static string UpdateDirectLinkPassword = @"UPDATE {Prefix}DirectLinks SET
                                                    [PasswordHash]=@PasswordHash,
                                                    [Salt]=@Salt
                                                    WHERE [DLID]=@DLID";

            /// <summary>
            /// SELECT * means GetDirectLink depends on the column order of the result.
            /// </summary>
            public static string SelectDirectLink = @"SELECT * FROM {Prefix}DirectLinks WHERE NameForURL=@NameForURL";

            /// <summary>
            /// The hit count and LastAccessed are written together.
            /// </summary>
            public static string UpdateDirectLinkHitCount = @"UPDATE {Prefix}DirectLinks SET
                                                    [HitCount]=@HitCount, [LastAccessed]=@LastAccessed
                                                    WHERE [DLID]=@DLID";

            #endregion
        }
    }
}
