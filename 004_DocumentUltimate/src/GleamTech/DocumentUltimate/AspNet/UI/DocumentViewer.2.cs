/*
 * Builds the client-side document viewer: it keeps viewer settings and emits the host markup, the
 * startup properties and the script and style bundles that render the viewer in the page.
 * Permissions, the download file name and the display culture are stored on the base class's
 * DocumentViewerState. Document-related settings live in one DocumentOptions instance, and the
 * remaining settings are plain fields. At render time GetBodyTags emits the container element.
 * WriteProperties asks the web configuration's cache for cache info built from the
 * DocumentOptions, then writes every setting, plus handler URLs for downloads, for the client
 * script to read. Any failure while resolving the document is turned into a documentError property
 * rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using GleamTech.AspNet;
using GleamTech.AspNet.UI;
using GleamTech.FileSystems;
using GleamTech.IO;
using Newtonsoft.Json;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <summary>
    /// Settings backed by State go through the DocumentViewerState object from the base class;
    /// field-backed settings are only read when WriteProperties and GetBodyTags run.
    /// </summary>
    public sealed class DocumentViewer : StatefulComponent<DocumentViewerState>
    {
        private readonly DocumentUltimateWebConfiguration _webConfiguration;
        /// <summary>
        /// Every Document*, Password, HighQualityEnabled, Watermarks and InputOptions property
        /// reads and writes this single instance, and WriteProperties passes it whole to the cache
        /// to derive the cache info.
        /// </summary>
        private readonly DocumentOptions _documentOptions;

        private FitMode _fitMode;
        private LayoutMode _layoutMode;
        private MobileMode _mobileMode;
        private int _zoomLevel;
        private string _downloadUrl;
        private bool _toolbarVisible;
        private bool _sidePaneVisible;
        private string _loadingMessage;
        private SearchOptions _searchOptions;
        private PrintOptions _printOptions;
        private bool _singlePageRotationEnabled;
        private DocumentViewerClientEvents _clientEvents;

        /// <summary>
        /// Uses the shared DocumentUltimateWebConfiguration.Current instance.
        /// </summary>
        public DocumentViewer()
            : this(DocumentUltimateWebConfiguration.Current)
        {
        }

        public DocumentViewer(DocumentUltimateWebConfiguration webConfiguration)
        {
            _webConfiguration = webConfiguration;
            // InstanceId is read at once, so a null configuration throws NullReferenceException
            // here; the configuration object itself is kept only in the field.
            State.WebConfigurationId = webConfiguration.InstanceId;
            _documentOptions = new DocumentOptions();

            // Defaults are all permissions allowed, 100 zoom, toolbar and side pane shown, and
            // non-null option objects so WriteProperties has something to serialize.
            AllowedPermissions = DocumentViewerPermissions.All;
            ZoomLevel = 100;
            ToolbarVisible = true;
            SidePaneVisible = true;
            SearchOptions = new SearchOptions();
            PrintOptions = new PrintOptions();
            ClientEvents = new DocumentViewerClientEvents();
        }

        public DocumentViewerPermissions AllowedPermissions
        {
            get { return State.AllowedPermissions; }
            set { State.AllowedPermissions = value; }
        }

        public DocumentViewerPermissions DeniedPermissions
        {
            get { return State.DeniedPermissions; }
            set { State.DeniedPermissions = value; }
        }

        public FitMode FitMode
        {
            get { return _fitMode; }
            set { _fitMode = value; }
        }

        public LayoutMode LayoutMode
        {
            get { return _layoutMode; }
            set { _layoutMode = value; }
        }

        public MobileMode MobileMode
        {
            get { return _mobileMode; }
            set { _mobileMode = value; }
        }

        public int ZoomLevel
        {
            get { return _zoomLevel; }
            set { _zoomLevel = value; }
        }

        public string DownloadUrl
        {
            get { return _downloadUrl; }
            set { _downloadUrl = value; }
        }

        public string DownloadFileName
        {
            get { return State.DownloadFileName; }
            set { State.DownloadFileName = value; }
        }

        public bool ToolbarVisible
        {
            get { return _toolbarVisible; }
            set { _toolbarVisible = value; }
        }

        public bool SidePaneVisible
        {
            get { return _sidePaneVisible; }
            set { _sidePaneVisible = value; }
        }

        /// <summary>
        /// The setter normalizes the name through CultureInfo.GetCultureInfo, so "en-us" is stored
        /// as "en-US"; an unknown name throws CultureNotFoundException and null throws
        /// ArgumentNullException.
        /// </summary>
        public string Language
        {
            get { return State.DisplayCulture; }
            set { State.DisplayCulture = CultureInfo.GetCultureInfo(value).Name; }
        }

        public string LoadingMessage
        {
            get { return _loadingMessage; }
            set { _loadingMessage = value; }
        }

        public SearchOptions SearchOptions
        {
            get { return _searchOptions; }
            set { _searchOptions = value; }
        }

        public PrintOptions PrintOptions
        {
            get { return _printOptions; }
            set { _printOptions = value; }
        }

        public bool SinglePageRotationEnabled
        {
            get { return _singlePageRotationEnabled; }
            set { _singlePageRotationEnabled = value; }
        }

        public Collection<Watermark> Watermarks
        {
            get { return _documentOptions.Watermarks; }
        }

        public Collection<InputOptions> InputOptions
        {
            get { return _documentOptions.InputOptions; }
        }

        public string Document
        {
            get { return _documentOptions.Document; }
            set { _documentOptions.Document = value; }
        }

        public DocumentFormat DocumentFormat
        {
            get { return _documentOptions.DocumentFormat; }
            set { _documentOptions.DocumentFormat = value; }
        }

        public Location DocumentLocation
        {
            get { return _documentOptions.DocumentLocation; }
            set { _documentOptions.DocumentLocation = value; }
        }

        public Type DocumentHandlerType
        {
            get { return _documentOptions.DocumentHandlerType; }
            set { _documentOptions.DocumentHandlerType = value; }
        }

        public DocumentHandlerParameters DocumentHandlerParameters
        {
            get { return _documentOptions.DocumentHandlerParameters; }
            set { _documentOptions.DocumentHandlerParameters = value; }
        }

        public DocumentSource DocumentSource
        {
            get { return _documentOptions.DocumentSource; }
            set { _documentOptions.DocumentSource = value; }
        }

        public string Password
        {
            get { return _documentOptions.Password; }
            set { _documentOptions.Password = value; }
        }

        public bool HighQualityEnabled
        {
            get { return _documentOptions.HighQualityEnabled; }
            set { _documentOptions.HighQualityEnabled = value; }
        }

        public DocumentViewerClientEvents ClientEvents
        {
            get { return _clientEvents; }
            set { _clientEvents = value; }
        }

        /// <summary>
        /// The viewer div is wrapped in a span with class dv-scope, and the base class's tags are
        /// appended after it.
        /// </summary>
        protected override Tag[] GetBodyTags()
        {
            var tags = new List<Tag>();
            var div = new Tag("span");
            div.Attributes.Add("class", "dv-scope");

            // In Overlay mode the div gets the full-size class and Width and Height are not used.
            if (DisplayMode == DisplayMode.Overlay)
            {
                div.InnerHtml = "<div id=\"" + Id + "\" class=\"dv-control dv-controlFull\"></div>";
            }
            else
            {
                // Width and Height are inserted verbatim, so "100%" and "600px" give style="width:
                // 100%; height: 600px;".
                div.InnerHtml = string.Format("<div id=\"{0}\" style=\"width: {1}; height: {2};\" class=\"dv-control\"></div>",
                    Id, Width, Height);
            }

            tags.Add(div);
            tags.AddRange(base.GetBodyTags());
            return tags.ToArray();
        }

        /// <summary>
        /// Base properties are written first, then the document's cache state, the localization
        /// URLs, the view settings and a JSON "custom" block, in that order.
        /// </summary>
        protected override void WriteProperties(PropertyWriter propertyWriter)
        {
            base.WriteProperties(propertyWriter);

            JsonMethodExceptionResult documentError = null;
            Caching.FileCacheItem cacheItem = null;
            DocumentCacheInfo cacheInfo = null;

            // Resolving the document is wrapped so a missing document or a cache failure becomes a
            // documentError property and the remaining properties are still written.
            try
            {
                // A document needs either a non-blank Document string or a DocumentSource;
                // whitespace alone counts as missing.
                if (string.IsNullOrWhiteSpace(Document) && DocumentSource == null)
                    throw new Exception("No document is specified so nothing to display.");

                var cache = _webConfiguration.GetCache();

                // The cache info is saved before the cached item is looked up.
                cacheInfo = cache.GetCacheInfo(_documentOptions);
                cache.SaveCacheInfo(cacheInfo);

                // A null result means no cached output exists yet, which is reported to the client
                // as firstTime.
                cacheItem = cache.Get(cacheInfo.CacheXpzKey);
            }
            catch (Exception ex)
            {
                // The exception is wrapped in DocumentViewerException, and State.DebugMode is
                // passed along with it.
                documentError = new JsonMethodExceptionResult(new DocumentViewerException(ex), State.DebugMode);
            }

            propertyWriter.Write("path", ResourceManager.GetUrl(DocumentUltimateWebConfiguration.AssemblyResourceStore, "WebViewer"));
            var handlerUrl = HandlerRouter.GetUrl<DocumentViewerHandler>();
            propertyWriter.Write("handlerUrl", (string)handlerUrl);

            if (documentError != null)
                propertyWriter.WriteObject("documentError", documentError);

            // cacheInfo is null only if the failure came before GetCacheInfo returned; if
            // SaveCacheInfo or Get threw instead, the key is still written and firstTime is true
            // because cacheItem stayed null.
            if (cacheInfo != null)
            {
                propertyWriter.Write("cacheInfoKey", cacheInfo.CacheInfoKey.ToString());
                propertyWriter.Write("firstTime", cacheItem == null);
            }

            // The flag is written only when encryption is off, so with encryption on the property
            // is absent.
            if (!_webConfiguration.CacheEncryptionEnabled)
                propertyWriter.Write("encryptionEnabled", _webConfiguration.CacheEncryptionEnabled);

            // The requested culture is mapped to the closest culture the localization supports,
            // and that name is what the client receives.
            var language = DocumentUltimateWebConfiguration.CultureManager.FindClosestCulture(Language).Name;
            propertyWriter.Write("language", language);
            // The bundle URL is built for the chosen language, and then its display value is
            // swapped for a placeholder; for "de", "display=de" becomes "display=__lng__".
            propertyWriter.Write("languageUrl", ResourceManager.GetUrl(DocumentUltimateWebConfiguration.LocalizationBundle,
                new Dictionary<string, string> { { "display", language } })
                .Replace("display=" + language, "display=__lng__"));

            propertyWriter.Write("fitMode", FitMode.ToString());
            propertyWriter.Write("layoutMode", LayoutMode.ToString());
            propertyWriter.Write("zoomLevel", ZoomLevel);

            propertyWriter.WriteObject("searchOptions", SearchOptions);
            propertyWriter.WriteObject("printOptions", PrintOptions);

            propertyWriter.Write("mobileMode", MobileMode.ToString());

            // These values are serialized to one JSON string and written as a single "custom"
            // property.
            var custom = new Dictionary<string, object>
            {
                { "permissions", State.EffectivePermissions },
                { "showToolbar", ToolbarVisible },
                { "showSidePane", SidePaneVisible },
                { "singlePageRotation", SinglePageRotationEnabled },
            };

            // With the Download permission, a blank DownloadUrl is replaced by the handler's
            // DownloadSource URL carrying stateId and cacheInfoKey; if cacheInfo is null,
            // DownloadUrl is passed as it is, even when blank.
            if (State.HasPermission(DocumentViewerPermissions.Download))
                custom.Add("downloadUrl", string.IsNullOrWhiteSpace(DownloadUrl) && cacheInfo != null
                    ? handlerUrl.Append("DownloadSource?stateId=" + StateId + "&cacheInfoKey=" + cacheInfo.CacheInfoKey).ToString()
                    : DownloadUrl);

            // The PDF download URL has no override and is added only when cache info exists.
            if (State.HasPermission(DocumentViewerPermissions.DownloadAsPdf) && cacheInfo != null)
                custom.Add("downloadAsPdfUrl", handlerUrl.Append("DownloadAsPdf?stateId=" + StateId + "&cacheInfoKey=" + cacheInfo.CacheInfoKey).ToString());

            // A blank message is left out so the client falls back to its own.
            if (!string.IsNullOrWhiteSpace(LoadingMessage))
                custom.Add("loadingMessage", LoadingMessage);

            propertyWriter.Write("custom", JsonConvert.SerializeObject(custom));
            // ClientEvents goes through TrimStringProperties before it is written.
            propertyWriter.WriteObject("clientEvents", ClientEvents.TrimStringProperties());
        }

        /// <summary>
        /// The viewer adds no meta tags.
        /// </summary>
        protected override MetaTag[] GetMetaTags()
        {
            return new MetaTag[0];
        }

        protected override CssFileTag[] GetCssFileTags()
        {
            return new[] { new CssFileTag(ResourceManager.GetUrl(DocumentUltimateWebConfiguration.CssBundle)) };
        }

        protected override JsFileTag[] GetJsFileTags()
        {
            return new[] { new JsFileTag(ResourceManager.GetUrl(DocumentUltimateWebConfiguration.JsBundle)) };
        }
    }

    /// <summary>
    /// Each property is a string that WriteProperties passes to the client under "clientEvents".
    /// </summary>
    public class DocumentViewerClientEvents
    {
        public string Loaded { get; set; }
        public string Failed { get; set; }
        public string DocumentLoaded { get; set; }
        public string PageChanged { get; set; }
        public string PageRendered { get; set; }
        public string RotationChanged { get; set; }
        public string Downloading { get; set; }
        public string Printing { get; set; }
        public string PrintProgress { get; set; }
        public string Printed { get; set; }
        public string TextSelected { get; set; }
        public string TextCopied { get; set; }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class DocumentViewerException : SafePathException<DocumentViewerException>
    {
        public DocumentViewerException(string message)
            : base(message)
        {
        }

        public DocumentViewerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// WriteProperties uses this overload to wrap any exception raised while resolving the
        /// document.
        /// </summary>
        public DocumentViewerException(Exception innerException)
            : base(innerException)
        {
        }
    }
}
