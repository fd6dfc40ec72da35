/*
 * Shows one event's type, date, time, user and description in a dialog, after checking that the
 * caller may see that event. PageLoad reads the event and group ids from the query string,
 * enforces access, and on the first load fills the labels from the row returned by the SelectEvent
 * statement. PagePreRender adds the stylesheet and common script the dialog needs.
 */
using System;
using GleamTech.AspNet.UI;
using GleamTech.Web;
using System.Data;
using System.Data.Common;

namespace GleamTech.FileVista
{
	public class EventDialogPage : DialogPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Label LabelType;
		protected System.Web.UI.WebControls.Label LabelDate;
		protected System.Web.UI.WebControls.Label LabelUser;
		protected System.Web.UI.WebControls.Label LabelTime;
		protected System.Web.UI.WebControls.TextBox TextBoxDescription;
		protected System.Web.UI.WebControls.Button Button1;

		/// <summary>
		/// Both ids stay 0 when the query string omits them, and a non-numeric value makes
		/// int.Parse throw.
		/// </summary>
		int EventID = 0;
		int FolderOrGroupID = 0;


        public EventDialogPage():base()
		{
		}

		protected override void PageLoad(object sender, EventArgs e)
		{
			this.EventID = string.IsNullOrEmpty(Request.QueryString["eventid"])? 0 : int.Parse(Request.QueryString["eventid"]);
			this.FolderOrGroupID = string.IsNullOrEmpty(Request.QueryString["folderorgroupid"]) ? 0 : int.Parse(Request.QueryString["folderorgroupid"]);

			// A non-administrator passes only if they are in Users, belong to the group, are its
			// manager, and the event exists for that group and user. Otherwise the refusal text is
			// written and the response ends.
			if (!User.IsInRole(RoleNames.Administrators) &&
				(!User.IsInRole(RoleNames.Users) || 
				!User.Groups.ContainsKey(this.FolderOrGroupID) ||
				!User.Groups[this.FolderOrGroupID].IsManager ||
				!ApplicationManager.DataManager.EventOfGroupExists(this.EventID, this.FolderOrGroupID, User.ID)))
			{
				Response.Write(Language.GetString(MessageTexts.FileVistaMessageAdminR));
				Response.End();
			}

			if (!Page.IsPostBack)
			{
				Button1.Text = Language.GetString(MessageTexts.CommonButtonOK);

				var parameter1 = ApplicationManager.DataManager.CreateParameter();
                parameter1.ParameterName = Parameters.EVENTID;
				parameter1.DbType = DbType.Int32;
				parameter1.Value = this.EventID;

				var resultsReader1 = ApplicationManager.DataManager.ExecuteSelect(DataManager.SqlStatements.SelectEvent, parameter1);

				using(var eventReader = resultsReader1)
				{
					if (eventReader.Read())
					{
						// Column 0 is turned into a language string key by adding 620, so type 1
						// gives "621". Type 13 would give 633 and is remapped to 691 instead.
						int textIndex = 620 + eventReader.GetInt32(0);
						if (textIndex == 633)
							textIndex = 691;

						LabelType.Text = Language.GetString(textIndex.ToString());
						DateTime eventDateTime = eventReader.GetDateTime(1);
                        LabelDate.Text = eventDateTime.ToString(Parameters.DATEFORMAT);
                        LabelTime.Text = eventDateTime.ToString(Parameters.TIMEFORMAT);
						LabelUser.Text = eventReader.GetString(2);
						TextBoxDescription.Text = eventReader.GetString(3);
					}
					eventReader.Close();
				}
			}
		}

		protected override void PagePreRender(object sender, EventArgs e)
		{
            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.AssemblyGuid, ResourceNames.FileManager.Css));
			IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(ApplicationManager.AssemblyGuid, ResourceNames.FileVista.Common), false);
		}
	}
}
