/*
 * Serves the event filter dialog, which only users in the admin or report role may open. On the
 * first request it fills the button and checkbox labels from the language strings, and it sets a
 * default date range that starts today and ends tomorrow. Before rendering it adds the shared
 * stylesheet and a bundled script made of the page, dialog and event filter scripts. The first
 * request that finds no such bundle registered builds and registers it.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Web.Configuration;
using GleamTech.Web.UI;
using GleamTech.Web;

namespace GleamTech.FileVista
{
    public class EventFilterDialogPage : DialogPage
    {
        protected HtmlForm form1;

        /// <summary>
        /// CheckBox0 carries the ALL label and CheckBox1 to CheckBox13 carry the individual event
        /// kinds; PageLoad sets these labels.
        /// </summary>
        protected CheckBox CheckBox0;

        protected CheckBox CheckBox1;

        protected CheckBox CheckBox2;

        protected CheckBox CheckBox3;

        protected CheckBox CheckBox4;

        protected CheckBox CheckBox5;

        protected CheckBox CheckBox6;

        protected CheckBox CheckBox7;

        protected CheckBox CheckBox8;

        protected CheckBox CheckBox9;

        protected CheckBox CheckBox10;

        protected CheckBox CheckBox11;

        protected CheckBox CheckBox12;

        protected CheckBox CheckBox13;

        protected TextBox TextBoxUser;

        protected TextBox TextBoxFromDate;

        protected TextBox TextBoxToDate;

        protected Button Button1;

        protected Button Button2;


        protected override void PageLoad(object sender, EventArgs e)
        {
            // A caller in neither role gets a localized message and the response ends at this
            // point, so the rest of the setup does not run for them.
            if (!this.User.IsInRole(ApplicationManager.AdminSecurityRole) &&
                !this.User.IsInRole(ApplicationManager.ReportSecurityRole))
            {
                Response.Write(Language.GetString("firsttimeinit:Youarenotauthirizetousethismodule"));
                Response.End();
            }


            // Labels and default dates are set only on the first request. On postbacks the values
            // the user typed are kept instead of being reset.
            if (!this.Page.IsPostBack)
            {
                Button1.Text = Language.GetString("generic:Save");
                Button2.Text = Language.GetString("generic:Close");
                CheckBox0.Text = Language.GetString("eventviewer:ALL");
                CheckBox1.Text = Language.GetString("eventviewer:Creation");
                CheckBox2.Text = Language.GetString("eventviewer:Deletion");
                CheckBox3.Text = Language.GetString("eventviewer:Modify");
                CheckBox4.Text = Language.GetString("eventviewer:View");
                CheckBox5.Text = Language.GetString("eventviewer:Upload");
                CheckBox6.Text = Language.GetString("eventviewer:Download");
                CheckBox7.Text = Language.GetString("eventviewer:Move");
                CheckBox8.Text = Language.GetString("eventviewer:Copy");
                CheckBox9.Text = Language.GetString("eventviewer:Rename");
                CheckBox10.Text = Language.GetString("eventviewer:Extract");
                CheckBox11.Text = Language.GetString("eventviewer:Input");
                CheckBox12.Text = Language.GetString("eventviewer:Printing");
                CheckBox13.Text = Language.GetString("eventviewer:Error");
                // The dates come from server local time and use a day/month/year pattern. The To
                // date is always one day after the From date, so the default range covers the
                // whole of today.
                DateTime now = DateTime.Now;
                TextBoxFromDate.Text = now.ToString("dd/MM/yyyy");
                TextBoxToDate.Text = now.AddDays(1).ToString("dd/MM/yyyy");

            }
        }

        protected override void PagePreRender(object sender, EventArgs e) 
        {
            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.ResourceCategory, "default.css"));

            // The composite resource is registered under a shared path. A bundle registered by an
            // earlier request is reused here, and the four scripts are added only when none exists
            // yet.
            string scriptFilePath = ApplicationManager.RegisterCompositeResource("EventFilter");
            CompositeResource cr = ResourceHandler.GetCompositeResource(scriptFilePath);
            if (cr == null)
            {
                CompositeResource res = new CompositeResource(scriptFilePath);
                res.AddResource(FileManager.ResourceCategory, "page.js");
                res.AddResource(ApplicationManager.ResourceCategory, "dialog.js");
                res.AddResource(ApplicationManager.ResourceCategory, "eventfilter.js");
                ResourceHandler.RegisterCompositeResource(res);
            }
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(scriptFilePath));
        }
    }
}
