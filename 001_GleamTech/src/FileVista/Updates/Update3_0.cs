using System.Collections.Specialized;
using System.Data.OleDb;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using GleamTech.AspNet;

namespace GleamTech.FileVista.Updates
{
    /// <summary>
    /// Helpers of the updates before 7.2.0, when the settings were appSettings entries
    /// (~/App_Data/FileVista.config with an appSettings root, or before 4.0
    /// ~/Configuration/appSettings.config) and a 3.x database could be an MS Access file.
    /// </summary>
    public static class Update3_0
    {
        private static string AppSettingsFilePath
        {
            get
            {
                var configFilePath = (string)FileVistaConfiguration.DefaultConfigFilePath;
                return File.Exists(configFilePath) ? configFilePath : (string)Hosting.ResolvePhysicalPath("~/Configuration/appSettings.config");
            }
        }

        public static NameValueCollection LoadAppSettings()
        {
            var appSettings = new NameValueCollection();

            var xmlDocument = new XmlDocument();
            xmlDocument.Load(AppSettingsFilePath);
            foreach (XmlElement xmlElement in xmlDocument.SelectNodes("/appSettings/add"))
                appSettings.Add(xmlElement.Attributes["key"].Value, xmlElement.Attributes["value"].Value);

            return appSettings;
        }

        public static void SaveAppSettings(NameValueCollection appSettings)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null));
            var rootElement = xmlDocument.CreateElement("appSettings");
            xmlDocument.AppendChild(rootElement);

            foreach (string key in appSettings)
            {
                var addElement = xmlDocument.CreateElement("add");
                addElement.SetAttribute("key", key);
                addElement.SetAttribute("value", appSettings[key]);
                rootElement.AppendChild(addElement);
            }

            xmlDocument.Save(AppSettingsFilePath);
        }

        /// <summary>
        /// An open OLE DB connection (the 3.x connection strings are OLE DB ones, to an MS Access
        /// file or to SQL Server).
        /// </summary>
        public static OleDbConnection CreateConnection(string connectionString)
        {
            var connection = new OleDbConnection(connectionString);
            connection.Open();
            return connection;
        }

        public static bool IsAccessDbConnectionString(string connectionString)
        {
            return Regex.IsMatch(connectionString ?? string.Empty, @"Provider\s*=\s*Microsoft\.(Jet|ACE)\.OLEDB", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// The connection string with its data source made a physical path ("~/..." and
        /// |DataDirectory| are resolved against the application).
        /// </summary>
        public static string ResolveAccessDbConnectionString(string connectionString)
        {
            var filePath = GetAccessDbFilePath(connectionString);
            return Regex.Replace(connectionString, @"(Data Source\s*=\s*)[^;]*", m => m.Groups[1].Value + filePath, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public static string GetAccessDbFilePath(string connectionString)
        {
            var dataSource = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Groups[1].Value.Trim();
            dataSource = Regex.Replace(dataSource, @"^\|DataDirectory\|", "~/App_Data/", RegexOptions.IgnoreCase);

            return dataSource.StartsWith("~") ? (string)Hosting.ResolvePhysicalPath(dataSource) : dataSource;
        }
    }
}
