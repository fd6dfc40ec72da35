/*
 * Migrates an installation to schema 7.2.0 and supplies the configuration loading that later
 * updates reuse. Execute reads the config file, moves a VistaDB database file into App_Data and
 * rewrites its connection string, removes the old Database folder, renames the schema version row,
 * and then saves the configuration. Saving always writes the FileVistaConfiguration XML layout, so
 * an older appSettings file is converted on the way.
 */
namespace GleamTech.FileVista.Updates
{
    using Data;
    using GleamTech.AspNet;
    using GleamTech.IO;
    using Newtonsoft.Json;
    using System;
    using System.Data.Common;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml;

    public static class Update7_2_0
    {
        public static void Execute()
        {
            var fileVistaConfiguration = LoadConfiguration();

            //Move VistaDB database file outside the Database folder.
            if (VistaDbHelper.IsVistaDbProvider(fileVistaConfiguration.DbProvider))
            {
                var dbFilePath = VistaDbHelper.GetDbFilePath(fileVistaConfiguration.DbConnectionString);
                var newDbFilePath = Hosting.ResolvePhysicalPath("~/App_Data")
                    .Append(dbFilePath.FileName);

                //Backup any existing database file at App_Data folder.
                if (System.IO.File.Exists(newDbFilePath))
                {
                    // File.Move throws when the target exists, so an existing file is moved aside
                    // with an .old suffix before the database file takes its name.
                    System.IO.File.Move(newDbFilePath, newDbFilePath + ".old");
                }

                System.IO.File.Move(dbFilePath, newDbFilePath);

                // Drops the Database folder segment after the |DataDirectory| token, matching
                // either slash and any letter case; |DataDirectory|Database/x.db becomes
                // |DataDirectory|x.db, so the string points at the moved file.
                fileVistaConfiguration.DbConnectionString = Regex.Replace(
                    fileVistaConfiguration.DbConnectionString,
                    @"\|DataDirectory\|Database[/\\]", "|DataDirectory|",
                    RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            }

            //Delete the old Database folder.
            try
            {
                // This runs for every provider, not only VistaDB; the delete is recursive and any
                // failure is swallowed so the update continues.
                var databaseDirectory = Hosting.ResolvePhysicalPath("~/App_Data/Database");
                if (Directory.Exists(databaseDirectory))
                {
                    Directory.Delete(databaseDirectory, true);
                }
            }
            catch (Exception)
            {
                //Can't delete old database folder, so skip it.
            }

            using (var connection = Update4_0.OpenConnection(fileVistaConfiguration.DbProvider,
                fileVistaConfiguration.DbConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    // Renames the DatabaseVersion row to DbSchemaVersion and sets it to 7.2.0 in
                    // one statement; if no row has that name, nothing changes and no error is
                    // raised.
                    command.CommandText = @"
                        UPDATE [Setting] SET [Name] = 'DbSchemaVersion', [Value] = '7.2.0' Where [Name] = 'DatabaseVersion';
                    ";
                    command.ExecuteNonQuery();
                }
            }

            // Saving comes last, so the new connection string and layout are written only after
            // the database statement has run.
            SaveConfiguration(fileVistaConfiguration);
        }

        /// <summary>
        /// Mirrors the config file; Load and Save convert between its XML and this object through
        /// JSON, so each public property maps to a child element of the same name.
        /// </summary>
        public class FileVistaConfiguration
        {
            private string _dbProvider;

            private string _dbConnectionString;

            private Version _dbSchemaVersion;

            private string _authenticationKey;

            private bool _recoveryModeEnabled;

            private DemoMode _demoMode;

            public string DbProvider
            {
                get => _dbProvider;

                set => _dbProvider = value;
            }

            public string DbConnectionString
            {
                get => _dbConnectionString;

                set => _dbConnectionString = value;
            }

            /// <summary>
            /// VersionConverter writes the version as a string such as 7.2.0 instead of an object
            /// with separate parts.
            /// </summary>
            [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
            public Version DbSchemaVersion
            {
                get => _dbSchemaVersion;

                set => _dbSchemaVersion = value;
            }

            public string AuthenticationKey
            {
                get => _authenticationKey;

                set => _authenticationKey = value;
            }

            /// <summary>
            /// Include makes false still be written despite the Ignore setting used by Save, so the
            /// element is present even when recovery mode is off.
            /// </summary>
            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
            public bool RecoveryModeEnabled
            {
                get => _recoveryModeEnabled;

                set => _recoveryModeEnabled = value;
            }

            public DemoMode DemoMode
            {
                get => _demoMode;

                set => _demoMode = value;
            }

            public void Load(string filePath)
            {
                using (var configFile = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var xmlDocument = new XmlDocument();
                    xmlDocument.Load(configFile);

                    // Without this, the declaration would appear as an extra ?xml property in the
                    // JSON.
                    if (xmlDocument.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                    {
                        //Discard XmlDeclaration.
                        xmlDocument.RemoveChild(xmlDocument.FirstChild);
                    }

                    // Passing true omits the root element, so its children become top-level JSON
                    // properties that PopulateObject copies onto this instance; properties with no
                    // matching element keep their current values.
                    JsonConvert.PopulateObject(JsonConvert.SerializeXmlNode(xmlDocument, Newtonsoft.Json.Formatting.None, true), this);
                }
            }

            public void Save(string filePath)
            {
                using (var configFile = System.IO.File.Open(filePath, FileMode.Create, FileAccess.Write))
                {
                    // Ignore leaves out properties at their default value, such as null strings,
                    // unless marked Include; the JSON is then wrapped in a root element named
                    // after this class, the name LoadConfiguration checks for.
                    var xmlDocument = JsonConvert.DeserializeXmlNode(
                        JsonConvert.SerializeObject(
                            this,
                            new JsonSerializerSettings
                            {
                                DefaultValueHandling = DefaultValueHandling.Ignore
                            }),
                        GetType().Name,
                        true);
                    xmlDocument.InsertBefore(xmlDocument.CreateXmlDeclaration("1.0", "", null), xmlDocument.FirstChild);

                    using (var configFileWriter = new StreamWriter(configFile, new UTF8Encoding(true)))
                    {
                        xmlDocument.Save(configFileWriter);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the parser by root element: FileVistaConfiguration is handed to Load, appSettings
        /// is read key by key, and any other root throws.
        /// </summary>
        public static FileVistaConfiguration LoadConfiguration()
        {
            var fileVistaConfiguration = new FileVistaConfiguration();
            var configFilePath = Hosting.ResolvePhysicalPath("~/App_Data/FileVista.config");

            var xmlDocument = new XmlDocument();
            xmlDocument.Load(configFilePath);

            if (xmlDocument.SelectSingleNode("/FileVistaConfiguration") != null)
            {
                fileVistaConfiguration.Load(configFilePath);
            }
            else if (xmlDocument.SelectSingleNode("/appSettings") != null)
            {
                var settings = new System.Collections.Specialized.NameValueCollection();

                // Each add element needs key and value attributes or reading Value throws; a
                // repeated key makes the indexer return its values joined with commas.
                foreach (XmlElement addElement in xmlDocument.SelectNodes("/appSettings/add"))
                {
                    settings.Add(
                        addElement.Attributes["key"].Value,
                        addElement.Attributes["value"].Value);
                }

                fileVistaConfiguration.DbProvider = settings["Provider"];
                fileVistaConfiguration.DbConnectionString = settings["ConnectionString"];

                // A missing or unparsable DatabaseVersion leaves DbSchemaVersion null instead of
                // throwing.
                if (Version.TryParse(settings["DatabaseVersion"], out var schemaVersion))
                    fileVistaConfiguration.DbSchemaVersion = schemaVersion;

                fileVistaConfiguration.AuthenticationKey = settings["AuthenticationKey"];
                // Only the exact text 1 turns a flag on; a missing key or any other value gives
                // false.
                fileVistaConfiguration.RecoveryModeEnabled = settings["RecoveryMode"] == "1";

                // DemoMode stays null unless the DemoMode key exists. DemoAdministrator is split
                // on ';', so 3;demo gives AdministratorId 3 and AdministratorName demo; a value
                // with no ';' or a non-numeric id throws.
                if (settings["DemoMode"] != null)
                {
                    fileVistaConfiguration.DemoMode = new DemoMode
                    {
                        Enabled = settings["DemoMode"] == "1",
                        AdministratorId = settings["DemoAdministrator"] != null
                            ? int.Parse(settings["DemoAdministrator"].Split(';')[0])
                            : 0,
                        AdministratorName = settings["DemoAdministrator"] != null
                            ? settings["DemoAdministrator"].Split(';')[1]
                            : null,
                        FeatureTestsId = settings["DemoFeatureTestsId"] != null
                            ? int.Parse(settings["DemoFeatureTestsId"])
                            : 0,
                        FeatureTestsEdit = settings["DemoFeatureTestsEdit"] == "1",
                    };
                }
            }
            else
            {
                throw new Exception($"Unknown configuration file format: {configFilePath.FileName}");
            }

            return fileVistaConfiguration;
        }

        /// <summary>
        /// Writes to the same path LoadConfiguration reads, replacing whatever layout was there.
        /// </summary>
        public static void SaveConfiguration(FileVistaConfiguration configuration)
        {
            var configFilePath = Hosting.ResolvePhysicalPath("~/App_Data/FileVista.config");
            configuration.Save(configFilePath);
        }

        /// <summary>
        /// Every property is marked Include so the whole demo block, false flags and zero ids
        /// included, is written whenever DemoMode itself is not null.
        /// </summary>
        public class DemoMode
        {
            private bool _enabled;

            private int _administratorId;

            private string _administratorName;

            private int _featureTestsId;

            private bool _featureTestsEdit;

            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
            public bool Enabled
            {
                get => _enabled;

                set => _enabled = value;
            }

            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
            public int AdministratorId
            {
                get => _administratorId;

                set => _administratorId = value;
            }

            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
            public string AdministratorName
            {
                get => _administratorName;

                set => _administratorName = value;
            }

            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
            public int FeatureTestsId
            {
                get => _featureTestsId;

                set => _featureTestsId = value;
            }

            [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
            public bool FeatureTestsEdit
            {
                get => _featureTestsEdit;

                set => _featureTestsEdit = value;
            }
        }
    }
}
