/*
 * Builds the event-log filter dialog, which has a user box, a from/to date range and event-type
 * choices. The static constructor builds one combined script bundle per app domain, and
 * PagePreRender links that bundle with the page stylesheet. PageLoad lets through only
 * administrators and group managers and sets button texts and default dates on the first request.
 * On every request it rebuilds JSON for the event sets and event types, together with dictionaries
 * that map each enum name to its localized label.
 */
using System;
using System.Web.UI;
using System.Collections.Generic;
using GleamTech.AspNet;

namespace GleamTech.FileVista.Web
{
    public class EventFilterDialogPage : DialogPage
    {
        /// <summary>
        /// The bundle is shared by all requests and is assigned once in the static constructor.
        /// </summary>
        internal static ResourceBundle _scriptBundle;

        protected string EventSetsJsonObject;
        protected string EventsJsonObject;
        protected Dictionary<string, string> EventSetNames;
        protected Dictionary<string, string> EventNames;
        protected int SelectedEventTypes;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.TextBox TextBoxUser;
        protected System.Web.UI.WebControls.TextBox TextBoxFromDate;
        protected System.Web.UI.WebControls.TextBox TextBoxToDate;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button2;

        /// <summary>
        /// Runs once before the type is first used, so every request reuses the same bundle holding
        /// these four scripts.
        /// </summary>
        static EventFilterDialogPage()
        {
            ResourceBundle bundle = new ResourceBundle(FileVistaConfiguration.ResManager("eventfilterdialog-combined.js"));
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Util.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\EventPanel.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\EventFilterDialog.js", null);
            _scriptBundle = bundle;
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            if (!this.User.IsInRole("Administrator") && !this.User.IsInRole("GroupManager"))
            {
                this.Response.Write(Language.GetEntry("555"));
                this.Response.End();
            }

            if (!this.Page.IsPostBack)
            {
                this.Button1.Text = Language.GetEntry("551");
                this.Button2.Text = Language.GetEntry("552");

                // The default range runs from today to tomorrow; on a day whose short date is 3/5,
                // the boxes show 3/5 and 3/6.
                DateTime now = DateTime.Now;
                this.TextBoxFromDate.Text = now.ToString("d");
                this.TextBoxToDate.Text = now.AddDays(1).ToString("d");
            }

            // These are rebuilt on postbacks too, because plain fields are not kept between
            // requests. Starting with a new dictionary each time means Add never meets a key from
            // an earlier request.
            EventSetNames = new Dictionary<string, string>(); ;
            // The callback runs once per enum member, and each member name maps to the entry
            // "FileVista.EventSet." plus that name. A duplicate name would make Add throw.
            EventSetsJsonObject = EnumUtil.Serialize<EventSetTypes>(
                (enumName, enumValue) =>
                {
                    this.EventSetNames.Add(enumName, Language.GetEntry("FileVista.EventSet." + enumName));
                }, false
            );
    
            EventNames = new Dictionary<string, string>(); ;
            EventsJsonObject = EnumUtil.Serialize<EventTypes>(
                (enumName, enumValue) =>
                {
                    this.EventNames.Add(enumName, Language.GetEntry("FileVista.Event." + enumName));
                }, false
            );

            // This is the initial event-type selection value handed to the page, and it is reset
            // on every request.
            SelectedEventTypes = 32767;
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"));
            IncludeJsFile(ResourceManager.GetUrl(_scriptBundle));
        }
    }
}
