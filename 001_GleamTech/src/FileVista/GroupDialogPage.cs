/*
 * Serves the dialog for adding or editing a group and its member list. PageLoad reads "groupid"
 * from the query string. A group found in the database puts the page in edit mode, where the name
 * is locked and the stored fields and members are loaded. The member list travels to and from the
 * browser as one slash-separated string in a hidden field. Button1_Click saves through
 * DataManager, creating the group or updating it. It writes any error into ClientMessage and puts
 * into OnLoadCommand the client call that shows that message or closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Configuration;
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
    public class GroupDialogPage : DialogPage
    {
        /// <summary>
        /// This is true only when a valid groupid was given. It tells Button1_Click whether to
        /// update an existing group or create a new one.
        /// </summary>
        private bool isEditMode = false;
        private int GroupID = 0;

        /// <summary>
        /// This is filled by Button1_Click from TextBoxMaxMembers. Empty or non-numeric text gives
        /// 0.
        /// </summary>
        private int MaxMembers;

        protected HtmlForm form1;

        /// <summary>
        /// After a save attempt this holds the error text, or an empty string on success, for the
        /// client script to read.
        /// </summary>
        protected HiddenField ClientMessage;

        /// <summary>
        /// PageLoad clears this on every request, so a show-message or close command is sent only
        /// in the response to the click that set it.
        /// </summary>
        protected HiddenField OnLoadCommand;

        protected HiddenField ActionUrl;

        protected ValidationSummary ValidationSummary1;

        protected TextBox GroupName;

        protected RequiredFieldValidator RequiredFieldValidator1;

        protected TextBox Description;

        protected Button Button3;

        protected Button Button4;

        /// <summary>
        /// This holds the members as "key:value" entries joined by '/'. LoadListBox writes it, and
        /// the client edits it before it is posted back to CreateGroup or UpdateGroup.
        /// </summary>
        protected HiddenField ListBoxValues;

        protected CheckBox CheckBox1;

        protected Button Button7;

        protected Button Button5;

        protected Button Button6;

        protected CheckBox CheckBoxMaxMembers;

        protected TextBox TextBoxMaxMembers;

        protected Button Button1;

        protected Button Button2;

        protected override void PageLoad(object sender, EventArgs e)
        {
            if (!this.User.IsInRole(ApplicationManager.AdminSecurityRole))
            {
                Response.Write(Language.GetString("firsttimeinit:Youarenotauthirizetousethismodule"));
                Response.End();
            }
            if (!string.IsNullOrEmpty(Request.QueryString["groupid"]))
            {
                // A groupid that does not parse is swallowed, so the page falls back to add mode
                // instead of failing.
                try
                {
                    GroupID = Int32.Parse(Request.QueryString["groupid"]);
                    // On a postback the group is not read from the database again; a groupid that
                    // parses is enough to stay in edit mode. On the first request edit mode needs
                    // LoadForm to find the row.
                    if (!this.Page.IsPostBack)
                        isEditMode = LoadForm(GroupID);
                    else
                        isEditMode = true;
                }
                catch (FormatException) { }
                catch (OverflowException) { }
            }

            if (isEditMode)
            {
                GroupName.Enabled = false; ;
            }
            else
            {
                AddModeForm();
            }
            if (!this.Page.IsPostBack)
            {
                Button1.Text = Language.GetString("generic:Save");
                Button2.Text = Language.GetString("generic:Close");
                Button3.Text = Language.GetString("managegroups:CopyAll");
                Button4.Text = Language.GetString("managegroups:RemoveAll");
                Button5.Text = Language.GetString("managegroups:Add");
                Button6.Text = Language.GetString("generic:Close");
                Button7.Text = Language.GetString("managegroups:Remove");
                CheckBox1.Text = Language.GetString("managegroups:AllowDeleteRenameMoveCopyFile");
                ActionUrl.Value = ApplicationManager.ActionUrl;

                CheckBoxMaxMembers.Text = Language.GetString("managegroups:MaximumNumberOfUsers");
                CheckBoxMaxMembers.Attributes["class"] = "GtFileVistaItemSelect";

                RequiredFieldValidator1.ErrorMessage = Language.GetString("managegroups:YoumustspecifKviceedvalidrgroupname");
            }
            OnLoadCommand.Value = "";
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.ResourceCategory, "default.css"));

            // The script bundle is built and registered only when none exists under this path, so
            // later requests reuse it.
            string scriptFilePath = ApplicationManager.RegisterCompositeResource("DialogPage");
            if (ResourceHandler.GetCompositeResource(scriptFilePath) == null)
            {
                CompositeResource res = new CompositeResource(scriptFilePath);
                res.AddResource(FileManager.ResourceCategory, "utils.js");
                res.AddResource(FileManager.ResourceCategory, "page.js");
                res.AddResource(ApplicationManager.ResourceCategory, "dialog.js");
                res.AddResource(ApplicationManager.ResourceCategory, "groups.js");
                ResourceHandler.RegisterCompositeResource(res);
            }
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(scriptFilePath));
        }

        protected void AddModeForm()
        {
        }

        /// <summary>
        /// This reads the first row for the group: name, description and a nullable maximum member
        /// count, which becomes empty text when it is null. The reader is closed before LoadListBox
        /// runs. The return value says whether a row was found, and a missing group leaves the page
        /// in add mode.
        /// </summary>
        protected bool LoadForm(int groupID)
        {
            DbParameter parameter1 = ApplicationManager.DataManager.CreateParameter();
            parameter1.ParameterName = "@GroupID";
            parameter1.DbType = DbType.Int32;
            parameter1.Value = groupID;

            DbDataReader dataReader = ApplicationManager.DataManager.ExecuteSelect(DataManager.SqlStatements.SelectGroup, parameter1);
            DbDataReader selDr = dataReader;

            bool hasrows = selDr.Read();

            if (hasrows)
            {
                GroupName.Text = selDr.GetString(0);
                Description.Text = selDr.GetString(1);

                TextBoxMaxMembers.Text = selDr.IsDBNull(2) ? string.Empty : selDr.GetInt32(2).ToString();
            }


            selDr.Close();
            if (hasrows)
                LoadListBox(groupID);
            return hasrows;
        }

        protected void LoadListBox(int groupID)
        {
            // A SortedDictionary lists its entries in key order. For example, {b:2, a:1} is
            // written as "a:1/b:2".
            SortedDictionary<string, string> list = ApplicationManager.DataManager.GetGroupMembers(groupID);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in list)
            {
                sb.Append(kvp.Key).Append(':').Append(kvp.Value).Append('/');
            }
            // The trailing '/' from the last entry is removed. An empty member list produces an
            // empty string.
            if (list.Count > 0)
                sb.Remove(sb.Length - 1, 1);
            ListBoxValues.Value = sb.ToString();

        }

        /// <summary>
        /// This relies on isEditMode and GroupID as PageLoad set them for this request. Nothing
        /// happens when validation fails. Any exception thrown inside, including a parse failure on
        /// the configuration values, becomes the message shown to the user.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            bool error = false;
            string message = string.Empty;
            if ((this.Page.IsValid))
            {
                try
                {
                    try
                    {
                        if (!int.TryParse(TextBoxMaxMembers.Text.Trim(), out this.MaxMembers))
                            this.MaxMembers = 0;

                        if (isEditMode == false)
                        {
                            // In add mode a name already used by a user or a group counts as a
                            // clash, and nothing is created.
                            if (ApplicationManager.DataManager.UserOrGroupExists(GroupName.Text))
                            {
                                error = true;
                                message = Language.GetString("database:Errorcreatinggroupdatabase:Somebodiesalreadyusingedthatgroupname");
                            }
                            else
                            {
                                int pkGroupID = ApplicationManager.DataManager.CreateGroup(GroupName.Text, Description.Text, this.ListBoxValues.Value, this.MaxMembers);
                            }
                        }
                        else
                        {
                            if (GroupID == int.Parse(ApplicationManager.Configuration["DefaultGroupID"]))
                            {
                                // The default group may not be saved with an empty member list.
                                // The stored members are first reloaded into the hidden field, so
                                // the dialog shows them again alongside the error.
                                if (ListBoxValues.Value == string.Empty)
                                {
                                    LoadListBox(GroupID);
                                    throw new ApplicationException(Language.GetString("Managegroups:YoucannotrecretrecieomveyallrmemberstromthdefaultgroupUsersarrequiredtbeloginflssgroupmumberhiptoowk"));
                                }
                            }

                            // With directory sync on and AD_DomainsToSync set, its first
                            // ';'-separated value is parsed as a sync ID. The member entry that
                            // follows "/<syncID>" is then forced into the default group and
                            // stripped from every other group.
                            if (System.Web.Configuration.WebConfigurationManager.AppSettings["UseActiveDirectory"]=="True"
                                && System.Web.Configuration.WebConfigurationManager.AppSettings["AD_DomainsToSync"] != null)
                            {
                                string[] values=(System.Web.Configuration.WebConfigurationManager.AppSettings["AD_DomainsToSync"]?? "machinename;xxx").Split(';');
                                int syncID = int.Parse(values[0].Trim());
                                // For example, with sync ID 3 and the list "a:1/3/dom", the
                                // pattern matches "/3/dom", which is rewritten to
                                // "/3/dom:Notification=0;AllowedFileTypes=".
                                string pattern = @"/" + syncID + "(/\\w+)";
                                string replace = @"/" + syncID + "$1:Notification=0;AllowedFileTypes=";
                                Match m = Regex.Match(this.ListBoxValues.Value, pattern, RegexOptions.IgnoreCase);
                                if (this.GroupID == int.Parse(ApplicationManager.Configuration["DefaultGroupID"]))
                                {
                                    if (m.Success)
                                        this.ListBoxValues.Value = this.ListBoxValues.Value.Replace(m.Value, m.Result(replace));
                                    else
                                        this.ListBoxValues.Value += @"/" + replace;
                                }
                                else
                                {
                                    if (m.Success)
                                        this.ListBoxValues.Value = this.ListBoxValues.Value.Replace(m.Value, string.Empty);
                                }
                            }
                            ApplicationManager.DataManager.UpdateGroup(GroupID, Description.Text, this.ListBoxValues.Value, this.MaxMembers);
                        }

                    }
                    catch (Exception ex)
                    {
                        error = true;
                        message = ex.Message;
                    }
                }
                finally
                {
                    // This step runs in finally, so even an exception from the save ends with a
                    // message or close command for the browser.
                    this.ClientMessage.Value = message;
                    if (error)
                        OnLoadCommand.Value = "$.GtFileVistaGroups.showMessage()";
                    else
                        OnLoadCommand.Value = "$.GtFileVistaGroups.close()";
                }
            }
        }
    }
}
