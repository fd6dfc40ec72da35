/*
 * Code-behind for a dialog that edits or creates a root folder and its access control list. An
 * administrator works on the whole folder; when a groupID is given, the group's manager works on
 * that group's part only. PageLoad checks the caller, loads the folder through LoadForm and the
 * group's limits through LoadGroupPermissions, and writes them into hidden fields for client
 * script, which edits the list as a delimited string. SerializeAccessControlList and
 * DeserializeAccessControlList convert between that string and a SortedDictionary of AccessControl
 * entries. Button1_Click runs later in the same postback, saves or creates the folder, makes its
 * directories on disk, and tells the client script through OnLoadCommand whether to apply or show
 * an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GleamTech.Web.UI;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.IO;
using System.Web.Configuration;
using System.Text;
using GleamTech.Web;

namespace GleamTech.FileVista
{
    public class RootFolderDialogPage : DialogPage
    {
        public RootFolderDialogPage() { }

        /// <summary>
        /// Permission enum value that SerializeAccessControlList skips, together with Full, when it
        /// writes each member's flag string.
        /// </summary>
        private const int ExcludedPermissionsValue = 2179;

        /// <summary>
        /// True when an existing root folder is being edited; false puts the page in add mode, and
        /// Button1_Click then creates a new folder. On postback it is set from a nonzero
        /// _rootFolderID alone, without rereading the database.
        /// </summary>
        private bool _formLoaded;
        protected int groupID;
        private int _rootFolderID;
        /// <summary>
        /// Group-level quota and allowed file types, filled by LoadGroupPermissions and copied into
        /// hidden fields at the end of PageLoad.
        /// </summary>
        private int _iGQuotaSize;
        private GleamTech.Web.UI.QuotaUnit _iQuotaUnit;
        private string _sGAllowedFileTypes;
        /// <summary>
        /// Stored folder path, kept even when the Path box is blanked in group mode; Button1_Click
        /// uses it to create directories.
        /// </summary>
        private string _sOldPath;
        /// <summary>
        /// Stays true unless LoadGroupPermissions reads a group row, so the administrator view
        /// reports an unlimited group quota.
        /// </summary>
        private bool _bGQuotaUnlimited = true;
        /// <summary>
        /// Number of permission flags exchanged with the client: the enum's name count less two, as
        /// SerializeAccessControlList also leaves out Full and ExcludedPermissionsValue.
        /// </summary>
        private int _iPT = Enum.GetNames(typeof(FileManagerPermissions)).Length - 2;
        private int _iNT = Enum.GetValues(typeof(Notifications)).Length;
        /// <summary>
        /// Group ceiling flag strings, with one '0' or '1' character per permission or
        /// notification; they stay empty until LoadGroupPermissions appends to them.
        /// </summary>
        private string _sGrpPerm = "";
        private string _sGrpNoti = "";

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected HiddenField ClientMessage;
        protected HiddenField OnLoadCommand;
        protected HiddenField RootFolderIDField;
        protected HiddenField GroupIDField;
        protected HiddenField GroupPermissions;
        protected HiddenField GroupQuotaField;
        protected HiddenField GroupAllowedFileTypesField;
        protected HiddenField DefaultPermissions;
        protected HiddenField GroupNotifications;
        protected HiddenField DefaultNotifications;
        protected HiddenField AccessControlList;
        protected HiddenField TextPermissions;
        protected HiddenField TextNotifications;
        protected HiddenField PermissionTypeCount;
        protected HiddenField NotificationTypeCount;
        protected HiddenField ActionUrl;
        protected HiddenField ResourceUrl;
        protected HiddenField FileUltimateResourceUrl;
        protected ValidationSummary ValidationSummary1;
        protected TextBox RFName;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected TextBox Description;
        protected TextBox Path;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Button ButtonLoad;
        protected CheckBox CheckBoxInherit;
        protected Button Button3;
        protected Button Button4;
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
        protected CheckBox NotifyCheckBox0;
        protected CheckBox NotifyCheckBox1;
        protected CheckBox NotifyCheckBox2;
        protected CheckBox NotifyCheckBox3;
        protected CheckBox NotifyCheckBox4;
        protected CheckBox NotifyCheckBox5;
        protected CheckBox NotifyCheckBox6;
        protected CheckBox NotifyCheckBox7;
        protected CheckBox NotifyCheckBox8;
        protected CheckBox NotifyCheckBox9;
        protected CheckBox NotifyCheckBox10;
        protected RadioButton RadioButton1;
        protected RadioButton RadioButton2;
        protected TextBox QuotaSize;
        protected DropDownList QuotaUnit;
        protected RadioButton RadioButton3;
        protected RadioButton RadioButton4;
        protected TextBox AllowedFileTypes;
        protected Button Button7;
        protected Button Button5;
        protected Button Button6;
        protected Button Button1;
        protected Button Button2;

        protected override void PageLoad(object sender, EventArgs e)
        {
             // Both IDs default to 0 when absent, and a non-numeric value makes int.Parse throw. A
             // groupID of 0 selects the whole-folder administrator view.
             groupID = string.IsNullOrEmpty(Request.QueryString["groupID"]) ? 0 : int.Parse(Request.QueryString["groupID"]);
             _rootFolderID = string.IsNullOrEmpty(Request.QueryString["rootFolderID"]) ? 0 : int.Parse(Request.QueryString["rootFolderID"]);
             
             // Administrators always pass. Anyone else must be a Root Folder Manager who manages
             // the requested group, for an existing folder (nonzero ID) that already has an access
             // control entry for that group, so a group can't create a new folder here.
             if (!User.IsInRole("Administrators") && (!User.IsInRole("Root Folder Managers") || !User.Groups.ContainsKey(this.groupID) || !User.Groups[this.groupID].IsManager || (this._rootFolderID == 0 || !ApplicationManager.DataManager.AccessControlOfGroupExists(this._rootFolderID, this.groupID))))
             {
                  // Response.End stops the request here, so nothing below runs for a refused
                  // caller.
                  Response.Write(Language.GetString("AUTHORIZATION_FAILED"));
                  Response.End();
             }
             
             // A zero ID skips loading and leaves _formLoaded false, which selects add mode.
             if (_rootFolderID != 0)
             {
                 // Any exception while loading leaves _formLoaded false, so the page falls back to
                 // add mode.
                 try
                 {
                     // On postback the controls keep their posted values, so the database is not
                     // reread; Button1_Click reloads after saving.
                     if (Page.IsPostBack == true)
                     {
                         this._formLoaded = true;
                     }
                     else
                     {
                         this._formLoaded = LoadForm(_rootFolderID);
                     }
                 }
                 catch { };
             }
             if (_formLoaded == true)
             {
                 // An existing folder's name and path can't be changed here, and the import button
                 // is hidden.
                 Path.Enabled = false;
                 this.RFName.Enabled = false;
                 ButtonLoad.Visible = false;
                 // In group mode the description is locked too, RequiredFieldValidator1 is turned
                 // off, and the group's own limits are read for the client.
                 if (groupID != 0)
                 {
                     Description.Enabled = false;
                     RequiredFieldValidator1.Enabled = false;
                     this.LoadGroupPermissions(this._rootFolderID, this.groupID);
                 }
             }
             else
             {
                 this.AddModeForm();
             }
           
            // Labels, validator messages and configuration hidden fields are set only on the first
            // request; on postbacks the controls' persisted state carries them.
            if (!Page.IsPostBack)
            {
                this.ResourceUrl.Value = ApplicationManager.ResourceUrl;
                CheckBox0.Text = Language.GetString("READ_ONLY");
                CheckBox1.Text = Language.GetString("UPLOAD");
                CheckBox2.Text = Language.GetString("DELETE");
                CheckBox3.Text = Language.GetString("DOWNLOAD");
                CheckBox4.Text = Language.GetString("COPY");
                CheckBox5.Text = Language.GetString("MOVE");
                CheckBox6.Text = Language.GetString("EDIT");
                CheckBox7.Text = Language.GetString("IMAGE_EDIT");
                CheckBox8.Text = Language.GetString("ARCHIVE");
                CheckBox9.Text = Language.GetString("CAN_SEE_FILES_UPLOADED_BY_OTHERS");
                CheckBox10.Text = Language.GetString("RENAME");
                CheckBox11.Text = Language.GetString("CREATE_FOLDER");
                CheckBox12.Text = Language.GetString("CAN_VIEW_HIDDEN_ENTRIES");
                CheckBox13.Text = Language.GetString("CAN_VIEW_PROPERTIES");
                RadioButton1.Text = Language.GetString("UNLIMITED");
                RadioButton2.Text = Language.GetString("CUSTOM_QUOTA");
                NotifyCheckBox0.Text = Language.GetString("FILE_DOWNLOADED");
                NotifyCheckBox1.Text = Language.GetString("FILE_UPLOADED");
                NotifyCheckBox2.Text = Language.GetString("FILE_OVERWROTE");
                NotifyCheckBox3.Text = Language.GetString("FILE_RENAMED");
                NotifyCheckBox4.Text = Language.GetString("FILE_DELETED");
                NotifyCheckBox5.Text = Language.GetString("FILE_COPIED");
                NotifyCheckBox6.Text = Language.GetString("FILE_MOVED");
                NotifyCheckBox7.Text = Language.GetString("FILE_EDITED");
                NotifyCheckBox8.Text = Language.GetString("FOLDER_CREATED");
                NotifyCheckBox9.Text = Language.GetString("FILE_ARCHIVED");
                NotifyCheckBox10.Text = Language.GetString("IMAGE_EDITED");
                Button1.Text = Language.GetString("OK");
                Button2.Text = Language.GetString("CANCEL");
                Button3.Text = Language.GetString("SELECT_ACTOR");
                Button4.Text = Language.GetString("REMOVE_SELECTED_ACTOR");
                Button5.Text = Language.GetString("ADD_ASTERISK_MEMBER");
                Button6.Text = Language.GetString("CANCEL");
                Button7.Text = Language.GetString("ADD_EMAIL_ADDRESS");
                RequiredFieldValidator1.ErrorMessage = Language.GetString("REQUIRED");
                RequiredFieldValidator2.ErrorMessage = Language.GetString("REQUIRED");
                CheckBoxInherit.Text = Language.GetString("INHERIT");
                RadioButton3.Text = Language.GetString("UNLIMITED");
                RadioButton4.Text = Language.GetString("CUSTOM_QUOTA");

                RadioButton1.Attributes["name"] = "LIMIT_GROUP";
                RadioButton2.Attributes["name"] = "LIMIT_GROUP";
                RadioButton3.Attributes["name"] = "LIMIT_MEMBER";
                RadioButton4.Attributes["name"] = "LIMIT_MEMBER";
                CheckBoxInherit.Attributes["name"] = "GROUP_NOTIFICATIONS";
                RFName.Attributes["title"] = "INFO_TEMP_CHARACTERS"; ;
                Path.Attributes["title"] = "INFO_TEMP_CHARACTERS";
                ButtonLoad.Text = Language.GetString("IMPORT_FOLDER_TO_ROOT_FOLDER");

                GroupIDField.Value = groupID.ToString();
                RootFolderIDField.Value = _rootFolderID.ToString();
                // Defaults for a newly added member: every permission flag '1' and every
                // notification flag '0', with the same lengths as the flag strings in
                // AccessControlList.
                DefaultPermissions.Value = new string('1', _iPT);
                DefaultNotifications.Value = new string('0', _iNT);
                TextPermissions.Value = Language.GetString("ACTION");
                TextNotifications.Value = Language.GetString("ACTION");
                ActionUrl.Value = ApplicationManager.ActionUrl;
                FileUltimateResourceUrl.Value = ApplicationManager.FileUltimateResourceUrl;
                // The client needs these counts to split and build flag strings of the right
                // length.
                PermissionTypeCount.Value = _iPT.ToString();
                NotificationTypeCount.Value = _iNT.ToString();
            }

            // Runs on every request. When no group row was read (administrator view or no match),
            // the group ceiling defaults to all '1' flags, so nothing is restricted.
            if (_sGrpPerm == "")
            {
                _sGrpPerm = new string('1', _iPT);
            }

            GroupPermissions.Value = _sGrpPerm;
            if (_sGrpNoti == "")
            {
                _sGrpNoti = new string('1', _iNT);
            }
            GroupNotifications.Value = _sGrpNoti;
            // Same format as a member's quota part in the serialized list: a size of 500 in unit 2
            // gives "Custom;500,2".
            if (_bGQuotaUnlimited)
            {
                GroupQuotaField.Value = "Unlimited";
            }
            else
            {
                GroupQuotaField.Value = "Custom;" + _iGQuotaSize + "," + (int)_iQuotaUnit;
            }
            GroupAllowedFileTypesField.Value = _sGAllowedFileTypes;
            // Cleared on every load; Button1_Click, which runs after PageLoad in the same
            // postback, sets it to "apply" or "showMessage".
            OnLoadCommand.Value = "";
        }

        /// <summary>
        /// Bundles the dialog's stylesheets into one composite resource and its scripts into
        /// another, then links both into the page.
        /// </summary>
        protected override void PagePreRender(object sender, EventArgs e)
        {
            string dialogElements = ApplicationManager.GetResourceKey("css/dialogElements.css");
            // A bundle is registered only when ResourceHandler doesn't yet hold it under that key;
            // later requests just look it up and emit its URL.
            if (ResourceHandler.GetCompositeResource(dialogElements) == null)
            {
                CompositeResource resource = new CompositeResource(dialogElements, null);
                resource.AddResource(FileManager.ResourceEmbedded, "GleamTech.FileVista.Samples.Default_Default.css", null);
                resource.AddResource(ApplicationManager.ResourceEmbedded, "GleamTech.FileVista.Samples.RootFolderDialogPage.css", null);
                resource.AddResource(ApplicationManager.ResourceEmbedded, "GleamTech.FileVista.Samples.VistaDBDialog_Modern.css", null);
                ResourceHandler.RegisterCompositeResource(resource);
            }

            IncludeCssFile(ResourceHandler.GetResourceUrl(dialogElements));

            string scriptKey = ApplicationManager.GetResourceKey("js/rootFolderDialog.js");
            if (ResourceHandler.GetCompositeResource(scriptKey) == null)
            {
                CompositeResource resource = new CompositeResource(scriptKey, null);
                resource.AddResource(FileManager.ResourceEmbedded, "GleamTech.FileVista.Samples.Scripts.FileManager.js", null);
                resource.AddResource(FileManager.ResourceEmbedded, "GleamTech.FileVista.Samples.Globalization.FileManager.en-US.js", null);
                resource.AddResource(FileManager.ResourceEmbedded, "GleamTech.FileVista.Samples.Scripts.Action.js", null);
                resource.AddResource(ApplicationManager.ResourceEmbedded, "GleamTech.FileVista.Samples.RootFolderDialogH.js", null);
                resource.AddResource(ApplicationManager.ResourceEmbedded, "GleamTech.FileVista.Samples.RootFolderDialog.js", null);
                resource.AddResource(ApplicationManager.ResourceEmbedded, "GleamTech.FileVista.Samples.RootFolderDialog.en-US.js", null);
                ResourceHandler.RegisterCompositeResource(resource);
            }
            IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(scriptKey), false);

        }

        protected void AddModeForm()
        {
        }

        /// <summary>
        /// Reads the folder's name, path and description from columns 0 to 2. If the row exists, it
        /// also fills AccessControlList with the serialized list. Returns whether the row was
        /// found.
        /// </summary>
        protected bool LoadForm(int rootFolderID)
        {
            DbParameter parameter = ApplicationManager.DataManager.CreateParameter();
            parameter.ParameterName = "@rootFolderID";
            parameter.DbType = DbType.Int32;
            parameter.Value = rootFolderID;
            DbDataReader reader = ApplicationManager.DataManager.ExecuteSelect(DataManager.SqlStatements.SelectRootFolder, new[] { parameter });
            bool loaded;
            using (reader)
            {
                if (reader.Read())
                {
                    loaded = true;

                    this.RFName.Text = reader.GetString(0);
                    _sOldPath = reader.GetString(1);
                    // Group mode shows an empty path, but _sOldPath keeps the stored one for
                    // directory creation.
                    if (groupID != 0)
                        this.Path.Text = "";
                    else
                        this.Path.Text = _sOldPath;
                    this.Description.Text = reader.GetString(2);
                }
                else
                {
                    loaded = false;
                }
            }

            if (loaded)
            {
                SortedDictionary<string, AccessControl> acl;
                // The administrator view loads every entry; group mode loads only what this group
                // and user may see.
                if (groupID == 0)
                {
                    acl = ApplicationManager.DataManager.GetRootFolderAccessControl(rootFolderID);
                }
                else
                {
                    acl = ApplicationManager.DataManager.GetRootFolderAccessControlByGroup(rootFolderID, groupID, User.ID);
                }
                this.AccessControlList.Value = SerializeAccessControlList(acl);
            }

            return loaded;
        }

        /// <summary>
        /// Builds the string the client script edits. Entries are joined by '!', and an entry is
        /// its name, '?', then members joined by '/'. Each member is its name, ':', G or U plus its
        /// ID, then '|'-separated permission flags, quota, allowed file types and notification
        /// flags. Example: entry Docs with group Sales (ID 5), unlimited quota and types *.txt
        /// gives "Docs?Sales:G5|P|Unlimited|*.txt|N", where P and N are the flag strings.
        /// </summary>
        protected string SerializeAccessControlList(SortedDictionary<string, AccessControl> accessControlList)
        {
            StringBuilder acl = new StringBuilder();
            foreach (var item in accessControlList)
            {
                string memberName = item.Key;
                AccessControl accessControl = item.Value;

                acl.Append(memberName);
                acl.Append('?');

                foreach (var kv in accessControl.Members)
                {
                    string memberName2 = kv.Key; //User name or group name
                    AccessControlMember acm = kv.Value;

                    acl.Append(memberName2);
                    acl.Append(':');
                    acl.Append(acm.IsGroup ? 'G' : 'U');
                    acl.Append(acm.ID);
                    acl.Append('|');

                    // One character per enum value in Enum.GetValues order, '1' when all of that
                    // value's bits are set; skipping Full and ExcludedPermissionsValue makes the
                    // string shorter than the enum's value count.
                    foreach (FileManagerPermissions permissionType in Enum.GetValues(typeof(FileManagerPermissions)))
                    {
                        if ((int)permissionType == ExcludedPermissionsValue)
                            continue;
                        if (permissionType == FileManagerPermissions.Full)
                            continue;
                        acl.Append((acm.Permissions & permissionType) == permissionType ? '1' : '0');
                    }
                    acl.Append('|');
                    if (acm.QuotaUnlimited)
                    {
                        acl.Append("Unlimited");
                    }
                    else
                    {
                        acl.Append("Custom;");
                        acl.Append(acm.QuotaSize);
                        acl.Append(',');
                        acl.Append((int)acm.QuotaUnit);
                    }
                    acl.Append('|');
                    acl.Append(acm.AllowedFileTypes);
                    acl.Append('|');
                    // Notification flags are written for every enum value, with no exclusions.
                    foreach (Notifications notificationType in Enum.GetValues(typeof(Notifications)))
                    {
                        acl.Append((acm.Notifications & notificationType) == notificationType ? '1' : '0');
                    }

                    acl.Append('/');
                }

                // Drops the trailing '/' only when a member was written, so an entry with no
                // members serializes as "Name?".
                if (accessControl.Members.Count > 0)
                {
                    acl.Remove(acl.Length - 1, 1); //remove last '/'
                }

                acl.Append('!');
            }

            // Drops the final '!'; an empty dictionary gives an empty string.
            if (accessControlList.Count > 0)
            {
                acl.Remove(acl.Length - 1, 1);
            }

            return acl.ToString();
        }

        /// <summary>
        /// Reverses SerializeAccessControlList for the string posted back from the client, tagging
        /// each entry with rootFolderID. Malformed input (a missing '?' or ':', or non-numeric IDs
        /// or quota parts) throws, and so does a repeated entry or member name in Add;
        /// Button1_Click turns these into the shown error message.
        /// </summary>
        protected SortedDictionary<string, AccessControl> DeserializeAccessControlList(int rootFolderID, string serializedValue)
        {
            var result = new SortedDictionary<string, AccessControl>();

            // RemoveEmptyEntries makes an empty string produce an empty dictionary.
            string[] serializedAccessControls = serializedValue.Split(new string[] { "!" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string serializedAccessControl in serializedAccessControls)
            {
                string[] serializedAccessControlParts = serializedAccessControl.Split(new char[] { '?' });
                string memberName = serializedAccessControlParts[0];
                string serializedMembers = serializedAccessControlParts[1];

                var accessControl = new AccessControl(rootFolderID, memberName);
                result.Add(memberName, accessControl);

                string[] serializedMemberList = serializedMembers.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                Array.ForEach(serializedMemberList, serializedMember =>
                    {
                        string[] serializedMemberParts = serializedMember.Split(new char[] { ':' });
                        string memberName2 = serializedMemberParts[0];
                        string[] memberParts = serializedMemberParts[1].Split(new char[] { '|' });
                        // The ID follows the one-letter prefix: "G12" gives group ID 12, and
                        // anything not starting with G is a user.
                        int memberID = int.Parse(memberParts[0].Substring(1));
                        bool isGroup = memberParts[0].StartsWith("G");

                        FileManagerPermissions permissions = 0;
                        // Character i sets bit 2^i, so "101" gives 1 | 4 = 5.
                        for (int i = 0; i < memberParts[1].Length; i++)
                        {
                            if (memberParts[1][i] == '1')
                                permissions |= (FileManagerPermissions)Math.Pow(2, i);
                        }

                        // A quota of "Custom;500,2" splits on ';' and ',' into Custom, 500 and 2,
                        // giving size 500 and unit 2; an unlimited member keeps size 0 and unit
                        // KB.
                        bool isUnlimited = memberParts[2] == "Unlimited";
                        int quotaSize = 0;
                        GleamTech.Web.UI.QuotaUnit quotaUnit = GleamTech.Web.UI.QuotaUnit.KB;
                        if (!isUnlimited)
                        {
                            string[] quotaParts = memberParts[2].Split(new char[] { ';', ',' });
                            quotaSize = int.Parse(quotaParts[1]);
                            quotaUnit = (GleamTech.Web.UI.QuotaUnit)int.Parse(quotaParts[2]);
                        }

                        string allowedFileTypes = memberParts[3];

                        Notifications notifications = 0;
                        for (int i = 0; i < memberParts[4].Length; i++)
                        {
                            if (memberParts[4][i] == '1')
                                notifications |= (Notifications)Math.Pow(2, i);
                        }

                        var accessControlMember = new AccessControlMember(memberID, isGroup, permissions, isUnlimited, quotaSize, quotaUnit, allowedFileTypes, notifications);
                        accessControl.Members.Add(memberName2, accessControlMember);
                    });
            }

            return result;
        }

        /// <summary>
        /// Reads this group's limits for the folder into the group fields that PageLoad copies into
        /// hidden fields. Column layout: 0 unlimited flag, 1 quota size, 2 quota unit (nulls read
        /// as 0), 3 allowed file types, then _iPT permission booleans from column 4, then _iNT
        /// notification booleans. With _iPT of 14, notifications start at column 18.
        /// </summary>
        protected void LoadGroupPermissions(int rootFolderID, int groupID)
        {
            DbParameter parameter = ApplicationManager.DataManager.CreateParameter();
            parameter.ParameterName = "@rootFolderID";
            parameter.DbType = DbType.Int32;
            parameter.Value = rootFolderID;

            DbParameter parameter1 = ApplicationManager.DataManager.CreateParameter();
            parameter1.ParameterName = "@groupID";
            parameter1.DbType = DbType.Int32;
            parameter1.Value = groupID;
            DbDataReader reader = ApplicationManager.DataManager.ExecuteSelect(DataManager.SqlStatements.SelectAccessControlByGroupAndRootFolder, new[] { parameter, parameter1 });

            using (reader)
            {
                if (reader.Read())
                {

                    this._bGQuotaUnlimited = reader.GetBoolean(0);
                    this._iGQuotaSize = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                    this._iQuotaUnit = reader.IsDBNull(2) ? 0 : (GleamTech.Web.UI.QuotaUnit)reader.GetInt32(2);
                    this._sGAllowedFileTypes = reader.GetString(3);

                    // Appends to the strings, which start empty on each request from their field
                    // initializers; with no row they stay empty and PageLoad fills in its
                    // defaults.
                    for (int i = 0; i < _iPT; i++)
                    {
                        this._sGrpPerm += reader.GetBoolean(i + 4) ? "1" : "0";
                    }

                    for (int i = 0; i < _iNT; i++)
                    {
                        this._sGrpNoti += reader.GetBoolean(i + _iPT + 4) ? "1" : "0";
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Saves the dialog, and does nothing unless page validation passed. In edit mode it
        /// rebuilds the list from AccessControlList and updates the folder; otherwise it creates a
        /// new one. It then reloads notification bindings, makes sure the folder's directories
        /// exist, and reports any error through ClientMessage.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            bool hasError = false;
            string errorMessage = string.Empty;
            if (Page.IsValid)
            {
                try
                {
                    if (_formLoaded)
                    {
                        SortedDictionary<string, AccessControl> acl = DeserializeAccessControlList(_rootFolderID, this.AccessControlList.Value);

                        // In demo mode a user member built from the DemoAllowedFileType setting
                        // (ID;name, with a built-in fallback) is forced into the entry named by
                        // the empty string. It gets Full permissions, unlimited quota and no
                        // notifications, and replaces any member of the same name.
                        if (WebConfigurationManager.AppSettings["DemoMode"] == "1")
                        {
                            string[] demoAllowedFT = (WebConfigurationManager.AppSettings["DemoAllowedFileType"] ?? "239;leave_this_empty").Split(';');
                            int memberIDx = int.Parse(demoAllowedFT[0].Trim());
                            string groupNamex = demoAllowedFT[1].Trim();

                            AccessControlMember acmx = new AccessControlMember(memberIDx, false, GleamTech.Web.UI.FileManagerPermissions.Full, true, 0, GleamTech.Web.UI.QuotaUnit.KB, string.Empty, (Notifications)0);

                            if (!acl.ContainsKey(string.Empty))
                            {
                                acl.Add(string.Empty, new AccessControl(_rootFolderID, string.Empty));
                            }
                            acl[string.Empty].Members[groupNamex] = acmx;
                        }

                        // Administrators also save the description; group mode updates only this
                        // group's part for the current user.
                        if (groupID == 0)
                        {
                            ApplicationManager.DataManager.UpdateRootFolder(_rootFolderID, Description.Text, acl);
                        }
                        else
                        {
                            ApplicationManager.DataManager.UpdateGroupRootFolder(_rootFolderID, acl, groupID, User.ID);
                        }

                        // Rereading sets _sOldPath to the stored path before the directory step
                        // below, since PageLoad skips LoadForm on postback.
                        LoadForm(_rootFolderID);
                    }
                    else
                    {
                        // New folders are refused in demo mode and when the name is already in
                        // use.
                        if (WebConfigurationManager.AppSettings["DemoMode"] == "1")
                        {
                            throw new ApplicationException(Language.GetString("NO_NEW_ROOT_FOLDER"));
                        }
                        else
                        {
                            if (ApplicationManager.DataManager.RootFolderExists(RFName.Text))
                            {
                                throw new ApplicationException(Language.GetString("FOLDER_EXISTS"));
                            }
                            else
                            {
                                // The new ID replaces _rootFolderID, so the member lookups below
                                // target the new folder.
                                this._rootFolderID = ApplicationManager.DataManager.CreateRootFolder(RFName.Text, Path.Text, Description.Text, DeserializeAccessControlList(_rootFolderID, this.AccessControlList.Value));
                                this._sOldPath = Path.Text;
                            }
                        }
                    }

                    // Runs after either save, so the bindings are rebuilt from the updated lists.
                    ApplicationManager.LoadNotificationBindings();
                    try
                    {
                        // A path containing %AppData% (matched in any case) is a template: one
                        // directory is made per member name returned for the folder, group-scoped
                        // in group mode. For example, a path ending in Users\%AppData% with
                        // members Sales and Support yields Users\Sales and Users\Support.
                        _sOldPath = GleamTech.Web.UI.FileManagerFolder.GetPhysicalPath(_sOldPath);
                        if (_sOldPath.IndexOf("%AppData%", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            IEnumerable<string> roots;
                            if (groupID == 0)
                            {
                                roots = ApplicationManager.DataManager.GetRootFolderMemberNames(_rootFolderID);
                            }
                            else
                            {
                                roots = ApplicationManager.DataManager.GetRootFolderMemberNamesByGroup(_rootFolderID, groupID, User.ID);
                            }

                            foreach (var root in roots)
                            {
                                var realRoot = Regex.Replace(_sOldPath, @"%AppData%", root, RegexOptions.IgnoreCase);
                                if (!Directory.Exists(realRoot))
                                    Directory.CreateDirectory(realRoot);
                            }
                        }
                        else
                        {
                            if (!Directory.Exists(_sOldPath))
                                Directory.CreateDirectory(_sOldPath);
                        }
                    }
                    catch
                    {
                        // A directory failure reports UNABLE_CREATE_DIRECTORY, while the database
                        // changes above stay saved.
                        hasError = true;
                        errorMessage = Language.GetString("UNABLE_CREATE_DIRECTORY");
                    }
                }
                catch (Exception eR)
                {
                    hasError = true;
                    errorMessage = eR.Message;
                }
                finally
                {
                    // Always runs: an empty message with "apply", or the error text with
                    // "showMessage", for the client script to act on once the page reloads.
                    ClientMessage.Value = errorMessage;
                    if (hasError)
                    {
                        OnLoadCommand.Value = "showMessage";
                    }
                    else
                    {
                        OnLoadCommand.Value = "apply";
                    }
                }
            }
        }
    }
}
