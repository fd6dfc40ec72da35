/*
 * Exposes DocumentViewer as an ASP.NET Web Forms server control. Every property reads and writes
 * the matching property of the wrapped Component, so the control holds no viewer state of its own.
 * Page markup sets simple values as attributes and the options objects as inner elements, and the
 * Web Forms designer shows a preview through DocumentViewerDesigner.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;
using GleamTech.AspNet.WebForms;
using GleamTech.DocumentUltimate.AspNet.UI;
using GleamTech.FileProviders;

namespace GleamTech.DocumentUltimate.AspNet.WebForms
{
    /// <summary>
    /// ToolboxData is the markup inserted when the control is dropped from the toolbox, with {0}
    /// replaced by the tag prefix. ParseChildren with ChildrenAsProperties makes inner elements map
    /// to properties instead of child controls, and PersistChildren(false) keeps the designer from
    /// writing them back as child controls.
    /// </summary>
    [ToolboxData("<{0}:DocumentViewerControl runat=\"server\"></{0}:DocumentViewerControl>")]
    [ParseChildren(ChildrenAsProperties = true)]
    [PersistChildren(false)]
    [Designer(typeof(DocumentViewerDesigner))]
    public sealed class DocumentViewerControl : StatefulComponentControl<DocumentViewer>
    {
        /// <summary>
        /// Wraps an existing viewer; all later property access goes to it.
        /// </summary>
        public DocumentViewerControl(DocumentViewer documentViewer)
            : base(documentViewer)
        {
        }

        /// <summary>
        /// Creates a viewer with its default configuration.
        /// </summary>
        public DocumentViewerControl()
            : this(new DocumentViewer())
        {
        }

        /// <summary>
        /// Creates a viewer from the given web configuration, for a page that does not use the
        /// default one.
        /// </summary>
        public DocumentViewerControl(DocumentUltimateWebConfiguration webConfiguration)
            : this(new DocumentViewer(webConfiguration))
        {
        }

        #region Properties

        /// <summary>
        /// Passed straight to the viewer; the control keeps no copy.
        /// </summary>
        public string DisplayLanguage
        {
            get { return Component.DisplayLanguage; }
            set { Component.DisplayLanguage = value; }
        }

        public string FormatLanguage
        {
            get { return Component.FormatLanguage; }
            set { Component.FormatLanguage = value; }
        }

        #region Fit - Zoom - Rotate

        /// <summary>
        /// Allowed and denied permissions are both forwarded as they are; the control does not
        /// combine them.
        /// </summary>
        public DocumentViewerPermissions AllowedPermissions
        {
            get { return Component.AllowedPermissions; }
            set { Component.AllowedPermissions = value; }
        }

        public DocumentViewerPermissions DeniedPermissions
        {
            get { return Component.DeniedPermissions; }
            set { Component.DeniedPermissions = value; }
        }

        public DocumentViewerPageLayoutMode PageLayoutMode
        {
            get { return Component.PageLayoutMode; }
            set { Component.PageLayoutMode = value; }
        }

        public DocumentViewerPageFitMode PageFitMode
        {
            get { return Component.PageFitMode; }
            set { Component.PageFitMode = value; }
        }

        public int PageZoomLevel
        {
            get { return Component.PageZoomLevel; }
            set { Component.PageZoomLevel = value; }
        }

        public DocumentViewerPageRotationMode PageRotationMode
        {
            get { return Component.PageRotationMode; }
            set { Component.PageRotationMode = value; }
        }

        #endregion

        #region UserInterface

        public DocumentViewerMobileMode MobileMode
        {
            get { return Component.MobileMode; }
            set { Component.MobileMode = value; }
        }

        public string LoadingMessage
        {
            get { return Component.LoadingMessage; }
            set { Component.LoadingMessage = value; }
        }

        public bool ToolbarVisible
        {
            get { return Component.ToolbarVisible; }
            set { Component.ToolbarVisible = value; }
        }

        public bool ToolbarAtBottom
        {
            get { return Component.ToolbarAtBottom; }
            set { Component.ToolbarAtBottom = value; }
        }

        public bool SidePaneVisible
        {
            get { return Component.SidePaneVisible; }
            set { Component.SidePaneVisible = value; }
        }

        public bool SidePaneTabsAtBottom
        {
            get { return Component.SidePaneTabsAtBottom; }
            set { Component.SidePaneTabsAtBottom = value; }
        }

        /// <summary>
        /// Written as an inner element in markup because of PersistenceMode.InnerProperty, as with
        /// the two options properties below.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DocumentViewerSearchOptions SearchOptions
        {
            get { return Component.SearchOptions; }
            set { Component.SearchOptions = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DocumentViewerPrintOptions PrintOptions
        {
            get { return Component.PrintOptions; }
            set { Component.PrintOptions = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DocumentViewerClientEvents ClientEvents
        {
            get { return Component.ClientEvents; }
            set { Component.ClientEvents = value; }
        }

        #endregion

        #region Document

        /// <summary>
        /// The file provider of the document to show, forwarded to the viewer.
        /// </summary>
        public FileProvider Document
        {
            get { return Component.Document; }
            set { Component.Document = value; }
        }

        /// <summary>
        /// Uses the UI DocumentOptions type, so its watermark, attachment and input option
        /// collections can also be written as nested elements.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DocumentOptions DocumentOptions
        {
            get { return Component.DocumentOptions; }
            set { Component.DocumentOptions = value; }
        }

        #endregion

        #endregion //Properties
    }
}
