/*
 * Holds the web-side settings of the document viewer on top of a shared
 * DocumentUltimateConfiguration: the document cache location, timing, encryption and variation
 * options, and the viewer handler path. GetCache builds one DocumentCache lazily under a lock from
 * the current field values, and every cache setter drops that instance so the next GetCache call
 * rebuilds it with the new value. The static members register the viewer handler and then the
 * embedded CSS, script and localization bundles once the application has started. Localization
 * content and its last-modified time are both resolved from the request's display culture.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GleamTech.AspNet;
using GleamTech.Caching;
using GleamTech.Configuration;
using GleamTech.DocumentUltimate.Caching;
using GleamTech.DocumentUltimate.Resources;
using GleamTech.FileSystems;
using GleamTech.Globalization;
using GleamTech.IO;
using GleamTech.Reflection;
using ResourceManager = GleamTech.AspNet.ResourceManager;
using System.Globalization;

namespace GleamTech.DocumentUltimate.AspNet
{
    public sealed class DocumentUltimateWebConfiguration : ConfigurationBase<DocumentUltimateWebConfiguration>
    {
        /// <summary>
        /// Non-web settings passed to every DocumentCache this instance builds.
        /// </summary>
        private readonly DocumentUltimateConfiguration _configuration;
        /// <summary>
        /// Taken by both GetCache and ClearCachedData, so building and discarding _documentCache do
        /// not interleave.
        /// </summary>
        readonly object _documentCacheLock = new object();
        /// <summary>
        /// Built lazily by GetCache; null means the next GetCache call creates a fresh one.
        /// </summary>
        private DocumentCache _documentCache;
        private Location _cacheLocation;
        private TimeSpan _cacheMaxAge;
        private TimeSpan _cacheWaitTimeout;
        private TimeSpan _cacheAutoTrimInterval;
        private bool _cacheEncryptionEnabled;
        private bool _cacheKeepVariations;
        private string _documentViewerHandlerPath;

        #region Constructors
        /// <summary>
        /// Uses the shared DocumentUltimateConfiguration.Current as the underlying configuration.
        /// </summary>
        public DocumentUltimateWebConfiguration()
            : this(DocumentUltimateConfiguration.Current)
        {
        }

        public DocumentUltimateWebConfiguration(DocumentUltimateConfiguration configuration)
        {
            _configuration = configuration;

            // The defaults go through the property setters, and each setter calls ClearCachedData,
            // which has nothing to discard yet.
            CacheLocation = "~/App_Data/DocumentCache";
            CacheMaxAge = FileCache.DefaultMaxAge;
            CacheWaitTimeout = FileCache.DefaultWaitTimeout;
            CacheAutoTrimInterval = FileCache.DefaultAutoTrimInterval;
            CacheEncryptionEnabled = true;
            CacheKeepVariations = false;
            DocumentViewerHandlerPath = "documentviewer.ashx";
        }
        #endregion

        #region Properties

        /// <summary>
        /// Every cache setter first discards the built cache, so a change made after GetCache takes
        /// effect only on the next GetCache call, which returns a new DocumentCache; a caller still
        /// holding the old instance keeps using it.
        /// </summary>
        public Location CacheLocation
        {
            get { return _cacheLocation; }
            set
            {
                ClearCachedData();
                _cacheLocation = value;
            }
        }

        public TimeSpan CacheMaxAge
        {
            get { return _cacheMaxAge; }
            set
            {
                ClearCachedData();
                _cacheMaxAge = value;
            }
        }

        public TimeSpan CacheWaitTimeout
        {
            get { return _cacheWaitTimeout; }
            set
            {
                ClearCachedData();
                _cacheWaitTimeout = value;
            }
        }

        public TimeSpan CacheAutoTrimInterval
        {
            get { return _cacheAutoTrimInterval; }
            set
            {
                ClearCachedData();
                _cacheAutoTrimInterval = value;
            }
        }

        public bool CacheEncryptionEnabled
        {
            get { return _cacheEncryptionEnabled; }
            set
            {
                ClearCachedData();
                _cacheEncryptionEnabled = value;
            }
        }

        public bool CacheKeepVariations
        {
            get { return _cacheKeepVariations; }
            set
            {
                ClearCachedData();
                _cacheKeepVariations = value;
            }
        }

        /// <summary>
        /// Returns the same DocumentCache on every call until a cache setting changes. The first
        /// call after that builds a new one from the fields as they are then: location, encryption,
        /// variations and configuration go to the constructor, and the three time spans are set as
        /// properties.
        /// </summary>
        public DocumentCache GetCache()
        {
            lock (_documentCacheLock)
            {
                return _documentCache ?? (_documentCache =
                    new DocumentCache(_cacheLocation, _cacheEncryptionEnabled, _cacheKeepVariations, _configuration)
                    {
                        MaxAge = _cacheMaxAge,
                        WaitTimeout = _cacheWaitTimeout,
                        AutoTrimInterval = _cacheAutoTrimInterval
                    });
            }
        }

        /// <summary>
        /// Not a cache setting, so it does not clear the cache. It is read only by
        /// ActivateHandlers, so a change made after that registration has run does not move the
        /// handler.
        /// </summary>
        public string DocumentViewerHandlerPath
        {
            get { return _documentViewerHandlerPath; }
            set { _documentViewerHandlerPath = value; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Exposes the base class's InstanceId to this assembly.
        /// </summary>
        internal int InstanceId
        {
            get { return base.InstanceId; }
        }

        protected override void InitCurrent()
        {
            Load(false);
        }

        /// <summary>
        /// Drops the built cache so the next GetCache creates a new one. Before the reference is
        /// released, the old instance's AutoTrimInterval is set to TimeSpan.Zero, under the same
        /// lock GetCache uses.
        /// </summary>
        private void ClearCachedData()
        {
            lock (_documentCacheLock)
            {
                if (_documentCache != null)
                    _documentCache.AutoTrimInterval = TimeSpan.Zero;

                _documentCache = null;
            }
        }

        #endregion

        /// <summary>
        /// Hides the base Current so that callers get this type; the value comes from
        /// CurrentInternal.
        /// </summary>
        public new static DocumentUltimateWebConfiguration Current
        {
            get { return CurrentInternal; }
        }

        /// <summary>
        /// Looks up a configuration by its position in the base Instances collection.
        /// </summary>
        internal static DocumentUltimateWebConfiguration GetInstance(int index)
        {
            return Instances[index];
        }

        #region Resource Store

        /// <summary>
        /// Runs once, before any static member is used, and creates the store of the assembly's
        /// embedded resources under the name du. The bundles and the designer preview read their
        /// files from this store.
        /// </summary>
        static DocumentUltimateWebConfiguration()
        {
            AssemblyResourceStore = new AssemblyResourceStore("du", typeof(AssemblyResourceLocator), null);
        }

        /// <summary>
        /// Runs after the application has started; the handler is registered before the resource
        /// bundles.
        /// </summary>
        internal static void InitializeWebResources()
        {
            ActivateHandlers();
            ActivateResources();
        }

        private static void ActivateHandlers()
        {
            // Registers the viewer handler at the path set on Current, so that path must be set
            // before the application-start event fires.
            HandlerRouter.Register<UI.DocumentViewerHandler>(Current.DocumentViewerHandlerPath);
        }

        internal static AssemblyResourceStore AssemblyResourceStore { get; private set; }
        internal static ResourceBundle CssBundle { get; private set; }
        internal static ResourceBundle JsBundle { get; private set; }
        internal static CultureManager CultureManager { get; private set; }
        internal static ResourceBundle LocalizationBundle { get; private set; }
        /// <summary>
        /// Works only after ActivateResources has set CultureManager.
        /// </summary>
        public static IEnumerable<CultureInfo> AvailableDisplayCultures
        {
            get
            {
                return CultureManager.Cultures;
            }
        }

        private static void ActivateResources()
        {
            // The store is registered first, because the bundles below add files from it.
            ResourceManager.Register(AssemblyResourceStore);

            var cssBundle = new ResourceBundle(ToForwardSlashPath("viewer.css"));
            cssBundle.Add(AssemblyResourceStore, "WebViewer\\jquery-ui.min.css");
            cssBundle.Add(AssemblyResourceStore, "WebViewer\\Loader.css");
            CssBundle = cssBundle;
            ResourceManager.Register(CssBundle);

            var jsBundle = new ResourceBundle(ToForwardSlashPath("viewer.js"));
            jsBundle.Add(AssemblyResourceStore, "WebViewer\\DetectIE.js");
            // jQuery is listed before jQuery UI, which depends on it.
            jsBundle.Add(AssemblyResourceStore, "WebViewer\\jquery-3.4.1.min.js");
            jsBundle.Add(AssemblyResourceStore, "WebViewer\\jquery-ui.min.js");
            jsBundle.Add(AssemblyResourceStore, "WebViewer\\WebViewer.js");
            jsBundle.Add(AssemblyResourceStore, "WebViewer\\Loader.js");
            JsBundle = jsBundle;
            ResourceManager.Register(JsBundle);

            // Translation files are looked up in the embedded store through the {culture} path
            // pattern.
            CultureManager = new CultureManager(AssemblyResourceStore,
                                                "WebViewer\\i18n\\translation-{culture}.json", "en");

            var localizationBundle = new ResourceBundle(ToForwardSlashPath("localization.json"));
            // The first delegate returns the translation file for the culture closest to the
            // request's display parameter.
            localizationBundle.Add(parameters =>
                                    {
                                        var culture = CultureManager.FindClosestCulture(parameters["display"], false);
                                        return CultureManager.GetCultureFile(culture).GetStream();
                                    },
                                    parameters =>
                                    {

                                        // The second delegate gives the bundle's last-modified
                                        // time. It takes the newest time among the chosen culture,
                                        // each parent culture that has a file, and the en file.
                                        // For example, if the display value resolves to de-AT, the
                                        // loop checks de-AT and then de, stops at the invariant
                                        // culture, and then en is added; if only de and en have
                                        // files, the later of those two times is returned.
                                        var culture = CultureManager.FindClosestCulture(parameters["display"], false);
                                        var lastModifiedTimes = new List<DateTime>();

                                        for (var i = culture; !i.Equals(CultureInfo.InvariantCulture); i = i.Parent)
                                        {
                                            var file = CultureManager.GetCultureFile(i);

                                            if (file != null)
                                                lastModifiedTimes.Add(file.GetLastModifiedTimeUtc());
                                        }

                                        var englishCultureFile = CultureManager.GetCultureFile("en");

                                        if (englishCultureFile != null)
                                            lastModifiedTimes.Add(englishCultureFile.GetLastModifiedTimeUtc());

                                        return lastModifiedTimes.Max();
                                    });
            LocalizationBundle = localizationBundle;

            ResourceManager.Register(LocalizationBundle);
        }

        internal static ForwardSlashPath ToForwardSlashPath(string filePath)
        {
            return new ForwardSlashPath(filePath);
        }
        #endregion
    }
}
