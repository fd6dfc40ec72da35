using System;
using System.Data.Common;
using System.IO;
using GleamTech.IO;
using VistaDB.DDA;

namespace GleamTech.Data
{
    /// <summary>
    /// Helpers for the database file of a System.Data.VistaDB connection.
    /// </summary>
    public static class VistaDbHelper
    {
        private const string DataDirectoryVariable = "|DataDirectory|";

        public static bool IsVistaDbProvider(string providerInvariantName)
        {
            return string.Equals(providerInvariantName, "System.Data.VistaDB", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The file named by the connection string's Data Source. |DataDirectory| stands for the
        /// application domain's "DataDirectory" (App_Data in a web application), else for App_Data
        /// under the application's base directory.
        /// </summary>
        public static BackSlashPath GetDbFilePath(string connectionString)
        {
            var dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
            if (dataSource.StartsWith(DataDirectoryVariable, StringComparison.OrdinalIgnoreCase))
            {
                var dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string
                                    ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                return new BackSlashPath(dataDirectory).Append(dataSource.Substring(DataDirectoryVariable.Length));
            }

            return new BackSlashPath(dataSource);
        }

        /// <summary>
        /// Rewrites the database file compactly.
        /// </summary>
        public static void PackDatabase(BackSlashPath dbFilePath)
        {
            using (var dda = VistaDBEngine.Connections.OpenDDA())
                dda.PackDatabase(dbFilePath);
        }
    }
}
