using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GleamTech.AspNet;
using GleamTech.Data;
using GleamTech.IO;

namespace GleamTech.FileVista
{
    /// <summary>
    /// What the update wizard needs: the configuration and schema version found, the licence key
    /// stored, a backup, and the updates (the classes Updates.UpdateX_Y[_Z] with a static Execute).
    /// </summary>
    public static class UpdateHelper
    {
        public class UpdateInfo
        {
            public Version Version { get; set; }

            public MethodInfo Execute { get; set; }
        }

        /// <summary>
        /// The configuration in the file (in either of its layouts), or an empty one when it can not
        /// be read.
        /// </summary>
        public static FileVistaConfiguration LoadConfigurationSafe(PhysicalPath filePath)
        {
            var configuration = new FileVistaConfiguration { DemoMode = new DemoMode() };
            try
            {
                configuration.Load((string)filePath);
            }
            catch
            {
                // An unreadable file leaves the configuration empty.
            }

            return configuration;
        }

        /// <summary>
        /// The schema version the database holds ([Setting] DbSchemaVersion, before 7.2.0
        /// DatabaseVersion, before 5.0 [Configuration] ApplicationVersion), an empty Version for a
        /// database without settings, or null when it can not be read.
        /// </summary>
        public static Version DetectDbSchemaVersion(string provider, string connectionString)
        {
            try
            {
                var dbProvider = new DbProvider(provider, connectionString);
                using (var connection = dbProvider.OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    foreach (var commandText in new[]
                    {
                        "SELECT [Value] FROM [Setting] WHERE [Name] = 'DbSchemaVersion'",
                        "SELECT [Value] FROM [Setting] WHERE [Name] = 'DatabaseVersion'",
                        "SELECT [Value] FROM [Configuration] WHERE [Key] = 'ApplicationVersion'"
                    })
                    {
                        try
                        {
                            command.CommandText = commandText;
                            var value = command.ExecuteScalar() as string;
                            if (value != null)
                                return new Version(value.Contains(".") ? value : value + ".0");
                        }
                        catch (Exception)
                        {
                            // The table of this generation is not there; try the older one.
                        }
                    }

                    command.CommandText = "SELECT COUNT([Name]) FROM [Setting]";
                    return Convert.ToInt32(command.ExecuteScalar()) == 0 ? new Version() : null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The licence key stored in the database of the given schema version, or null.
        /// </summary>
        public static string GetExistingLicenseKey(Version fromVersion, string provider, string connectionString)
        {
            try
            {
                var dbProvider = new DbProvider(provider, connectionString);
                using (var connection = dbProvider.OpenConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = fromVersion < new Version(5, 0)
                        ? "SELECT [Value] FROM [Configuration] WHERE [Key] = 'LicenseKey'"
                        : "SELECT [Value] FROM [Setting] WHERE [Name] = 'LicenseKey'";
                    var licenseKey = command.ExecuteScalar() as string;
                    return string.IsNullOrWhiteSpace(licenseKey) ? null : licenseKey;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The key read as a licence of the 2010 format (Base36, or the Base64 form of version 3),
        /// whose secret is the product's name as in the file manager's licence of that format, or
        /// null when it is not one.
        /// </summary>
        public static License2010 TryLoadLicense2010(string licenseKey)
        {
            foreach (var oldLicense in new[] { false, true })
            {
                try
                {
                    return new License2010(licenseKey, FileVistaConfiguration.AssemblyInfo.Product, oldLicense);
                }
                catch
                {
                    // Not a key of this form.
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the files and folders that exist to ~/App_Data/Backup/&lt;fromVersion&gt;/.
        /// </summary>
        public static void CreateBackup(string fromVersion, params string[] filePaths)
        {
            var backupFolder = (string)Hosting.ResolvePhysicalPath("~/App_Data/Backup/" + fromVersion);
            Directory.CreateDirectory(backupFolder);

            foreach (var filePath in filePaths.Where(File.Exists))
                File.Copy(filePath, Path.Combine(backupFolder, Path.GetFileName(filePath)), true);

            foreach (var folderPath in filePaths.Where(Directory.Exists))
                foreach (var filePath in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
                {
                    var backupFilePath = Path.Combine(backupFolder, Path.GetFileName(folderPath), filePath.Substring(folderPath.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(backupFilePath));
                    File.Copy(filePath, backupFilePath, true);
                }
        }

        /// <summary>
        /// The updates in version order.
        /// </summary>
        public static IEnumerable<UpdateInfo> EnumerateUpdates()
        {
            var nameRegex = new Regex(@"^Update(\d+(?:_\d+)+)$");

            return typeof(UpdateHelper).Assembly.GetTypes()
                .Where(t => t.Namespace == typeof(Updates.Update3_0).Namespace && nameRegex.IsMatch(t.Name))
                .Select(t => new UpdateInfo
                {
                    Version = new Version(nameRegex.Match(t.Name).Groups[1].Value.Replace('_', '.')),
                    Execute = t.GetMethod("Execute", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)
                })
                .Where(u => u.Execute != null)
                .OrderBy(u => u.Version)
                .ToList();
        }
    }
}
