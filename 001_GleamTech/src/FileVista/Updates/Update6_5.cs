/*
 * Makes User.Password nullable, adds a required integer Type column set to 0 on every existing
 * user, and stamps version 6.5.
 */
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update6_5
    {
        public static void Execute()
        {
            var applicationSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(applicationSettings["Provider"], applicationSettings["ConnectionString"]))
            using (var commandForRead = connection.CreateCommand())
            {
                commandForRead.CommandText = @"
                        ALTER TABLE [User] ALTER COLUMN [Password] [varchar] (64) NULL;
                        
                        ALTER TABLE [User] ADD [Type] [int] NULL;
                    ";
                commandForRead.ExecuteNonQuery();

                // This runs as a separate command from the ADD, so the column exists when this
                // batch is compiled. The column is filled before NOT NULL is applied, because
                // existing rows would otherwise hold NULL.
                commandForRead.CommandText = @"
                        UPDATE [User] SET [Type] = 0;
                        ALTER TABLE [User] ALTER COLUMN [Type] [int] NOT NULL;

                        UPDATE [Setting] SET [Value] = '6.5' Where [Name] = 'DatabaseVersion';
                    ";
                commandForRead.ExecuteNonQuery();
            }
        }
    }
}
