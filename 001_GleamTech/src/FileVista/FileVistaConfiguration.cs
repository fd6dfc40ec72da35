using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Xml;
using GleamTech.AspNet;
using GleamTech.Configuration;
using GleamTech.FileUltimate;
using GleamTech.FileUltimate.AspNet;
using GleamTech.Globalization;
using GleamTech.IO;
using GleamTech. Reflection;
using Newtonsoft.Json;
using Newtonsoft. Json. Converters;
using ResourceManager = GleamTech.AspNet.ResourceManager;

namespace GleamTech.FileVista
{
    public class FileVistaConfiguration: ConfigurationBase<FileVistaConfiguration>
    {
        #region Properties

        public string DbProvider { get; set; }

        public string DbConnectionString { get; set; }

        [JsonConverter(typeof(VersionConverter))]
        public Version DbSchemaVersion { get; set; }

        public string AuthenticationKey { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool RecoveryModeEnabled { get; set; }

        public DemoMode DemoMode { get; set; }

        #endregion

        #region Constructors

        protected override void InitCurrent()
        {
            DemoMode = new DemoMode();

            if (File.Exists((string)DefaultConfigFilePath))
                Load((string)DefaultConfigFilePath);
        }

        public void Load(string filePath, ConfigurationFileFormat format = ConfigurationFileFormat.Xml, bool ignoreErrors = false)
        {
            //Only XML configuration files are supported here
            if (format != ConfigurationFileFormat.Xml) return;

            //Detect the configuration file version by its root element
            var configXmlDocument = new XmlDocument();
            configXmlDocument.Load(filePath);

            if (configXmlDocument.SelectSingleNode("/FileVistaConfiguration")!=null)
            {
                //Current version, simply use base Load
                base.Load(filePath, ignoreErrors: ignoreErrors);
            }
            else if (configXmlDocument.SelectSingleNode("/appSettings") != null)
            {
                //5.0 version, upgrade configuration

                var configNameValueCollection = new NameValueCollection();
                foreach (XmlElement appSettingsNode in configXmlDocument.SelectNodes("/appSettings/add"))
                {
                    configNameValueCollection.Add(appSettingsNode.Attributes["key"].Value, appSettingsNode.Attributes["value"].Value);
                }

                DbProvider = configNameValueCollection["Provider"];
                DbConnectionString = configNameValueCollection["ConnectionString"];

                Version databaseVersion;
                if (Version.TryParse(configNameValueCollection["DatabaseVersion"], out databaseVersion))
                    DbSchemaVersion = databaseVersion;

                AuthenticationKey = configNameValueCollection["AuthenticationKey"];
                RecoveryModeEnabled = configNameValueCollection["RecoveryMode"] == "1";

                if (configNameValueCollection["DemoMode"] != null)
                {
                    DemoMode = new DemoMode
                    {
                        Enabled = configNameValueCollection["DemoMode"] == "1",
                        AdministratorId = (configNameValueCollection["DemoAdministrator"] != null) ? int.Parse(configNameValueCollection["DemoAdministrator"].Split(';')[0]) : 0,
                        AdministratorName = (configNameValueCollection["DemoAdministrator"] != null) ? configNameValueCollection["DemoAdministrator"].Split(';')[1] : null,
                        FeatureTestsId = (configNameValueCollection["DemoFeatureTestsId"] != null) ? int.Parse(configNameValueCollection["DemoFeatureTestsId"]) : 0,
                        FeatureTestsEdit = configNameValueCollection["DemoFeatureTestsEdit"] == "1"
                    };
                }
            }
            else
            {
                throw new Exception($"Unknown configuration file format: {Path.GetFileName(filePath)}");
            }
        }

        public void Clear()
        {
            base.Clear();

            //Clear() doesn't reset the DemoMode property
            DemoMode = new DemoMode();
        }

        #endregion

        #region Fields

        private static bool _initialized;

        #endregion

        #region Internal Static Constructors

        static FileVistaConfiguration()
        {
            DefaultConfigFilePath = Hosting.ResolvePhysicalPath("~/App_Data/FileVista.config");
            PublicKeyVersion = "WE6TELFSJDGRPV2K8UZE33EFS2RY3JYVJWNFSTRTUZHL8SJ55Y2HX";
            BaseCookieVirtualPath = Hosting.ResolveVirtualPath("~").ToString().ToLowerInvariant();

            var fileUltimateConfiguration = new FileUltimateConfiguration {LicenseKey = "Integrated"};
            FileUltimateConfiguration = fileUltimateConfiguration;

            FileUltimateWebConfiguration = new FileUltimateWebConfiguration(FileUltimateConfiguration);
        }

        #endregion

        #region Web Specific

        //CurrentInternal is the default property for web applications. It is safer and more performant than Current
        public new static FileVistaConfiguration Current => CurrentInternal;

        public static new AssemblyInfo AssemblyInfo => AssemblyInfoInternal;

        internal static void WebInit(Assembly webAssembly)
        {
            if (_initialized) return;

            InitHandlers();
            InitResources(webAssembly);
            InitConfiguration();

            _initialized = true;
        }

        private static void InitHandlers()
        {
            //Register handlers for web

            HandlerRouter.Register<ActionHandler>("action.ashx");
            HandlerRouter.Register<PublicLinkHandler>("public.ashx");
            HandlerRouter.Register<PublicLinkHandler>("link.ashx", name: "OldPublicLinkHandler");

            HandlerRouter.Register<PublicLinkHandler>("public", name: "ExtensionlessPublicLinkHandler");
            HandlerRouter.Register<PublicLinkHandler>("link", name: "OldExtensionlessPublicLinkHandler");
        }

        private static void InitResources(Assembly webAssembly)
        {
            // Initialize resources

            AssemblyResourceStore = new AssemblyResourceStore("fv", typeof(Resources.AssemblyResourceLocator));
            ResourceManager.Register(AssemblyResourceStore);

            LanguageManager.Register("FileVista", new LanguageManager(AssemblyResourceStore, "Languages\\FileVista-{culture}.xml", "en"));

            AssemblyResourceStore fileUltimateAssemblyResourceStore;
            if (ResourceManager.TryGet("fu", out fileUltimateAssemblyResourceStore))
                FileUltimateAssemblyResourceStore = fileUltimateAssemblyResourceStore;

            ResourceBundle fileUltimateResourceBundle;
            if (ResourceManager.TryGet("localization.js", out fileUltimateResourceBundle))
                FileUltimateLocalizationBundle = fileUltimateResourceBundle;

            ResourceBasePath = ResourceManager.GetBaseUrl(AssemblyResourceStore);
            FileUltimateResourceBasePath = ResourceManager.GetBaseUrl(FileUltimateAssemblyResourceStore, "Old");

            //Localization Bundle

            var localizationBundle = new ResourceBundle(ResManager("language.js"));
            localizationBundle.Add(
                parameters =>
                {
                    var language = LanguageManager.GetLinkedLanguage(parameters["display"]);
                    var memoryStreamWriter = new MemoryStreamWriter();
                    
                    memoryStreamWriter.WriteLine($"GleamTech.Util.Language.name = \"{language.Culture.Name}\";");
                    memoryStreamWriter.WriteLine("GleamTech.Util.Language.entries = ");

                    language.WriteAsJsonTo(memoryStreamWriter);
                    memoryStreamWriter.WriteLine(";");

                    return memoryStreamWriter.GetStream();
                },
                parameters =>
                    LanguageManager.GetLinkedLanguage(parameters["display"]).GetLastModifiedTimeUtc()
            );
            LocalizationBundle = localizationBundle;

            ResourceManager.Register(LocalizationBundle);

            //FileVista resources

            InitializeAssemblyResources(webAssembly);
        }

        internal static void InitializeAssemblyResources(Assembly webAssembly)
        {
            //Register web resources

            var bundleType = typeof(ResourceBundle);
            var pageType = typeof(BasePage);

            foreach (var type in TypeCache.Get(webAssembly).FindInheritedClasses(pageType, true))
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (field.FieldType != bundleType) continue;

                var bundle = field.GetValue(null) as ResourceBundle;
                if (bundle != null)
                    ResourceManager.Register(bundle);
            }

            ResourceManager.Register(AdministrationPanel._styleResources);
            ResourceManager.Register(AdministrationPanel._scriptResources);
        }

        internal static ResourceBundle LocalizationBundle { get; private set; }
        internal static ResourceBundle FileUltimateLocalizationBundle { get; private set; }

        private static void InitConfiguration()
        {
            try
            {
                //To support ASP.NET versions lower than 4.0 (ex. 3.5), do nothing when settings are not supported
                //(set in a lambda, so that a missing type fails when it runs, inside this try, not when this method is compiled)
                ((Action)(() => ValidationSettings.UnobtrusiveValidationMode = UnobtrusiveValidationMode.None))();
            }
            catch
            {
                // ignored
            }
        }

        public static PhysicalPath DefaultConfigFilePath { get; private set; }
        public static AssemblyResourceStore AssemblyResourceStore { get; private set; }
        public static AssemblyResourceStore FileUltimateAssemblyResourceStore { get; private set; }
        internal static FileUltimateConfiguration FileUltimateConfiguration { get; private set; }
        internal static FileUltimateWebConfiguration FileUltimateWebConfiguration { get; private set; }

        public static string FileUltimateResourceBasePath { get; private set; }
        public static string ResourceBasePath { get; private set; }
        public static string BaseCookieVirtualPath { get; private set; }

        internal static string PublicKeyVersion { get; private set; }

        internal static string CombineBaseCookieVirtualPath(string relativePath)
        {
            return (string)new ForwardSlashPath(BaseCookieVirtualPath).Append(relativePath);
        }

        internal static ForwardSlashPath ActionHandlerPath(string pathInfo = null)
        {
            return HandlerRouter.GetUrl<ActionHandler>(pathInfo);
        }

        internal static ForwardSlashPath ResManager(string filePath)
        {
            return new ForwardSlashPath(filePath);
        }

        /// <summary>
        /// The URL of a page of the application, e.g. "login.aspx" gives "/app/login.aspx".
        /// </summary>
        internal static string GetUrl(string page)
        {
            return (string)Hosting.ResolveVirtualPath("~/" + page);
        }

        #endregion
    }
}
