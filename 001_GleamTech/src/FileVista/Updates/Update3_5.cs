/*
 * Upgrades the schema and settings for permissions and groups. It adds Subfolder and
 * AllowedFileTypes columns to PermissionEntry and fills both with empty strings. It creates an
 * Administrators group and adds the user named by the "Administrator" configuration entry to that
 * group. That configuration row is then rewritten in place as "AdministratorsGroup", holding the
 * new group's ID. Finally it adds a TemporaryFolder app setting and creates that folder on disk.
 */
using System;
using System.Collections.Specialized;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Web;

namespace GleamTech.FileVista.Updates
{
    public static class Update3_5
    {
        public static void Execute()
        {
            NameValueCollection appSettings = Update3_0.LoadAppSettings();

            string connectionString = appSettings["ConnectionString"];

            bool isAccessDbConnectionString = Update3_0.IsAccessDbConnectionString(connectionString);
            if (isAccessDbConnectionString)
                connectionString = Update3_0.ResolveAccessDbConnectionString(connectionString);

            using (var connection = Update3_0.CreateConnection(connectionString))
            {
                var command = connection.CreateCommand();

                if (isAccessDbConnectionString)
                    command.CommandText = "ALTER TABLE [PermissionEntry] ADD COLUMN [Subfolder] nvarchar(255) NOT NULL";
                else
                    command.CommandText = "ALTER TABLE [PermissionEntry] ADD [Subfolder] [nvarchar] (255) NULL";
                // The same command is reused for the second ALTER, with only CommandText replaced.
                command.ExecuteNonQuery();

                if (isAccessDbConnectionString)
                    command.CommandText = "ALTER TABLE [PermissionEntry] ADD COLUMN [AllowedFileTypes] nvarchar(255) NOT NULL";
                else
                    command.CommandText = "ALTER TABLE [PermissionEntry] ADD [AllowedFileTypes] [nvarchar] (255) NULL";
                command.ExecuteNonQuery();


                command.CommandText = "UPDATE [PermissionEntry] SET [Subfolder] = ?";
                // This parameter is added only once, and the next UPDATE reuses it, so both
                // columns receive the empty string.
                command.Parameters.Add("@Param1", OleDbType.VarWChar, 255).Value = string.Empty;
                command.ExecuteNonQuery();

                command.CommandText = "UPDATE [PermissionEntry] SET [AllowedFileTypes] = ?";
                command.ExecuteNonQuery();

                // On the non-Access path the columns were added as nullable, so they can become
                // NOT NULL only after every row has been filled above.
                if (!isAccessDbConnectionString)
                {
                    command = connection.CreateCommand();
                    command.CommandText = "ALTER TABLE [PermissionEntry] ALTER COLUMN [Subfolder] [nvarchar] (255) NOT NULL";
                    command.ExecuteNonQuery();

                    command.CommandText = "ALTER TABLE [PermissionEntry] ALTER COLUMN [AllowedFileTypes] [nvarchar] (255) NOT NULL";
                    command.ExecuteNonQuery();
                }


                // Assign Adminstrator user to Administrators group

                command = connection.CreateCommand();
                command.CommandText = "INSERT INTO [Group] ([Name], [Description], [CreationTime]) VALUES (?, ?, ?)";
                command.Parameters.Add("@Name", OleDbType.VarWChar, 30).Value = "Administrators";
                command.Parameters.Add("@Description", OleDbType.VarWChar, 100).Value = "System group for administrators";
                command.Parameters.Add("@CreationTime", OleDbType.Date).Value = DateTime.Now;
                command.ExecuteNonQuery();

                command = connection.CreateCommand();
                // @@IDENTITY returns the last identity value generated on this connection, so it
                // must run right after the Group insert on the same connection.
                command.CommandText = "SELECT @@IDENTITY";
                int groupID = Convert.ToInt32(command.ExecuteScalar());

                command = connection.CreateCommand();
                // The Administrator user's ID is stored as text in Value and converted to an int.
                // It must be read before the next statement renames that row's key, or the lookup
                // would find nothing.
                command.CommandText = "SELECT [Value] FROM [Configuration] WHERE [Key] = ?";
                command.Parameters.Add("@KeySearch", OleDbType.VarWChar, 50).Value = "Administrator";
                int userID = Convert.ToInt32(command.ExecuteScalar());

                command = connection.CreateCommand();
                // The old row is renamed and its value is replaced with the group ID as invariant
                // text; for example, group 3 becomes "3".
                command.CommandText = "UPDATE [Configuration] SET [Key] = ?, [Value] = ? WHERE [Key] = ?";
                command.Parameters.Add("@Key", OleDbType.VarWChar, 50).Value = "AdministratorsGroup";
                command.Parameters.Add("@Value", OleDbType.VarWChar, 255).Value = groupID.ToString(CultureInfo.InvariantCulture);
                command.Parameters.Add("@KeySearch", OleDbType.VarWChar, 50).Value = "Administrator";
                command.ExecuteNonQuery();

                command = connection.CreateCommand();
                command.CommandText = "INSERT INTO [Membership] ([UserID], [GroupID], [IsGroupManager]) VALUES (?, ?, ?)";
                command.Parameters.Add("@UID", OleDbType.Integer).Value = userID;
                command.Parameters.Add("@GID", OleDbType.Integer).Value = groupID;
                // The administrator becomes a plain member of the group, not a group manager.
                command.Parameters.Add("@IsGroupManager", OleDbType.Boolean).Value = false;
                command.ExecuteNonQuery();
            }

            // The path is stored app-relative, and the same literal is mapped to a physical path
            // below.
            appSettings.Add("TemporaryFolder", "~/App_Data/temporary");

            Update3_0.SaveAppSettings(appSettings);

            // MapPath needs HttpContext.Current, so Execute has to run inside a web request.
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/App_Data/temporary"));
        }
    }
}
