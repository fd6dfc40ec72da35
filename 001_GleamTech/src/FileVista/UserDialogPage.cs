/*
 * Dialog for creating or editing a user, optionally inside a group given by the query string.
 * PageLoad reads groupID and userID, refuses callers who may not manage that user, and then
 * decides between edit mode (an existing row was found) and new-user defaults. Button1_Click runs
 * later in the same request and relies on the isEdit and userID values PageLoad set. It updates or
 * creates the user through DataManager and reports back through two hidden fields: ClientMessage
 * holds text, and OnLoadCommand names the client function to run. PagePreRender registers one
 * composite script/CSS resource per key and includes it.
 */
using System;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Web.Configuration;
using System.Text;
using GleamTech.Web;
using GleamTech.Web.UI;

namespace GleamTech.FileVista
{
    public class UserDialogPage : DialogPage
    {
        protected HtmlForm form1;
        protected HiddenField ClientMessage;
        protected HiddenField OnLoadCommand;
        protected ValidationSummary ValidationSummary1;
        protected TextBox Username;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected TextBox Fullname;
        protected TextBox Email;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected TextBox Description;
        protected CheckBox CheckBoxChangePassword;
        protected Label LabelPassword;
        protected TextBox Password;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected Label LabelPasswordConfirm;
        protected TextBox PasswordConfirm;
        protected CompareValidator CompareValidator1;
        protected CheckBox CheckBox3;
        protected CheckBox CheckBox2;
        protected CheckBox CheckBox1;
        protected CheckBox CheckBox4;
        protected CheckBox CheckBox5;
        protected Button Button1;
        protected Button Button2;

        /// <summary>
        /// Not kept between requests; PageLoad recomputes it each time before any click handler
        /// reads it.
        /// </summary>
        private bool isEdit;
        private int userID;
        private int groupID;

        protected override void PageLoad(object sender, EventArgs e)
        {
            // Getting the page arguments...
            groupID = !string.IsNullOrEmpty(Request.QueryString["groupID"]) ? int.Parse(Request.QueryString["groupID"]) : 0;
            // A missing or empty value becomes 0, meaning a new user (userID) or no group
            // (groupID); a non-numeric value makes int.Parse throw.
            userID = !string.IsNullOrEmpty(Request.QueryString["userID"]) ? int.Parse(Request.QueryString["userID"]) : 0;

            // Administrators always pass. A user-groups member passes only if all of these hold:
            // they manage groupID; the target is new or belongs to that group; the target is not
            // in the group whose ID is configured under ConvertMembershipFileSystemID; and the
            // target is either the caller or not a manager of the group.
            if (!(User.IsInRole(ApplicationStrings.V_AdministratorsRole) ||
                (User.IsInRole(ApplicationStrings.V_UserGroupsRole) &&
                    User.Groups.ContainsKey(groupID) && User.Groups[groupID].IsManager &&
                        (userID == 0 || ApplicationManager.DataManager.MembershipExists(userID, groupID)) &&
                            !ApplicationManager.DataManager.MembershipExists(userID, int.Parse(ApplicationManager.Configuration[ApplicationStrings.ConvertMembershipFileSystemID])) &&
                                (userID == User.ID || !ApplicationManager.DataManager.GroupManagerExists(userID, groupID)))))
            {
                Response.Write(Language.GetString(ApplicationStrings.U_PermissionDenied));
                // Response.End stops the request here, so a refused caller never reaches the
                // loading or saving code below.
                Response.End();
            }

            if (userID != 0)
            {
                try
                {
                    // On first load, edit mode depends on whether the row exists, so an unknown
                    // userID falls back to new-user defaults. On postback, any nonzero userID
                    // counts as edit without reading the database again, so posted values are
                    // kept.
                    if (!Page.IsPostBack)
                        isEdit = DisplayUser(userID);
                    else
                        isEdit = true;
                }
                catch { throw; }
            }

            // In edit mode the username is locked, and the password fields start disabled with
            // their required validator off; client script toggles them through
            // CheckBoxChangePassword.
            if (isEdit)
            {
                Username.Enabled = false;

                CheckBoxChangePassword.Checked = false;
                Password.Enabled = false;
                PasswordConfirm.Enabled = false;
                LabelPassword.CssClass = "azul5bl注銷";
                LabelPasswordConfirm.CssClass = "azul5bl注銷";
                RequiredFieldValidator2.Enabled = false;
            }
            else
                SetDefaultValues();

            // Captions, validator messages and onclick handlers are set only on first load, since
            // view state carries them across postbacks.
            if (!Page.IsPostBack)
            {
                CheckBox1.Text = Language.GetString(ApplicationStrings.U_IsEnabled);
                CheckBox2.Text = Language.GetString(ApplicationStrings.U_IsManager);
                CheckBox3.Text = Language.GetString(ApplicationStrings.U_IsLocalAdministrator);
                CheckBox4.Text = Language.GetString(ApplicationStrings.U_MustChangePassword);
                CheckBox5.Text = Language.GetString(ApplicationStrings.U_PasswordNeverExpires);
                CheckBoxChangePassword.Text = Language.GetString(ApplicationStrings.U_ChangePassword);
                Button1.Text = Language.GetString(ApplicationStrings.U_OK);
                Button2.Text = Language.GetString(ApplicationStrings.U_Close);

                RequiredFieldValidator1.ErrorMessage = Language.GetString(ApplicationStrings.U_UsernameMissing);
                RegularExpressionValidator1.ErrorMessage = Language.GetString(ApplicationStrings.U_InvalidEmail);
                CompareValidator1.ErrorMessage = Language.GetString(ApplicationStrings.U_PasswordsDoNotMatch);
                RequiredFieldValidator2.ErrorMessage = Language.GetString(ApplicationStrings.U_PasswordMissing);

                // Initializing some JavaScript events for the combination selection checkboxes...
                CheckBoxChangePassword.Attributes["onclick"] = "OnChangePasswordCheckBoxChange();";
                CheckBox3.Attributes["onclick"] = "OnLocalAdministratorCheckBoxChange();";
                CheckBox1.Attributes["onclick"] = "OnEnabledCheckBoxChange();";
                CheckBox2.Attributes["onclick"] = "OnManagerCheckBoxChange();";
            }

            // Cleared on every load so a previous response's command is not replayed;
            // Button1_Click, which runs after PageLoad, may set it again.
            OnLoadCommand.Value = "";
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceHandler.GetResourceUrl(ApplicationManager.CommonAssembly, ApplicationStrings.V_DefaultCSS));

            string compositeResourceKey = ApplicationManager.GetCompositeResourceKey("UserDialogPage");
            // The composite resource is built and registered only when the key is not yet known,
            // so later requests reuse it. Its three files are then served from one URL.
            if (ResourceHandler.GetCompositeResource(compositeResourceKey) == null)
            {
                CompositeResource cr = new CompositeResource(compositeResourceKey, null);
                cr.AddResource(GleamTech.Web.UI.FileManager.CommonAssembly, ApplicationStrings.V_BoxOutCSS);
                cr.AddResource(ApplicationManager.CommonAssembly, ApplicationStrings.V_CommonFunctionsJS);
                cr.AddResource(ApplicationManager.CommonAssembly, ApplicationStrings.V_UserDialogPageJS);
                ResourceHandler.RegisterCompositeResource(cr);
            }
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(compositeResourceKey), false);
        }

        /// <summary>
        /// New-user state: the change-password box is checked and locked, so a password is
        /// required, and CheckBox5 is disabled. CheckBox3 is checked only on first load, so a
        /// posted choice survives validation errors. Also called after a successful create to reset
        /// the emptied form.
        /// </summary>
        private void SetDefaultValues()
        {
            CheckBox5.Enabled = false;
            CheckBoxChangePassword.Checked = true;
            CheckBoxChangePassword.Enabled = false;
            if (!Page.IsPostBack)
                CheckBox3.Checked = true;
        }

        private bool DisplayUser(int userID)
        {
            DbParameter parameter = ApplicationManager.DataManager.CreateParameter();
            parameter.ParameterName = "@ID";
            parameter.DbType = System.Data.DbType.Int32;
            parameter.Value = userID;

            bool ret = false;
            using (DbDataReader reader = ApplicationManager.DataManager.ExecuteSelect(DataManager.SqlStatements.SelectUser, parameter))
            {
                if (reader.Read())
                {
                    ret = true;
                    Username.Text = reader.GetString(0);
                    Fullname.Text = reader.GetString(1);
                    Email.Text = reader.GetString(2);
                    Description.Text = reader.GetString(3);
                    CheckBox1.Checked = reader.GetBoolean(4);
                    CheckBox2.Checked = reader.GetBoolean(5);
                    CheckBox3.Checked = reader.GetBoolean(6);
                    CheckBox4.Checked = reader.GetBoolean(7);
                    CheckBox5.Checked = reader.GetBoolean(8);
                    // CheckBox5 stays editable only when it is already set, so here it can be
                    // cleared but not turned on.
                    CheckBox5.Enabled = CheckBox5.Checked;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns column 2 of the SelectGroup row; a null value or a missing row gives
        /// int.MaxValue, so the count comparison in Button1_Click never blocks.
        /// </summary>
        private int GetMaximumUsers(int groupID)
        {
            DbParameter parameter = ApplicationManager.DataManager.CreateParameter();
            parameter.ParameterName = "@ID";
            parameter.DbType = System.Data.DbType.Int32;
            parameter.Value = groupID;

            using (DbDataReader reader = ApplicationManager.DataManager.ExecuteSelect(DataManager.SqlStatements.SelectGroup, parameter))
            {
                if (reader.Read())
                    return !reader.IsDBNull(2) ? reader.GetInt32(2) : int.MaxValue;
            }

            return int.MaxValue;
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            bool error = false;
            bool closeDialog = false;
            string message = string.Empty;

            // When validation fails, nothing is saved, and OnLoadCommand stays empty from
            // PageLoad, so no client function runs.
            if (Page.IsValid)
            {
                try
                {
                    if (isEdit)
                    {
                        // If the setting is absent, it becomes "-1;", so parts[0] is "-1". With
                        // "5;…", editing user 5 is refused.
                        string[] parts = (WebConfigurationManager.AppSettings["DemoMode"] ?? "-1;").Split(';');
                        int adminUserID;

                        // The block applies when the first ';' part of the setting is a user ID
                        // that matches the edited user; a non-numeric value protects no user.
                        if (int.TryParse(parts[0].Trim(), out adminUserID) && userID == adminUserID)
                        {
                            error = true;
                            message = Language.GetString(ApplicationStrings.U_ModifyAdministratorDeniedDemoMode);
                        }
                        else if (userID != User.ID && ApplicationManager.DataManager.MembershipExists(userID, int.Parse(ApplicationManager.Configuration[ApplicationStrings.ConvertMembershipFileSystemID])))
                        {
                            // Editing a member of the configured group is refused unless the
                            // caller is editing themselves.
                            error = true;
                            message = Strings.U_ModifyConvertedUserDenied;
                        }
                        else
                        {
                            ApplicationManager.DataManager.UpdateUser(userID, Fullname.Text, Email.Text, Description.Text, CheckBox1.Checked, CheckBox2.Checked, CheckBox3.Checked, CheckBox4.Checked, CheckBox5.Checked);
                            // An empty password field keeps the current password; the field is
                            // only enabled when the change-password box is ticked client-side.
                            if (Password.Text != string.Empty)
                                ApplicationManager.DataManager.SetUserPassword(userID, Password.Text, CheckBox3.Checked);
                        }
                    }
                    else
                    {
                        // The name is checked against both users and groups, so a user cannot take
                        // a group's name.
                        if (ApplicationManager.DataManager.UserOrGroupExists(Username.Text))
                        {
                            error = true;
                            message = Language.GetString(ApplicationStrings.U_UsernameDuplicate);
                        }
                        else if (ApplicationManager.DataManager.GetNumberOfUsers() >= ApplicationManager.MaximumUsers)
                        {
                            // Reaching the global user limit closes the dialog instead of flagging
                            // an error. The verbatim @"\n" adds a backslash and an n, not a line
                            // break.
                            closeDialog = true;
                            message = Language.GetString(ApplicationStrings.U_MaximumAllowedUsersReached);
                            message += @"\n" + Language.GetString(ApplicationStrings.U_NewEnterpriseVersion);
                        }
                        else
                        {
                            // Members of a group can only create users within the maximum users limit of the group...
                            if (groupID == 0)
                            {
                                userID = ApplicationManager.DataManager.CreateUser(Username.Text, Fullname.Text, Email.Text, Description.Text, Password.Text, CheckBox1.Checked, CheckBox2.Checked, CheckBox3.Checked, CheckBox4.Checked);
                            }
                            else
                            {
                                int maximumUsers = GetMaximumUsers(groupID);
                                // For example, a limit of 10 with 10 members gives 10 < 10, which
                                // is false, so no user is created and the group-limit error is
                                // reported.
                                if (ApplicationManager.DataManager.GetNumberOfGroupUsers(groupID) < maximumUsers)
                                {
                                    userID = ApplicationManager.DataManager.CreateUser(Username.Text, Fullname.Text, Email.Text, Description.Text, Password.Text, CheckBox1.Checked, CheckBox2.Checked, CheckBox3.Checked, CheckBox4.Checked);
                                    // Uses the ID returned by CreateUser, so membership is
                                    // inserted only after the user row exists.
                                    ApplicationManager.DataManager.InsertMembership(userID, groupID);
                                }
                                else
                                {
                                    error = true;
                                    message = Language.GetString(ApplicationStrings.U_MaximumAllowedGroupMembersReached);
                                }
                            }

                            // Clears the form for another new user; this also runs after the
                            // group-limit error path above.
                            ApplicationManager.EmptyForm(Page.Form);
                            SetDefaultValues();
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = true;
                    // Any exception from the data calls is shown to the user as its message text
                    // instead of propagating.
                    message = ex.Message;
                }
                finally
                {
                    // Always runs, so the client gets the message either way. Error takes priority
                    // over closeDialog; a successful edit or create sets neither flag and ends in
                    // OnCompleteEvent().
                    ClientMessage.Value = message;
                    if (error)
                        OnLoadCommand.Value = "OnErrorEvent()";
                    else if (closeDialog)
                        OnLoadCommand.Value = "OnCloseEvent()";
                    else
                        OnLoadCommand.Value = "OnCompleteEvent()";
                }
            }
        }
    }
}
