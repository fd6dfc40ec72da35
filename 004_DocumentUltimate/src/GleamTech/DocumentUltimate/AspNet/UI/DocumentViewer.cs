using System;
using GleamTech.AspNet.UI;
using GleamTech.DocumentUltimate.Caching;
using System.Collections.Generic;
using System.Web;
using GleamTech.FileProviders;
using GleamTech.AspNet;
using GleamTech.IO;
using GleamTech.Util;
using System.Globalization;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <summary>
    /// Provides the necessary functionality to view a wide range of document formats inside renowned web browsers.
    /// </summary>
    public sealed class DocumentViewer : StatefulComponent<DocumentViewerState>
    {
        /// <summary>
        /// Configuration captured when the viewer is built. WriteProperties takes the cache from
        /// it, while handler requests find it again through State.WebConfigurationId.
        /// </summary>
        private readonly DocumentUltimateWebConfiguration _webConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewer"/> class.
        /// </summary>
        public DocumentViewer() : this(DocumentUltimateWebConfiguration.Current)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewer"/> class that uses a custom configuration.
        /// </summary>
        public DocumentViewer(DocumentUltimateWebConfiguration webConfiguration)
        {
            _webConfiguration = webConfiguration;
            // Only the configuration's InstanceId goes into state. Every handler request resolves
            // the configuration from this id, and fails with "Configuration not found." when it
            // cannot.
            State.WebConfigurationId = webConfiguration.InstanceId;
            SearchOptions = new DocumentViewerSearchOptions();
            PrintOptions = new DocumentViewerPrintOptions();
            ClientEvents = new DocumentViewerClientEvents();
            DocumentOptions = new DocumentOptions();
            AllowedPermissions = DocumentViewerPermissions.All;
            // Defaults are zoom 100 percent, toolbar and side pane shown, and every permission
            // allowed.
            PageZoomLevel = 100;
            ToolbarVisible = true;
            SidePaneVisible = true;
        }

        /// <summary>
        /// Resolved culture name. Null means not yet resolved, so the getter resolves it from
        /// State.DisplayCulture on first read.
        /// </summary>
        private string _displayLanguage;
        /// <summary>
        /// Gets or sets the display language (interface language) of the viewer. This is the language in which
        /// user interface elements such as toolbar and tooltips will show up. 
        /// To make this property functional, an additional NuGet package
        /// called "GleamTech.DocumentUltimate.Cultures" or "GleamTech.DocumentUltimate.AspNet.Views.Cultures" need to be imported into
        /// the web application. Besides, translation texts in various cultures can be also provided via files with extension ".locale"
        /// in the App_Data directory of the web application. 
        /// </summary>
        public string DisplayLanguage
        {
            get
            {
                if (_displayLanguage == null)
                    _displayLanguage = DocumentUltimateWebConfiguration.CultureManager.FindClosestCulture(State.DisplayCulture, false).Name;

                return _displayLanguage;
            }

            set
            {
                // GetCultureInfo throws for a null or unknown culture name, so a bad value fails
                // here and state is left unchanged.
                var culture = CultureInfo.GetCultureInfo(value);

                // State keeps the requested culture name, while _displayLanguage holds the closest
                // culture the CultureManager finds; the two can differ.
                State.DisplayCulture = culture.Name;
                _displayLanguage = DocumentUltimateWebConfiguration.CultureManager.FindClosestCulture(culture, false).Name;
            }
        }

        /// <summary>
        /// Gets or sets the language that will be used to format dates/times in the viewer. If not set, "DisplayLanguage" is used by default.
        /// </summary>
        public string FormatLanguage
        {
            get
            {
                return State.FormatCulture;
            }

            set
            {
                // Normalised through CultureInfo, so an unknown name throws on assignment rather
                // than at render.
                State.FormatCulture = CultureInfo.GetCultureInfo(value).Name;
            }
        }

        /// <summary>
        /// Gets or sets the DocumentViewer actions that are allowed.
        /// </summary>
        public DocumentViewerPermissions AllowedPermissions
        {
            get => State.AllowedPermissions;
            set => State.AllowedPermissions = value;
        }

        /// <summary>
        /// Gets or sets the DocumentViewer actions that are denied.
        /// </summary>
        public DocumentViewerPermissions DeniedPermissions
        {
            get => State.DeniedPermissions;
            set => State.DeniedPermissions = value;
        }

        /// <summary>
        /// Gets or sets the page layout of the document.
        /// </summary>
        public DocumentViewerPageLayoutMode PageLayoutMode { get; set; }

        /// <summary>
        /// Gets or sets the way the document is fit into the view area.
        /// </summary>
        public DocumentViewerPageFitMode PageFitMode { get; set; }

        /// <summary>
        /// Gets or sets page zoom level (percentage).
        /// </summary>
        public int PageZoomLevel { get; set; }

        /// <summary>
        /// Gets or sets the page rotation mode.
        /// </summary>
        public DocumentViewerPageRotationMode PageRotationMode { get; set; }

        /// <summary>
        /// Gets or sets mobile mode of the viewer.
        /// </summary>
        public DocumentViewerMobileMode MobileMode { get; set; }

        private string _loadingMessage;
        /// <summary>
        /// Gets or sets the message to be displayed during loading.
        /// </summary>
        public string LoadingMessage
        {
            get
            {
                return _loadingMessage;
            }

            set
            {
                _loadingMessage = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the toolbar is to be displayed or not.
        /// </summary>
        public bool ToolbarVisible { get; set; }
        /// <summary>
        /// Gets or sets whether the toolbar is located at the bottom of the viewer or to the top.
        /// </summary>
        public bool ToolbarAtBottom { get; set; }

        /// <summary>
        /// Gets or sets whether the side pane, including bookmarks and page thumbnails,
        /// is to be displayed or not.
        /// </summary>
        public bool SidePaneVisible { get; set; }

        /// <summary>
        /// Gets or sets whether the side pane tabs are located at the bottom of the pane
        /// or to the top.
        /// </summary>
        public bool SidePaneTabsAtBottom { get; set; }

        /// <summary>
        /// Gets or sets the document search options.
        /// </summary>
        public DocumentViewerSearchOptions SearchOptions { get; set; }

        private DocumentViewerPrintOptions _printOptions;
        /// <summary>
        /// Gets or sets the document print options.
        /// </summary>
        public DocumentViewerPrintOptions PrintOptions
        {
            get
            {
                return _printOptions;
            }

            set
            {
                _printOptions = value;
            }
        }

        private DocumentViewerClientEvents _clientEvents;
        /// <summary>
        /// Gets or sets the client-side events.
        /// </summary>
        public DocumentViewerClientEvents ClientEvents
        {
            get
            {
                return _clientEvents;
            }

            set
            {
                _clientEvents = value;
            }
        }

        private FileProvider _document;
        /// <summary>
        /// Gets or sets options regarding the document to be displayed.
        /// </summary>
        public FileProvider Document
        {
            get
            {
                return _document;
            }

            set
            {
                _document = value;
            }
        }

        /// <summary>
        /// Gets or sets options regarding the document to be displayed.
        /// </summary>
        public DocumentOptions DocumentOptions { get; set; }

        /// <summary>
        /// Provides the opening body tags.
        /// </summary>
        protected override Tag[] GetBodyTags()
        {
            List<Tag> tags = new List<Tag>();

            // The container div sits inside a scope span, and the base class tags follow it.
            Tag scopeTag = new Tag("span");
            scopeTag.Attributes.Add("class", "dv-scope");
            // Full mode gives the div the dv-controlFull class and no inline size. Otherwise Width
            // and Height are written as given into the inline style.
            if (DisplayMode == DisplayMode.Full)
                scopeTag.InnerHtml = "<div id=\"" + Id + "\" class=\"dv-control dv-controlFull\"></div>";
            else
                scopeTag.InnerHtml = string.Format("<div id=\"{0}\" style=\"width: {1}; height: {2};\" class=\"dv-control\"></div>", Id, Width, Height);
            tags.Add(scopeTag);

            tags.AddRange(base.GetBodyTags());

            return tags.ToArray();
        }

        /// <summary>
        /// Writes the component properties to the specified writer.
        /// </summary>
        protected override void WriteProperties(PropertyWriter propertyWriter)
        {
            base.WriteProperties(propertyWriter);

            //cache document
            JsonMethodExceptionResult exceptionResult = null;
            DocumentCacheInfo cacheInfo = null;
            // Caching failures are not rethrown. They become exceptionResult, and all the other
            // properties are still written.
            try
            {
                if (Document is null)
                    throw new Exception("No document is specified so nothing to display.");

                var cache = _webConfiguration.GetCache();
                cacheInfo = cache.CreateCacheInfo(Document, DocumentOptions);
                // The document provider is disposed only on this path, after its cache info has
                // been saved.
                cache.SaveCacheInfo(cacheInfo);
                (Document as IDisposable)?.Dispose();
            }
            catch (Exception ex)
            {
                exceptionResult =
                    new JsonMethodExceptionResult(new DocumentViewerException(ex), State.DebugMode);
            }

            propertyWriter.Write("path", ResourceManager.GetBaseUrl(DocumentUltimateWebConfiguration.AssemblyResourceStore, "WebViewer"));
            ForwardSlashPath handlerUrl = HandlerRouter.GetUrl<DocumentViewerHandler>();
            propertyWriter.Write("handlerUrl", (string)handlerUrl);

            // Present only when caching threw.
            if (exceptionResult != null)
                propertyWriter.WriteObject("exceptionResult", exceptionResult);

            // This key comes back to the handler methods as cacheInfoKey, where FileCacheKey.Parse
            // reads it.
            if (cacheInfo != null)
                propertyWriter.Write("cacheInfoKey", cacheInfo.CacheInfoKey.ToString());

            // Written only when encryption is off, so whenever this property is present its value
            // is false.
            if (!_webConfiguration.CacheEncryptionEnabled)
                propertyWriter.Write("encryptionEnabled", _webConfiguration.CacheEncryptionEnabled);

            propertyWriter.Write("language", DisplayLanguage);
            // The URL is built for the current language, and then that value is swapped for the
            // placeholder __lng__; for example "display=fr" becomes "display=__lng__".
            propertyWriter.Write("languageUrl", ResourceManager.GetUrl(
                DocumentUltimateWebConfiguration.LocalizationBundle,
                new Dictionary<string, string> { { "display", DisplayLanguage } }).Replace("display=" + DisplayLanguage, "display=__lng__"));
            // Allowed minus denied, so a flag set in both counts as denied.
            propertyWriter.Write("permissions", State.EffectivePermissions);

            propertyWriter.Write("fitMode", PageFitMode.ToString());
            propertyWriter.Write("layoutMode", PageLayoutMode.ToString());
            propertyWriter.Write("zoomLevel", PageZoomLevel);
            // Only a bool is sent: true for CurrentPage, false for every other rotation mode.
            propertyWriter.Write("singlePageRotation", (PageRotationMode == DocumentViewerPageRotationMode.CurrentPage));

            propertyWriter.Write("mobileMode", MobileMode.ToString());

            // Null, empty or whitespace-only values are left out rather than sent as blanks.
            if (!String.IsNullOrWhiteSpace(DocumentOptions.DownloadUrl))
                propertyWriter.Write("downloadUrl", DocumentOptions.DownloadUrl);

            if (!String.IsNullOrWhiteSpace(LoadingMessage))
                propertyWriter.Write("loadingMessage", LoadingMessage);

            propertyWriter.Write("showToolbar", ToolbarVisible);
            propertyWriter.Write("toolbarAtBottom", ToolbarAtBottom);

            propertyWriter.Write("showSidePane", SidePaneVisible);
            propertyWriter.Write("sidePaneTabsAtBottom", SidePaneTabsAtBottom);

            propertyWriter.WriteObject("searchOptions", SearchOptions);
            propertyWriter.WriteObject("printOptions", PrintOptions);
            // Only ClientEvents passes through TrimStringProperties; the search and print options
            // are written as they are.
            propertyWriter.WriteObject("clientEvents", ClientEvents.TrimStringProperties());
        }

        /// <summary>
        /// Provides the opening meta tags.
        /// </summary>
        protected override MetaTag[] GetMetaTags()
        {
            // This component adds no meta tags.
            return new MetaTag[0];
        }

        /// <summary>
        /// Provides the opening CSS file tags.
        /// </summary>
        protected override CssFileTag[] GetCssFileTags()
        {
            return new[]
                       {
                           new CssFileTag(
                               ResourceManager.GetUrl(DocumentUltimateWebConfiguration.CssBundle))
                       };
        }

        /// <summary>
        /// Provides the opening JavaScript file tags.
        /// </summary>
        protected override JsFileTag[] GetJsFileTags()
        {
            return new[]
                       {
                           new JsFileTag(
                               ResourceManager.GetUrl(DocumentUltimateWebConfiguration.JsBundle))
                       };
        }
    }
}
