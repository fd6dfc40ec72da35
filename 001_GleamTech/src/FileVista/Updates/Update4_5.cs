/*
 * Moves the stored database to version 4.5 by opening a connection from the loaded app settings,
 * deleting the DisableFolderExpandableCheck configuration entry and setting ApplicationVersion to
 * 4.5. The app settings themselves are not saved.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace GleamTech.FileVista.Updates
{
    public static class Update4_5
    {
        public static void Execute()
        {
            var appSettings = Update3_0.LoadAppSettings();

            using (var connection = Update4_0.OpenConnection(appSettings["Provider"], appSettings["ConnectionString"]))
            {
                Update4_0.DeleteConfiguration(connection, new[] { "DisableFolderExpandableCheck" });

                Update4_0.UpdateConfiguration(connection, new Dictionary<string, string>
                {
                    {"ApplicationVersion", "4.5"}
                });
            }
        }
    }    
}
