/*
 * Builds the asset list for an administration panel component. A static constructor assembles one
 * style bundle and one script bundle, each started from a ResManager path and filled from two
 * assembly resource stores, and every instance shares them. Each instance reports the style bundle
 * as a single CSS tag, the script bundle as one JS tag, and a localization script whose URL
 * carries that instance's display and format languages. No meta tags are contributed, and the
 * constructor names the client-side class through ExtClass.
 */
#region Imports

using System.Collections.Generic;
using System.Text;
using GleamTech.AspNet.UI;
using GleamTech.AspNet;

#endregion

namespace GleamTech.FileVista
{
    public class AdministrationPanel : Component
    {
        #region Properties

        private string _displayLanguage;
        /// <summary>
        /// Sent as the "display" parameter of the localization script URL built in GetJsFileTags.
        /// </summary>
        public  string  DisplayLanguage 
        { 
            get { return _displayLanguage; }
            set { _displayLanguage = value; }
        }
    
        private string _formatLanguage;
        /// <summary>
        /// Sent as the "format" parameter of the same localization script URL.
        /// </summary>
        public  string  FormatLanguage 
        { 
            get { return _formatLanguage; }
            set { _formatLanguage = value; }
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Static and readonly, so it is assigned once in the static constructor and the same
        /// bundle serves every panel instance.
        /// </summary>
        internal static readonly ResourceBundle _styleResources;

        internal static readonly ResourceBundle _scriptResources;

        /// <summary>
        /// Runs once, before the type is first used, so the bundle contents are fixed before any
        /// instance reports its tags; languages cannot vary them.
        /// </summary>
        static AdministrationPanel()
        {
            // The stylesheets from the FileUltimate store are added first, and the one from this
            // assembly's own store is added last.
            var styleResources = new ResourceBundle(FileVistaConfiguration.ResManager("css/administrationpanel.css"));
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Common.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Icons.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Panel.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Form.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Toolbar.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Ribbon.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\NavigationBar.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Tree.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Grid.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\DataView.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\DragSelector.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\StatusBar.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Window.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\Menu.css");
            styleResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore, @"Css\ExplorerViewIcons.css");
            styleResources.Add(FileVistaConfiguration.AssemblyResourceStore,             @"Css\AdministrationPanelIcons.css");
            _styleResources = styleResources;

            // As with the styles, the script bundle takes the FileUltimate scripts first and this
            // assembly's AdministrationPanel.js last.
            var scriptResources = new ResourceBundle(FileVistaConfiguration.ResManager("js/administrationpanel.js"));
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Library\blazy.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\BusyManager.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\MessageBox.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\Ribbon.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\Breadcrumb.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\SearchField.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\DragSelector.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\StatusBar.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\MultiView.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\MultiViewStatusBar.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\ReferrerIframe.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\DragDrop.js");
            scriptResources.Add(FileVistaConfiguration.FileUltimateAssemblyResourceStore,           @"Js\ExplorerView.js");
            scriptResources.Add(FileVistaConfiguration.AssemblyResourceStore,                       @"Js\AdministrationPanel.js");
            _scriptResources = scriptResources;
        }

        #endregion

        public AdministrationPanel()
        {
            UsesExt     = true;
            ExtClass    = "GleamTech.FileVista.AdministrationPanel";
        }

        #region Protected Override Members

        /// <summary>
        /// The empty array means the panel adds no meta tags to the page.
        /// </summary>
        protected override MetaTag[] GetMetaTags()
        {
            return new MetaTag[0];
        }

        /// <summary>
        /// The whole style bundle becomes one tag with one URL; the null argument passes no
        /// parameters, so this URL is the same for every instance.
        /// </summary>
        protected override CssFileTag[] GetCssFileTags()
        {
            return new CssFileTag[] 
            {
                new CssFileTag(
                    ResourceManager.GetUrl(_styleResources, null)
                )
            };
        }

        /// <summary>
        /// Returns two tags in order: the shared script bundle, then the localization bundle. Only
        /// the localization tag is given UTF8 encoding. With DisplayLanguage "de" and
        /// FormatLanguage "fr", its parameters are display=de and format=fr.
        /// </summary>
        protected override JsFileTag[] GetJsFileTags()
        {
            return new JsFileTag[] 
            {
                new JsFileTag(
                    ResourceManager.GetUrl(_scriptResources, null), null
                ),
                new JsFileTag(
                    ResourceManager.GetUrl(FileVistaConfiguration.FileUltimateLocalizationBundle, new Dictionary<string,string>()
                    {
                        { "display",    DisplayLanguage },
                        { "format",     FormatLanguage }
                    }),
                    Encoding.UTF8
                )
            };
        }

        #endregion
    }
}
