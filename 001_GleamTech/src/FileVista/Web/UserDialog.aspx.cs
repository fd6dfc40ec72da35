/*
 * Dialog for creating a user or editing an existing one, optionally within a group. PageLoad reads
 * groupId and userId, applies the access rule for non-administrators, and decides between editing
 * and new-user mode, which sets how the username and password controls behave. Localized texts,
 * validator messages and client click handlers are set on the first request only. Button1_Click
 * either updates the user, or creates one within the total user limit and any group member limit.
 * It then reports the outcome through the ClientMessage and OnLoadCommand hidden fields.
 */
using System;
using System.Web.UI;
using GleamTech.AspNet;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista.Web
{
    public class UserDialogPage : DialogPage
    {
        /// <summary>
        /// True when a userId was given and either this is a postback or LoadUser found the user on
        /// the first request.
        /// </summary>
        private bool _isEditing;
        /// <summary>
        /// 0 means a new user. After a successful creation it holds the id of the new user.
        /// </summary>
        private int _userId;
        /// <summary>
        /// 0 means no group, so a new user is created without a membership or group limit check.
        /// </summary>
        private int _groupId;

        /// <summary>
        /// Set by PrepareNewUser, which sets true, and by LoadUser, which sets true only for
        /// UserType.Application.
        /// </summary>
        protected bool IsApplicationUser;

        /// <summary>
        /// Shared by all requests and built once in the static constructor.
        /// </summary>
        internal static ResourceBundle _scriptBundle;

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.HiddenField ClientMessage;
        protected System.Web.UI.WebControls.HiddenField OnLoadCommand;
        protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
        protected System.Web.UI.WebControls.TextBox Username;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.TextBox Fullname;
        protected System.Web.UI.WebControls.TextBox Email;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected System.Web.UI.WebControls.TextBox Description;
        protected System.Web.UI.WebControls.CheckBox CheckBoxChangePassword;
        protected System.Web.UI.WebControls.Label LabelPassword;
        protected System.Web.UI.WebControls.TextBox Password;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected System.Web.UI.WebControls.Label LabelPasswordConfirm;
        protected System.Web.UI.WebControls.TextBox PasswordConfirm;
        protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
        protected System.Web.UI.WebControls.CheckBox CheckBox3;
        protected System.Web.UI.WebControls.CheckBox CheckBox2;
        protected System.Web.UI.WebControls.CheckBox CheckBox1;
        protected System.Web.UI.WebControls.CheckBox CheckBox4;
        protected System.Web.UI.WebControls.CheckBox CheckBox5;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button Button2;

        static UserDialogPage()
        {
            ResourceBundle bundle = new ResourceBundle(FileVistaConfiguration.ResManager("userdialog-combined.js"));
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Util.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\Common.js", null);
            bundle.Add(FileVistaConfiguration.AssemblyResourceStore, @"Js\UserDialog.js", null);
            _scriptBundle = bundle;
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            _groupId = string.IsNullOrEmpty(this.Request.QueryString["groupId"]) ? 0 : int.Parse(this.Request.QueryString["groupId"]);
            _userId = string.IsNullOrEmpty(this.Request.QueryString["userId"]) ? 0 : int.Parse(this.Request.QueryString["userId"]);
            if (!this.User.IsInRole("Administrator"))
            {
                // A non-administrator passes only when all of these hold: the caller has the
                // GroupManager role, is a manager of the group, the target user (if any) belongs
                // to it, the target is not in the administrators group, and the target is not
                // another manager of this group. Editing yourself is allowed.
                if (!this.User.IsInRole("GroupManager") || !this.User.Groups.ContainsKey(_groupId) || !this.User.Groups[_groupId].IsManager || ((_userId != 0) && !ApplicationContext.DataContext.MembershipExists(_userId, _groupId)) || ApplicationContext.DataContext.MembershipExists(_userId, ApplicationContext.Settings.AdministratorsGroupId) || ((_userId != this.User.ModelId) && ApplicationContext.DataContext.GroupManagerExists(_userId, _groupId)))
                {
                    this.Response.Write(Language.GetEntry("555"));
                    this.Response.End();
                }
            }

            if (_userId != 0)
            {
                try
                {
                    // On a postback the user is not reloaded, so the posted control values are
                    // kept and editing mode is assumed.
                    if (this.Page.IsPostBack)
                    {
                        _isEditing = true;
                    }
                    else
                    {
                        // An unknown id gives false, so the page falls back to new-user mode even
                        // though _userId stays nonzero.
                        _isEditing = LoadUser(_userId);
                    }
                }
                catch
                {
                    throw;
                }
            }

            // When editing, the username is locked and the password inputs start disabled. The
            // required validator is off, so saving without a new password passes validation. This
            // runs again on every postback.
            if (_isEditing)
            {
                Username.Enabled = false;
                CheckBoxChangePassword.Checked = false;
                Password.Enabled = false;
                PasswordConfirm.Enabled = false;
                LabelPassword.CssClass = "disabled";
                LabelPasswordConfirm.CssClass = "disabled";
                RequiredFieldValidator2.Enabled = false;
            }
            else
            {
                PrepareNewUser();
            }

            // Texts and client handlers are set once; later requests keep them through the
            // controls' saved state.
            if (!this.Page.IsPostBack)
            {
                this.CheckBox1.Text = Language.GetEntry("597");
                this.CheckBox2.Text = Language.GetEntry("598");
                this.CheckBox3.Text = Language.GetEntry("599");
                this.CheckBox4.Text = Language.GetEntry("600");
                this.CheckBox5.Text = Language.GetEntry("601");
                this.CheckBoxChangePassword.Text = Language.GetEntry("602");
                this.Button1.Text = Language.GetEntry("551");
                this.Button2.Text = Language.GetEntry("552");
                this.RequiredFieldValidator1.ErrorMessage = Language.GetEntry("603");
                this.RegularExpressionValidator1.ErrorMessage = Language.GetEntry("604");
                this.CompareValidator1.ErrorMessage = Language.GetEntry("605");
                this.RequiredFieldValidator2.ErrorMessage = Language.GetEntry("606");

                this.CheckBoxChangePassword.Attributes["onclick"] = "onChangePasswordClick()";
                // By the LoadUser mapping, CheckBox3 is force-change, CheckBox1 is never-expires
                // and CheckBox2 is cannot-change. Checking force-change disables the other two,
                // and checking either of those disables force-change.
                this.CheckBox3.Attributes["onclick"] = "enableElement('CheckBox1', !this.checked); enableElement('CheckBox2', !this.checked)";
                this.CheckBox1.Attributes["onclick"] = "enableElement('CheckBox3', !(this.checked || document.getElementById('CheckBox2').checked))";
                this.CheckBox2.Attributes["onclick"] = "enableElement('CheckBox3', !(this.checked || document.getElementById('CheckBox1').checked))";
            }

            // Cleared on every load so an older command does not repeat. Button1_Click runs
            // afterwards and may set it again.
            OnLoadCommand.Value = "";
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, @"Css\Page.css"));
            IncludeJsFile(ResourceManager.GetUrl(_scriptBundle));
        }

        /// <summary>
        /// Puts the form into new-user mode. The lockout box is disabled and change-password is
        /// forced on and locked, so the password fields stay active. Force-change is pre-checked
        /// only on the first request, so the user's choice survives a postback. It is called again
        /// after a creation attempt.
        /// </summary>
        private void PrepareNewUser()
        {
            IsApplicationUser = true;
            this.CheckBox5.Enabled = false;
            this.CheckBoxChangePassword.Checked = true;
            this.CheckBoxChangePassword.Enabled = false;

            if (!this.Page.IsPostBack)
            {
                this.CheckBox3.Checked = true;
            }
        }

        private bool LoadUser(int userId)
        {
            UserModel user = ApplicationContext.DataContext.GetUser(userId);
            // Returns false for an unknown id and leaves the form as it is.
            if (user == null) return false;

            IsApplicationUser = user.Type == UserType.Application;
            Username.Text = user.Name;
            Fullname.Text = user.FullName;
            Email.Text = user.Email;
            Description.Text = user.Description;
            CheckBox1.Checked = user.PasswordNeverExpires;
            CheckBox2.Checked = user.CannotChangePassword;
            CheckBox3.Checked = user.ForceChangePassword;
            CheckBox4.Checked = user.IsDisabled;
            CheckBox5.Checked = user.IsLockedOut;
            // The lockout box is enabled only while the user is locked out, so it can clear a
            // lockout but not set one.
            CheckBox5.Enabled = this.CheckBox5.Checked;

            return true;
        }

        /// <summary>
        /// Clears only the form's direct child controls and compares exact types. Nested controls
        /// and subclasses such as RadioButton, which derives from CheckBox, are left alone.
        /// </summary>
        public static void EmptyForm(System.Web.UI.HtmlControls.HtmlForm form)
        {
            foreach (Control control in form.Controls)
            {
                Type controlType = control.GetType();
                if (controlType == typeof(System.Web.UI.WebControls.TextBox))
                {
                    ((System.Web.UI.WebControls.TextBox)control).Text = "";
                }
                else if (controlType == typeof(System.Web.UI.WebControls.CheckBox))
                {
                    ((System.Web.UI.WebControls.CheckBox)control).Checked = false;
                }
            }
        }

        /// <summary>
        /// A missing group or an unset maximum gives int.MaxValue, so the member-count check always
        /// passes. With MaximumMembers 10 and 10 current members, creation is refused.
        /// </summary>
        private int GetMaximumGroupMembers(int groupId)
        {
            GroupModel group = ApplicationContext.DataContext.GetGroup(groupId);
            if (group == null) return int.MaxValue;

            if (!group.MaximumMembers.HasValue)
                return int.MaxValue;

            return group.MaximumMembers.Value;
        }


        /// <summary>
        /// Nothing runs when validation fails, so OnLoadCommand stays empty from PageLoad. Editing
        /// and creating report through the same finally block.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            bool isError = false;
            bool isLicenseLimit = false;
            string message = string.Empty;

            if (this.Page.IsValid)
            {
                try
                {
                    if (_isEditing)
                    {
                        // In demo mode the demo administrator account cannot be changed.
                        if (FileVistaConfiguration.Current.DemoMode.Enabled && _userId == FileVistaConfiguration.Current.DemoMode.AdministratorId)
                        {
                            isError = true;
                            message = Language.GetEntry("607");
                        }
                        else if (((_userId != this.User.ModelId) && ApplicationContext.DataContext.MembershipExists(_userId, ApplicationContext.Settings.AdministratorsGroupId)))
                        {
                            // Another member of the administrators group cannot be updated here,
                            // though callers may update themselves.
                            isError = true;
                            message = "Administrator can not be updated!";
                        }
                        else
                        {
                            ApplicationContext.DataContext.UpdateUser(_userId, this.Fullname.Text, this.Email.Text, this.Description.Text, CheckBox1.Checked, CheckBox2.Checked, CheckBox3.Checked, CheckBox4.Checked, CheckBox5.Checked);
                            // The password is changed only when a new one was typed, and the
                            // force-change box is passed along with it.
                            if (this.Password.Text != string.Empty)
                            {
                                ApplicationContext.DataContext.SetUserPassword(_userId, this.Password.Text, CheckBox3.Checked);
                            }
                            ApplicationContext.RefreshNotificationTrees();
                        }
                    }
                    else
                    {
                        // creating a new user
                        if (ApplicationContext.DataContext.UserOrGroupExists(this.Username.Text))
                        {
                            // A name already used by any user or group is refused before any limit
                            // check.
                            message = Language.GetEntry("520");
                            isError = true;
                        }
                        else if (ApplicationContext.DataContext.GetNumberOfUsers() < ApplicationContext.MaximumUsers)
                        {
                            // Reached only while the total user count is below MaximumUsers; a
                            // limit of 5 with 5 users goes to the license branch instead.
                            if (_groupId == 0)
                            {
                                _userId = ApplicationContext.DataContext.CreateUser(this.Username.Text, this.Fullname.Text, this.Email.Text, this.Description.Text, this.Password.Text, CheckBox1.Checked, CheckBox2.Checked, CheckBox3.Checked, CheckBox4.Checked);
                            }
                            else
                            {
                                // The group limit is checked against the group's current user
                                // count before both the user and the membership are created.
                                int newUsersMaximumAllowed = GetMaximumGroupMembers(_groupId);
                                if (ApplicationContext.DataContext.GetNumberOfGroupUsers(_groupId) < newUsersMaximumAllowed)
                                {
                                    _userId = ApplicationContext.DataContext.CreateUser(this.Username.Text, this.Fullname.Text, this.Email.Text, this.Description.Text, this.Password.Text, CheckBox1.Checked, CheckBox2.Checked, CheckBox3.Checked, CheckBox4.Checked);
                                    ApplicationContext.DataContext.CreateMembership(_userId, _groupId);
                                }
                                else
                                {
                                    isError = true;
                                    message = Language.GetEntry("726");
                                }
                            }
                            // Clears the text boxes and checkboxes and resets the form to new-user
                            // mode for the next entry.
                            EmptyForm(this.Page.Form);
                            PrepareNewUser();
                        }
                        else
                        {
                            // Reaching the user limit is not treated as an error; it picks the
                            // "License" command, with two localized entries joined by a newline.
                            isLicenseLimit = true;
                            message = Language.GetEntry("608") + "\n" + Language.GetEntry("613");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the data layer becomes the message shown by the client.
                    isError = true;
                    message = ex.Message;
                }
                finally
                {
                    ClientMessage.Value = message;
                    // An error takes priority over the license limit. With neither, the message is
                    // empty and "RefreshClose" is sent.
                    if (isError)
                    {
                        OnLoadCommand.Value = "Message";
                    }
                    else if (isLicenseLimit)
                    {
                        OnLoadCommand.Value = "License";
                    }
                    else
                    {
                        OnLoadCommand.Value = "RefreshClose";
                    }
                }
            }
        }
    }
}
