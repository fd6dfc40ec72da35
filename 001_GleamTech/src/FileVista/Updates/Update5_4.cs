/*
 * Makes the Name columns of User and Group, and Event.User, nvarchar(50) NOT NULL, then stamps
 * version 5.4. The unique IX_User and IX_Group must be removed before the columns they cover can
 * be altered, and are recreated afterwards. How they are removed depends on the configured
 * provider.
 */
using System.Data.Common;
using System.Text;

namespace GleamTech.FileVista.Updates
{
    public static class Update5_4
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();
            // The comparison ignores case, so any casing of the VistaDB provider name selects the
            // DROP INDEX form.
            var isVistaDB = applicationSettings["Provider"].Equals("System.Data.VistaDB", System.StringComparison.OrdinalIgnoreCase);

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var command = connection.CreateCommand())
            {
                var sqlCommands = new StringBuilder();

                if (isVistaDB)
                {
                    sqlCommands.Append(@"
                        DROP INDEX [IX_User] ON [User];
                        DROP INDEX [IX_Group] ON [Group];
                    ");
                }
                else
                {
                    sqlCommands.Append(@"
                        ALTER TABLE [User] DROP CONSTRAINT [IX_User];
                        ALTER TABLE [Group] DROP CONSTRAINT [IX_Group];
                    ");
                }

                // This shared tail runs after either form of drop and re-adds the uniqueness rules
                // on the altered columns; duplicate names already in a table would make the ADD
                // CONSTRAINT fail.
                sqlCommands.Append(@"
                        ALTER TABLE [User] ALTER COLUMN [Name] [nvarchar] (50) NOT NULL;
                        ALTER TABLE [User] ADD CONSTRAINT [IX_User] UNIQUE ([Name]);

                        ALTER TABLE [Group] ALTER COLUMN [Name] [nvarchar] (50) NOT NULL;
                        ALTER TABLE [Group] ADD CONSTRAINT [IX_Group] UNIQUE ([Name]);

                        ALTER TABLE [Event] ALTER COLUMN [User] [nvarchar] (50) NOT NULL;

                        UPDATE [Setting] SET [Value] = '5.4' Where [Name] = 'DatabaseVersion';
                ");

                command.CommandText = sqlCommands.ToString();
                command.ExecuteNonQuery();
            }
        }
    }
}
