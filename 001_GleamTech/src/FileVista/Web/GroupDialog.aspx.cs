/*
 * Edits or creates a user group from a dialog that only administrators may open. A parseable
 * groupId in the query string whose group exists puts the page in edit mode: the group's fields
 * and members are loaded on the first request, and the name box is locked. Members travel to and
 * from the browser as a single delimited string in the ListBoxValues hidden field. LoadListBox
 * writes that string and GetListBoxValues parses it. Button1_Click saves the group through
 * ApplicationContext.DataContext. It reports the outcome through the ClientMessage and
 * OnLoadCommand hidden fields.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using GleamTech.AspNet;
using GleamTech.FileVista;
using GleamTech.FileVista.Models;
using System.Text;
using GleamTech.Web.UI;
using System.Collections.Generic;
using System.Globalization;
using GleamTech.AspNet.UI;

namespace GleamTech.FileVista.Web
{
    public partial class GroupDialogPage : DialogPage
    {
        /// <summary>
        /// True when the request carries a parseable groupId. On the first request it also needs
        /// LoadForm to find the group. On postbacks the parse alone sets it and the group is not
        /// re-read. Button1_Click uses it to choose between update and create.
        /// </summary>
        private bool LoadInEditMode;
        /// <summary>
        /// Group id from the query string. It stays 0 when groupId is missing or not a valid int.
        /// </summary>
        private int Id;
        /// <summary>
        /// Filled by Button1_Click from TextBoxMaxMembers after trimming, so " 25 " gives 25. Blank
        /// or non-numeric text such as "abc" gives 0.
        /// </summary>
        private int MaximumMembers;

        internal static ResourceBundle groupDialogJsBundle;

        /// <summary>
        /// A static constructor runs once per type, so every request shares this one bundle. Its
        /// scripts are listed in the order they are added.
        /// </summary>
        static GroupDialogPage()
        {
            groupDialogJsBundle = new ResourceBundle(
                FileVistaConfiguration.ResManager("groupdialog-combined.js"))
            {
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\Json.js", null },
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\Util.js", null },
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\Common.js", null },
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\GroupDialog.js", null }
            };
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            // Non-administrators get only a localized message. Response.End stops the request, so
            // no later step runs for them.
            if (!User.IsInRole("Administrator"))
            {
                Response.Write(Language.GetEntry("555"));
                Response.End();
            }
            
            if (!String.IsNullOrEmpty(Request.QueryString["groupId"]))
            {
                // A value that is not an int, or is out of int range, is swallowed by the catches
                // below, which leaves the page in add mode with Id 0.
                try
                {
                    Id = int.Parse(Request.QueryString["groupId"]);
                    if (Page.IsPostBack)
                    {
                        LoadInEditMode = true;
                    }
                    else
                    {
                        // LoadForm returns false when no group has this id, so an unknown id falls
                        // through to add mode.
                        LoadInEditMode = LoadForm(Id);
                    }
                }
                catch (FormatException) { }
                catch (OverflowException) { }
            }

            if (LoadInEditMode)
            {
                // UpdateGroup takes no name, so the name cannot change once a group exists.
                GroupName.Enabled = false;
            }
            else
            {
                AddModeForm();
            }

            // Captions and validator text are set only on the first request.
            if (!Page.IsPostBack)
            {
                Button1.Text = Language.GetEntry("551");
                Button2.Text = Language.GetEntry("552");
                Button3.Text = Language.GetEntry("563");
                Button4.Text = Language.GetEntry("564");
                Button5.Text = Language.GetEntry("565");
                Button6.Text = Language.GetEntry("552");
                Button7.Text = Language.GetEntry("566");
                CheckBox1.Text = Language.GetEntry("567");
                ActionBasePath.Value = (string)FileVistaConfiguration.ActionHandlerPath(null).AppendTrailingSlash();

                CheckBoxMaxMembers.Text = Language.GetEntry("725");
                CheckBoxMaxMembers.Attributes["onclick"] = "enableElement('TextBoxMaxMembers', this.checked);";

                RequiredFieldValidator1.ErrorMessage = Language.GetEntry("568");
            }

            // Cleared on every request so a command posted back in this hidden field is not
            // emitted again. Button1_Click runs after PageLoad and sets its own command.
            OnLoadCommand.Value = "";
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, "Css\\Page.css"));
            IncludeJsFile(ResourceManager.GetUrl(groupDialogJsBundle));
        }

        protected void AddModeForm()
        {
        }


        //Opens the InEditModeForm
        protected bool LoadForm(int groupId)
        {
            // Returns false for a missing group so the caller can switch to add mode.
            GroupModel group = ApplicationContext.DataContext.GetGroup(groupId);
            if (group == null)
                return false;

            GroupName.Text = group.Name;
            Description.Text = group.Description;
            // A group with no limit shows an empty box. A limit is written with the invariant
            // culture, so 1000 appears as "1000" whatever the server culture.
            TextBoxMaxMembers.Text = group.MaximumMembers.HasValue ? group.MaximumMembers.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            LoadListBox(groupId);
            return true;
        }

        //Loads the members of this group to the listbox
        protected void LoadListBox(int groupId)
        {
            var strBuilder = new StringBuilder();
            int i = 0;

            foreach (MembershipModel membershipModel in ApplicationContext.DataContext.GroupMembershipGetListByGroupId(groupId))
            {
                strBuilder.Append(membershipModel.UserModel.Name);
                strBuilder.Append(':');
                strBuilder.Append("U" + membershipModel.UserModel.Id + "|" + (membershipModel.IsGroupManager ? "1" : "0"));
                strBuilder.Append('/');
                i++;
            }

            if (i > 0)
            {
                // Drops the '/' left after the last entry. With no members the string stays empty.
                strBuilder.Remove(strBuilder.Length - 1, 1);
            }
            ListBoxValues.Value = strBuilder.ToString();
        }

        /// <summary>
        /// Reverses LoadListBox. "bob:U7|0" is cut after the first ':' to "U7|0", which splits into
        /// "U7" and "0" and gives UserId 7 with IsGroupManager false. Empty segments are skipped,
        /// so an empty field yields no members.
        /// </summary>
        private IEnumerable<MembershipModel> GetListBoxValues()
        {
            var membershipModelList = new List<MembershipModel>();
            foreach (string userMembershipInfo in ListBoxValues.Value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameTypeValue = userMembershipInfo.Split(':')[1].Split('|');
                membershipModelList.Add(new MembershipModel
                {
                    UserId = int.Parse(nameTypeValue[0].Remove(0, 1)),
                    IsGroupManager = nameTypeValue[1] == "1"
                });
            }

            return membershipModelList;
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            bool returnError = false;
            string errorMessage = String.Empty;
            // When validation fails, the method returns before the try, so neither hidden field is
            // written and OnLoadCommand keeps the empty value set in PageLoad.
            if (!Page.IsValid)
                return;
            try
            {
                if (!int.TryParse(TextBoxMaxMembers.Text.Trim(), out this.MaximumMembers))
                    this.MaximumMembers = 0;
                if (LoadInEditMode)
                {
                    // The administrators group may not be saved without members. The list is
                    // reloaded from storage before throwing, so the message appears next to the
                    // stored members.
                    if (Id == ApplicationContext.Settings.AdministratorsGroupId && String.IsNullOrEmpty(ListBoxValues.Value))
                    {
                        LoadListBox(Id);
                        throw new ApplicationException(Language.GetEntry("661"));
                    }
                    // In demo mode the demo administrator's entry is rebuilt. It is dropped from
                    // every other group and kept, or added, as a non-manager in the administrators
                    // group. With administrator id 1 and a posted list "bob:U7|0" for the
                    // administrators group, the result is "bob:U7|0/<name>:U1|0".
                    if (FileVistaConfiguration.Current.DemoMode.Enabled)
                    {
                        string administratorName = FileVistaConfiguration.Current.DemoMode.AdministratorName;
                        int administratorId = FileVistaConfiguration.Current.DemoMode.AdministratorId;
                        bool adminPartOfAdminsGroup = Id == ApplicationContext.Settings.AdministratorsGroupId;
                        bool adminIsMemberOfTheGroup = false;
                        var membershipInformationList = new List<string>();

                        foreach (string userMembershipInfo in ListBoxValues.Value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Reads the user id the same way GetListBoxValues does: the text
                            // between 'U' and '|'.
                            if (int.Parse(userMembershipInfo.Split(':')[1].Split('|')[0].Remove(0,1)) == administratorId)
                            {
                                if (adminPartOfAdminsGroup)
                                {
                                    membershipInformationList.Add(administratorName + ":U" + administratorId + "|0");
                                }
                                adminIsMemberOfTheGroup = true;
                            }
                            else
                            {
                                membershipInformationList.Add(userMembershipInfo);
                            }
                        }

                        if (adminPartOfAdminsGroup && !adminIsMemberOfTheGroup)
                        {
                            membershipInformationList.Add(administratorName + ":U" + administratorId + "|0");
                        }

                        ListBoxValues.Value = String.Join("/", membershipInformationList);
                    }

                    // update group
                    ApplicationContext.DataContext.UpdateGroup(Id, Description.Text, MaximumMembers, GetListBoxValues());
                    // Called only after an update. The create branch does not call it.
                    ApplicationContext.RefreshNotificationTrees();
                }
                else //add
                {
                    // Name clashes are checked against users as well as groups. A clash is
                    // reported through the message path instead of being thrown.
                    if (ApplicationContext.DataContext.UserOrGroupExists(GroupName.Text))
                    {
                        returnError = true;
                        errorMessage = Language.GetEntry("520");
                    }
                    else
                    {
                        // create group
                        ApplicationContext.DataContext.CreateGroup(GroupName.Text, Description.Text, MaximumMembers, GetListBoxValues());
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including the ApplicationException above, becomes the message shown
                // by the dialog.
                returnError = true;
                errorMessage = exception.Message;
            }
            finally
            {
                // "Message" asks the page to show ClientMessage. "RefreshClose" follows a save
                // with no error.
                ClientMessage.Value = errorMessage;
                if (returnError)
                {
                    OnLoadCommand.Value = "Message";
                }
                else
                {
                    OnLoadCommand.Value = "RefreshClose";
                }
            }
        }
    }
}
