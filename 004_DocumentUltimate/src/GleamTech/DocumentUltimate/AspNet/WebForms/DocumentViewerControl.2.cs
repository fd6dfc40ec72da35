/*
 * Exposes the DocumentViewer component as an ASP.NET Web Forms server control, so its settings can
 * be set through page markup. It has no settings of its own: every property reads and writes the
 * wrapped Component, so a value set on the control and on the viewer is the same value. Nested
 * markup elements map to the collection and ClientEvents properties through the ParseChildren and
 * PersistenceMode attributes. At design time, DocumentViewerDesigner shows a fixed preview image
 * instead of a live viewer.
 */
#pragma warning disable 1591

using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using GleamTech.AspNet.WebForms;
using GleamTech.ComponentModel;
using GleamTech.DocumentUltimate.AspNet.UI;
using GleamTech.FileSystems;
using System.Web.UI;
using PersistChildrenAttribute = System.Web.UI.PersistChildrenAttribute;

namespace GleamTech.DocumentUltimate.AspNet.WebForms
{
    /// <summary>
    /// ChildrenAsProperties makes nested elements set properties, and inner content without a
    /// property element goes to Watermarks. PersistChildren(false) keeps that content from being
    /// treated as child controls.
    /// </summary>
    [ToolboxData("<{0}:DocumentViewerControl runat=\"server\"></{0}:DocumentViewerControl>")]
    [ParseChildren(ChildrenAsProperties = true, DefaultProperty = "Watermarks")]
    [PersistChildrenAttribute(false)]
    [Designer(typeof(DocumentViewerDesigner))]
    public sealed class DocumentViewerControl : StatefulComponentControl<DocumentViewer>
    {
        /// <summary>
        /// Wraps a viewer built elsewhere; the other two constructors create a new one.
        /// </summary>
        public DocumentViewerControl(DocumentViewer documentViewer) : base(documentViewer)
        {
        }

        /// <summary>
        /// The new viewer uses DocumentUltimateWebConfiguration.Current through DocumentViewer's
        /// default constructor.
        /// </summary>
        public DocumentViewerControl() : this(new DocumentViewer())
        {
        }

        public DocumentViewerControl(DocumentUltimateWebConfiguration webConfiguration)
            : this(new DocumentViewer(webConfiguration))
        {
        }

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

        public FitMode FitMode
        {
            get { return Component.FitMode; }
            set { Component.FitMode = value; }
        }

        public LayoutMode LayoutMode
        {
            get { return Component.LayoutMode; }
            set { Component.LayoutMode = value; }
        }

        public int ZoomLevel
        {
            get { return Component.ZoomLevel; }
            set { Component.ZoomLevel = value; }
        }

        public MobileMode MobileMode
        {
            get { return Component.MobileMode; }
            set { Component.MobileMode = value; }
        }

        public string DownloadUrl
        {
            get { return Component.DownloadUrl; }
            set { Component.DownloadUrl = value; }
        }

        public string DownloadFileName
        {
            get { return Component.DownloadFileName; }
            set { Component.DownloadFileName = value; }
        }

        public bool ToolbarVisible
        {
            get { return Component.ToolbarVisible; }
            set { Component.ToolbarVisible = value; }
        }

        public bool SidePaneVisible
        {
            get { return Component.SidePaneVisible; }
            set { Component.SidePaneVisible = value; }
        }

        /// <summary>
        /// The value goes through DocumentViewer's setter, which normalizes the culture name and
        /// throws for names it cannot resolve.
        /// </summary>
        public string Language
        {
            get { return Component.Language; }
            set { Component.Language = value; }
        }

        public string LoadingMessage
        {
            get { return Component.LoadingMessage; }
            set { Component.LoadingMessage = value; }
        }

        /// <summary>
        /// The setter replaces the viewer's options object as a whole rather than copying its
        /// values.
        /// </summary>
        public SearchOptions SearchOptions
        {
            get
            {
                return Component.SearchOptions;
            }
            set
            {
                Component.SearchOptions = value;
            }
        }

        public PrintOptions PrintOptions
        {
            get
            {
                return Component.PrintOptions;
            }
            set
            {
                Component.PrintOptions = value;
            }
        }

        public bool SinglePageRotationEnabled
        {
            get { return Component.SinglePageRotationEnabled; }
            set { Component.SinglePageRotationEnabled = value; }
        }

        /// <summary>
        /// The collection is getter-only, so items parsed from the nested element are added to the
        /// viewer's own collection.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public Collection<Watermark> Watermarks
        {
            get { return Component.Watermarks; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public Collection<InputOptions> InputOptions
        {
            get { return Component.InputOptions; }
        }

        public string Document
        {
            get { return Component.Document; }
            set { Component.Document = value; }
        }

        public DocumentFormat DocumentFormat
        {
            get { return Component.DocumentFormat; }
            set { Component.DocumentFormat = value; }
        }

        public Location DocumentLocation
        {
            get { return Component.DocumentLocation; }
            set { Component.DocumentLocation = value; }
        }

        /// <summary>
        /// The TypeConverter attribute converts the markup string value into a Type.
        /// </summary>
        [TypeConverter(typeof(TypeNameTypeConverter))]
        public Type DocumentHandlerType
        {
            get { return Component.DocumentHandlerType; }
            set { Component.DocumentHandlerType = value; }
        }

        public DocumentHandlerParameters DocumentHandlerParameters
        {
            get { return Component.DocumentHandlerParameters; }
            set { Component.DocumentHandlerParameters = value; }
        }

        public DocumentSource DocumentSource
        {
            get { return Component.DocumentSource; }
            set { Component.DocumentSource = value; }
        }

        public string Password
        {
            get { return Component.Password; }
            set { Component.Password = value; }
        }

        public bool HighQualityEnabled
        {
            get { return Component.HighQualityEnabled; }
            set { Component.HighQualityEnabled = value; }
        }

        /// <summary>
        /// As an inner property, the event strings can be written as attributes of a nested element
        /// instead of on the control tag.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DocumentViewerClientEvents ClientEvents
        {
            get { return Component.ClientEvents; }
            set { Component.ClientEvents = value; }
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Local
    internal class DocumentViewerDesigner : ControlPreviewDesigner
    {
        /// <summary>
        /// Design time shows an 800 by 600 preview image loaded from the assembly's resource store.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            return GetPreviewImageHtml(DocumentUltimateWebConfiguration.AssemblyResourceStore.GetResourceName(@"Images\DocumentViewerDesigner.png"), 800, 600);
        }
    }
}
