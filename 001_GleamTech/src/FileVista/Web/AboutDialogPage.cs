/*
 * Fills an about dialog with product, build, database, licence and host environment details when
 * the page loads, then adds its stylesheet and script during pre-render. All values come from
 * static assembly configuration, application settings and environment helpers.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using GleamTech.AspNet;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.FileVista.Web
{
    public class AboutDialogPage : DialogPage
    {
        protected string LogoUrl;

        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected Label Product;
        protected Label Version;
        protected Label Copyright;
        protected Literal ProductUrl;
        protected Label BuildDate;
        protected Label DatabaseVersion;
        protected Label DatabaseTargetVersion;
        protected Label LicenseVersion;
        protected Label MachineName;
        protected Label OperatingSystem;
        protected Label RuntimeIdentifier;
        protected Label ProcessMemory;
        protected Label Framework;
        protected Label WebFramework;
        protected Label CurrentIdentity;
        protected Button ButtonOK;

        protected override void PageLoad(object sender, EventArgs e)
        {
            this.Product.Text = FileVistaConfiguration.AssemblyInfo.Product;
            this.Version.Text = FileVistaConfiguration.AssemblyInfo.FileVersion.ToString();
            this.Copyright.Text = FileVistaConfiguration.AssemblyInfo.Copyright;
            // A Literal renders its text as markup, so the anchor shows as a link. The same URL
            // fills both the href and the visible text through the repeated {0}.
            this.ProductUrl.Text = string.Format("<a href=\"{0}\" target=\"_blank\">{0}</a>", FileVistaConfiguration.AssemblyInfo.ProductUrl);

            this.LogoUrl = ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Images\filevista128.png");

            // Falls back to the last-modified time when no build date is set. It formats with "R",
            // the RFC 1123 pattern, which does not depend on culture.
            this.BuildDate.Text = (FileVistaConfiguration.AssemblyInfo.BuildDateUtc ?? 
                FileVistaConfiguration.AssemblyInfo.LastModifiedTimeUtc).ToString("R"); 

            // When the stored schema version is null, the label keeps whatever text it already
            // had.
            if (ApplicationContext.Settings.DbSchemaVersion != null)
            {
                this.DatabaseVersion.Text = ApplicationContext.Settings.DbSchemaVersion.ToString();
            }

            // The != comparison treats two nulls as equal. The hint appears whenever the stored
            // and expected versions differ, including when only one of them is null.
            if (ApplicationContext.Settings.DbSchemaVersion != FileVistaConfiguration.AssemblyInfo.DbSchemaVersion)
            {
                DatabaseTargetVersion.Visible = true;
                DatabaseTargetVersion.Text = string.Format(" (Should be {0})", FileVistaConfiguration.AssemblyInfo.DbSchemaVersion);
            }

            this.LicenseVersion.Text = FileVistaConfiguration.AssemblyInfo.LicenseVersion.ToString();

            this.MachineName.Text = Environment.MachineName;
            this.OperatingSystem.Text = EnvironmentEx.OperatingSystem;
            this.RuntimeIdentifier.Text = EnvironmentEx.RuntimeIdentifier;
            this.ProcessMemory.Text = EnvironmentEx.ProcessMemory;
            this.Framework.Text = EnvironmentEx.Framework;
            this.WebFramework.Text = EnvironmentEx.WebFramework;
            this.CurrentIdentity.Text = EnvironmentEx.CurrentIdentity;

            // The button caption is looked up in the current language by entry key.
            this.ButtonOK.Text = Language.GetEntry("551");
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {    
            // Resource URLs come from the assembly resource store at pre-render, after PageLoad
            // has already run.
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"), false);

            IncludeJsFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js"), false, false);
        }
    }
}
