/*
 * Shows the details of one logged event in a read-only dialog. PageLoad reads eventId and groupId
 * from the query string and refuses callers who are not allowed to see that event. On the first
 * request only, it copies the event's type, date, time, user and description into the form
 * controls. PagePreRender then adds the shared page stylesheet and common script.
 */
using System;
using System.Web.UI;
using GleamTech.AspNet;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista.Web
{
    public class EventDialogPage : DialogPage
    {
        private int _eventId;
        private int _groupId;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label LabelType;
        protected System.Web.UI.WebControls.Label LabelDate;
        protected System.Web.UI.WebControls.Label LabelUser;
        protected System.Web.UI.WebControls.Label LabelTime;
        protected System.Web.UI.WebControls.TextBox TextBoxDescription;
        protected System.Web.UI.WebControls.Button Button1;

        protected override void PageLoad(object sender, System.EventArgs e)
        {
            // A missing or empty value becomes 0, but a non-numeric value makes int.Parse throw.
            _eventId = string.IsNullOrEmpty(this.Request.QueryString["eventId"]) ? 0 : int.Parse(this.Request.QueryString["eventId"]);
            _groupId = string.IsNullOrEmpty(this.Request.QueryString["groupId"]) ? 0 : int.Parse(this.Request.QueryString["groupId"]);
            if (!this.User.IsInRole("Administrator"))
            {
                // A non-administrator passes only when all four checks hold: the GroupManager
                // role, membership in the group, the manager flag for that group, and the data
                // layer confirming the event belongs to the group (it is given the current user id
                // and the administrators group id).
                if ((!this.User.IsInRole("GroupManager")) || (!this.User.Groups.ContainsKey(_groupId) || !this.User.Groups[_groupId].IsManager || !ApplicationContext.DataContext.EventOfGroupExists(_eventId, _groupId, this.User.ModelId, ApplicationContext.Settings.AdministratorsGroupId)))
                {
                    this.Response.Write(Language.GetEntry("555"));
                    // Ending the response stops the page here, so the event data is never loaded
                    // for a refused caller.
                    this.Response.End();
                }
            }

            if (!this.Page.IsPostBack)
            {
                this.Button1.Text = Language.GetEntry("551");

                EventModel eventModel = ApplicationContext.DataContext.GetEvent(_eventId);
                // An unknown event id leaves every field empty, with no error shown.
                if (eventModel != null)
                {
                    // The stored numeric type is cast to EventTypes and its member name builds the
                    // localization key, so a member named X looks up "FileVista.Event.X".
                    string eventType = ((EventTypes)eventModel.Type).ToString();
                    this.LabelType.Text = Language.GetEntry("FileVista.Event." + eventType);
                    // "d" gives the short date and "T" gives the long time, both in the current
                    // culture.
                    this.LabelDate.Text = eventModel.DateTime.ToString("d");
                    this.LabelTime.Text = eventModel.DateTime.ToString("T");
                    this.LabelUser.Text = eventModel.User;
                    this.TextBoxDescription.Text = eventModel.Description;
                }
            }
        }

        protected override void PagePreRender(object sender, System.EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"));
            IncludeJsFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js"));
        }
    }
}
