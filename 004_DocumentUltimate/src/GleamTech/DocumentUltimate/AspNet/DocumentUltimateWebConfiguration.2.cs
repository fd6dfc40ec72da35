using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GleamTech.Caching;
using GleamTech.Configuration;
using GleamTech.DocumentUltimate.AspNet.UI;
using GleamTech.DocumentUltimate.Resources;
using GleamTech.FileSystems;
using GleamTech.Globalization;
using GleamTech.Reflection;
using GleamTech.AspNet;

namespace GleamTech.DocumentUltimate.AspNet
{
    /// <summary>
    /// Contains configuration for Web and Mvc makes used of by many different classes. This class cannot be inherited.
    /// </summary>
    public sealed class DocumentUltimateWebConfiguration : ConfigurationBase<DocumentUltimateWebConfiguration>
    {
        private readonly object _lock = new object();
        private readonly DocumentUltimateConfiguration _parentConfiguration;
        private DocumentCache _cache;

        private Location _cacheLocation;
        private TimeSpan _cacheMaxAge;
        private TimeSpan _cacheWaitTimeout;
        private TimeSpan _cacheAutoTrimInterval;
        private bool _cacheEncryptionEnabled;
        private bool _cacheKeepVariations;

        private string _documentViewerHandlerPath;

        static DocumentUltimateWebConfiguration()
        {
            // Created once per application domain, before any instance, since the resources and
            // bundles below all hang off this store.
            AssemblyResourceStore = new AssemblyResourceStore("du", typeof(AssemblyResourceLocator), null);
        }
        
        /// <summary>
        /// Constructs an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentUltimateWebConfiguration">DocumentUltimateWebConfiguration</see> class.
        /// </summary>
        public DocumentUltimateWebConfiguration()
            : this(DocumentUltimateConfiguration.Current)
        {
        }

        /// <summary>
        /// Constructs an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentUltimateWebConfiguration">DocumentUltimateWebConfiguration</see> class.
        /// </summary>
        public DocumentUltimateWebConfiguration(DocumentUltimateConfiguration configuration)
        {
            _parentConfiguration = configuration;
            // Defaults mirror FileCache's own values; encryption is on unless turned off.
            CacheLocation = "~/App_Data/DocumentCache";
            CacheMaxAge = FileCache.DefaultMaxAge;
            CacheWaitTimeout = FileCache.DefaultWaitTimeout;
            CacheAutoTrimInterval = FileCache.DefaultAutoTrimInterval;
            CacheEncryptionEnabled = true;
            CacheKeepVariations = false;
            DocumentViewerHandlerPath = "documentviewer.ashx";
        }

        /// <summary>
        /// The directory location where shared cache files will be stored.
        /// </summary>
        public Location CacheLocation
        {
            get { return _cacheLocation; }
            set { ResetAndSet(ref _cacheLocation, value); }
        }

        /// <summary>
        /// See <see cref="GleamTech.Caching.FileCache.DefaultMaxAge"/> for further details.
        /// </summary>
        public TimeSpan CacheMaxAge
        {
            get { return _cacheMaxAge; }
            set { ResetAndSet(ref _cacheMaxAge, value); }
        }

        /// <summary>
        /// See <see cref="GleamTech.Caching.FileCache.DefaultWaitTimeout"/> for further details.
        /// </summary>
        public TimeSpan CacheWaitTimeout
        {
            get { return _cacheWaitTimeout; }
            set { ResetAndSet(ref _cacheWaitTimeout, value); }
        }

        /// <summary>
        /// See <see cref="GleamTech.Caching.FileCache.DefaultAutoTrimInterval"/> for further details.
        /// </summary>
        public TimeSpan CacheAutoTrimInterval
        {
            get { return _cacheAutoTrimInterval; }
            set { ResetAndSet(ref _cacheAutoTrimInterval, value); }
        }

        /// <summary>
        /// Whether all files written to the cache will be encrypted using <see cref="System.Security.Cryptography.RijndaelManaged">AES symmetric algorithm</see>
        /// </summary>
        public bool CacheEncryptionEnabled
        {
            get { return _cacheEncryptionEnabled; }
            set { ResetAndSet(ref _cacheEncryptionEnabled, value); }
        }

        /// <summary>
        /// Whether output files served in downloads from selected or all pages will be cached <b>additionally</b>.
        /// </summary>
        public bool CacheKeepVariations
        {
            get { return _cacheKeepVariations; }
            set { ResetAndSet(ref _cacheKeepVariations, value); }
        }

        /// <summary>
        /// Creates a <see cref="GleamTech.DocumentUltimate.AspNet.DocumentCache">readily configured content cache</see> for keeping and serving temporary
        /// document assets throughout application runtime.
        /// </summary>
        public DocumentCache GetCache()
        {
            // The cache is built lazily from the current settings and then shared until a setting
            // changes.
            lock (_lock)
            {
                return _cache ??
                    (_cache = new DocumentCache(_cacheLocation, _cacheEncryptionEnabled, _cacheKeepVariations, _parentConfiguration)
                    {
                        MaxAge = _cacheMaxAge,
                        WaitTimeout = _cacheWaitTimeout,
                        AutoTrimInterval = _cacheAutoTrimInterval
                    });
            }
        }

        /// <summary>
        /// Every cache setting goes through here so the built cache never disagrees with the
        /// settings.
        /// </summary>
        private void ResetAndSet<T>(ref T field, T value)
        {
            lock (_lock)
            {
                // Setting the old cache's auto trim interval to zero before dropping it, so the
                // next GetCache builds one with the new values.
                if (_cache != null)
                    _cache.AutoTrimInterval = TimeSpan.Zero;

                _cache = null;
                field = value;
            }
        }

        /// <summary>
        /// Virtual path of the HTTP handler serving Web Viewer contents.
        /// </summary>
        public string DocumentViewerHandlerPath
        {
            get { return _documentViewerHandlerPath; }
            set { _documentViewerHandlerPath = value; }
        }
        
        /// <summary>
        /// Exposes the base instance id inside the assembly so it can be resolved again with
        /// GetInstance.
        /// </summary>
        internal new int InstanceId { get { return base.InstanceId; } }

        protected override void InitCurrent()
        {
            Load();
        }
        
        /// <summary>
        /// A collection of global defaults typically used/required by Web and Mvc components. Takes effect in new <see cref="GleamTech.DocumentUltimate.AspNet.DocumentViewer">Web/Mvc Viewers</see> and such.
        /// </summary>
        public static DocumentUltimateWebConfiguration Current { get { return CurrentInternal; } }

        internal static DocumentUltimateWebConfiguration GetInstance(int index) { return Instances[index]; }

        /// <summary>
        /// Runs at application start, so the handler path must be set on Current before then to
        /// take effect.
        /// </summary>
        internal static void RegisterComponents()
        {
            RegisterDocumentViewerHandler();
            InitResources();
        }
        
        #region Handlers

        private static void RegisterDocumentViewerHandler()
        {
            HandlerRouter.Register<DocumentViewerHandler>(Current.DocumentViewerHandlerPath);
        }

        #endregion
        #region Resource Handling

        /// <summary>
        /// A reference to the assembly resource store that is used to get files embedded in GleamTech.DocumentUltimate.Resources assembly
        /// </summary>
        internal static AssemblyResourceStore AssemblyResourceStore { get; private set; }

        /// <summary>
        /// Bundle of the viewer's CSS resources
        /// </summary>
        internal static ResourceBundle CssBundle { get; private set; }

        /// <summary>
        /// Bundle of the viewer's JS resources
        /// </summary>
        internal static ResourceBundle JsBundle { get; private set; }
        internal static CultureManager CultureManager { get; private set; }
        internal static ResourceBundle LocalizationBundle { get; private set; }

        private static void InitResources()
        {
            // Register assembly store and bundles 

            ResourceManager.Register(AssemblyResourceStore);

            // CSS Bundle

            CssBundle = new ResourceBundle(AssemblyResourceStore.Name + "/viewer.css");
            // Files are added in this order; the JS list keeps jQuery before jQuery UI and the
            // viewer scripts that use it.
            CssBundle.Add(AssemblyResourceStore, @"WebViewer\jquery-ui.min.css", null);
            CssBundle.Add(AssemblyResourceStore, @"WebViewer\Loader.css", null);

            ResourceManager.Register(CssBundle);

            // JS Bundle

            JsBundle = new ResourceBundle(AssemblyResourceStore.Name + "/viewer.js");
            JsBundle.Add(AssemblyResourceStore, @"WebViewer\DetectIE.js", null);
            JsBundle.Add(AssemblyResourceStore, @"WebViewer\jquery-3.4.1.min.js", null);
            JsBundle.Add(AssemblyResourceStore, @"WebViewer\jquery-ui.min.js", null);
            JsBundle.Add(AssemblyResourceStore, @"WebViewer\isMobile.min.js", null);
            JsBundle.Add(AssemblyResourceStore, @"WebViewer\WebViewer.js", null);
            JsBundle.Add(AssemblyResourceStore, @"WebViewer\Loader.js", null);

            ResourceManager.Register(JsBundle);

            // Localization
            
            CultureManager = new CultureManager(AssemblyResourceStore, @"WebViewer\i18n\translation-{culture}.json", "en", '-', null);
            
            LocalizationBundle = new ResourceBundle(AssemblyResourceStore.Name + "/localization.json");
            LocalizationBundle.Add(displayParameters =>
            {
                // Picks the closest available translation for the requested display culture.
                var viewerCulture = CultureManager.FindClosestCulture(displayParameters["display"], false);
                var cultureFile = CultureManager.GetCultureFile(viewerCulture);
                return cultureFile.GetStream();
            },
            displayParameters =>
            {
                var viewerCulture = CultureManager.FindClosestCulture(displayParameters["display"], false);
                var viewerCultureTimes = new List<DateTime>();
                
                // Walks from the culture through its parents up to, but not including, the
                // invariant culture; for "de-AT" that checks "de-AT" then "de".
                for (var culture = viewerCulture; !culture.Equals(CultureInfo.InvariantCulture); culture = culture.Parent)
                {
                    var cultureFile = CultureManager.GetCultureFile(culture);
                    if (cultureFile != null)
                        viewerCultureTimes.Add(cultureFile.GetLastModifiedTimeUtc());
                }

                // English is the fallback culture, so its file always counts.
                var cultureFileEn = CultureManager.GetCultureFile("en");
                if (cultureFileEn != null)
                    viewerCultureTimes.Add(cultureFileEn.GetLastModifiedTimeUtc());

                // Max throws on an empty list, which happens only if neither any culture file nor
                // the English file exists.
                return viewerCultureTimes.Max();
            });

            ResourceManager.Register(LocalizationBundle);
        }
        
        #endregion
    }
}
