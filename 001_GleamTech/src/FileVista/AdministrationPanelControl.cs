/*
 * Wraps an AdministrationPanel as a Web Forms control. The constructor creates a fresh panel for
 * the base class, and both language properties read and write straight through to it, so values
 * set on the control feed the panel's localization script URL.
 */
#region Imports

using GleamTech.AspNet.UI;
using GleamTech.AspNet.WebForms;

#endregion

namespace GleamTech.FileVista
{
    public class AdministrationPanelControl : ComponentControl<AdministrationPanel>
    {
        public AdministrationPanelControl()
            : base(new AdministrationPanel())
        { }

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
    }
}
