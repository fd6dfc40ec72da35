/*
 * Serves the dialog where administrators create or edit a root folder and where group managers
 * edit their own group's access control on an existing root folder. PageLoad works out the folder
 * and group ids, checks the caller's role and, on the first request, fills the form and loads the
 * folder. The access control lists travel as a serialized string: they come from the posted form
 * or from LoadRootFolder, and OnSubmit deserializes them before saving. For group edits,
 * RestrictToGroupAccessControlEntry first clamps every entry to the group's own entry. OnSubmit
 * reports its outcome to client script through the ClientMessage and OnLoadCommand hidden fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI.HtmlControls;
using GleamTech.FileVista.Models;
using System.Linq;
using GleamTech.FileSystems;
using GleamTech.Web.UI;
using PermissionTypes = GleamTech.Web.UI.FileManagerPermissions;
using GleamTech.IO;
using GleamTech.AspNet;

namespace GleamTech.FileVista.Web
{
	public class RootFolderDialogPage : DialogPage
	{
		/// <summary>
		/// Zero means a new root folder is being created, and any other value means an existing one
		/// is being edited.
		/// </summary>
		protected int RootFolderId;

		/// <summary>
		/// Zero means an administrator edit with no group scope; otherwise reads and saves are
		/// limited to this group's entry.
		/// </summary>
		protected int GroupId;

		/// <summary>
		/// Comes from the posted "PostedAccessControlLists" field, or "{}" when that is empty;
		/// LoadRootFolder replaces it with the stored lists on the first request.
		/// </summary>
		protected string SerializedAccessControlLists;

		protected string SerializedGroupAccessControlEntry;

		/// <summary>
		/// These name maps and JSON strings are rebuilt by InitializeEnumNames on every request,
		/// because each request gets a new page instance.
		/// </summary>
		protected Dictionary<string, string> PermissionSetNames;

		protected Dictionary<string, string> PermissionNames;

		protected Dictionary<string, string> NotificationSetNames;

		protected Dictionary<string, string> NotificationNames;

		protected Dictionary<string, string> QuotaUnitNamesAndValues;

		protected string PermissionSetsJsonObject;

		protected string PermissionsJsonObject;

		protected string NotificationSetsJsonObject;

		protected string NotificationsJsonObject;

		/// <summary>
		/// Acts as the ceiling that RestrictToGroupAccessControlEntry applies to each entry; it is
		/// null when GroupId is 0.
		/// </summary>
		private AccessControlEntryModel groupAccessControlEntry;

		protected string LocationTooltipImageSrc;

		protected bool DemoMode;

		internal static ResourceBundle CssBundle;

		internal static ResourceBundle JsBundle;

		/// <summary>
		/// Runs once, before the first use of the class, so both bundles are built a single time
		/// and shared by all requests.
		/// </summary>
		static RootFolderDialogPage()
		{
			ResourceBundle cssBundle = new ResourceBundle(FileVistaConfiguration.ResManager("rootfolderdialog-combined.css"));
			cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\TreeView.css", null);
			cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\ModalDialog.css", null);
			cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\Page.css", null);
			cssBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Css\\TabPanel.css", null);
			CssBundle = cssBundle;

			ResourceBundle jsBundle = new ResourceBundle(FileVistaConfiguration.ResManager("rootfolderdialog-combined.js"));
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Json.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Util.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\IScroll.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\TreeView.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\ModalDialog.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\TabPanel.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\ToolTip.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Common.js", null);
			jsBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\RootFolderDialog.js", null);
			JsBundle = jsBundle;
		}

		protected HtmlForm form1;

		protected System.Web.UI.WebControls.HiddenField ClientMessage;

		protected System.Web.UI.WebControls.HiddenField OnLoadCommand;

		protected System.Web.UI.WebControls.HiddenField ActionBasePath;

		protected System.Web.UI.WebControls.HiddenField ResourceBasePath;

		protected System.Web.UI.WebControls.HiddenField FileUltimateResourceBasePath;

		/// <summary>
		/// Carries the id returned by CreateRootFolder across later postbacks, because the query
		/// string has no rootFolderId for a new folder.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField NewRootFolderId;

		/// <summary>
		/// Holds the raw location value that is saved, while CensoredLocation only shows the
		/// censored text.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField Location;

		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;

		protected System.Web.UI.WebControls.TextBox RFName;

		protected System.Web.UI.WebControls.RequiredFieldValidator NameValidator;

		protected System.Web.UI.WebControls.RegularExpressionValidator NameValidator2;

		protected System.Web.UI.WebControls.TextBox Description;

		protected System.Web.UI.WebControls.TextBox CensoredLocation;

		protected System.Web.UI.WebControls.Button ChooseLocationButton;

		protected System.Web.UI.WebControls.RequiredFieldValidator LocationValidator;

		protected System.Web.UI.WebControls.Button SubmitButton;

		protected override void PageLoad(object sender, EventArgs e)
		{
			// Example: with no rootFolderId in the query and an empty hidden field the id is 0
			// (create mode); after folder 7 is created the hidden field holds "7", so the next
			// postback edits folder 7.
			RootFolderId = (string.IsNullOrEmpty(Request.QueryString["rootFolderId"]) ? (string.IsNullOrEmpty(NewRootFolderId.Value) ? 0 : int.Parse(NewRootFolderId.Value)) : int.Parse(Request.QueryString["rootFolderId"]));
			GroupId = (string.IsNullOrEmpty(Request.QueryString["groupId"]) ? 0 : int.Parse(Request.QueryString["groupId"]));
			SerializedAccessControlLists = (string.IsNullOrEmpty(Request.Form["PostedAccessControlLists"]) ? "{}" : Request.Form["PostedAccessControlLists"]);
			// A non-administrator gets through only as a manager of the given group, editing an
			// existing folder on which that group already has access control. Otherwise the
			// message is written and Response.End stops processing.
			if (!User.IsInRole("Administrator"))
			{
				if (!User.IsInRole("GroupManager") || !User.Groups.ContainsKey(GroupId) || !User.Groups[GroupId].IsManager || RootFolderId == 0 || !ApplicationContext.DataContext.AccessControlOfGroupExists(RootFolderId, GroupId))
				{
					Response.Write(Language.GetEntry("555"));
					Response.End();
				}
			}
			DemoMode = FileVistaConfiguration.Current.DemoMode.Enabled;
			groupAccessControlEntry = ((GroupId == 0) ? null : ApplicationContext.DataContext.GetRootAccessControlEntryOfGroup(RootFolderId, GroupId));
			SerializedGroupAccessControlEntry = AccessControlSerializer.SerializeGroupEntry(groupAccessControlEntry);
			// Control setup runs only on the first request, because on postbacks the controls keep
			// their values from view state.
			if (!base.Page.IsPostBack)
			{
				ResourceBasePath.Value = FileVistaConfiguration.ResourceBasePath;
				ActionBasePath.Value = FileVistaConfiguration.ActionHandlerPath(null).AppendTrailingSlash();
				FileUltimateResourceBasePath.Value = FileVistaConfiguration.FileUltimateResourceBasePath;
				NameValidator.ErrorMessage = Language.GetEntry("568");
				CensoredLocation.Attributes.Add("readonly", "true");
				ChooseLocationButton.Text = Language.GetEntry("Label.Choose") + "...";
				LocationValidator.ErrorMessage = Language.GetEntry("590");
				RFName.Attributes["onchange"] = "onNameChange(this)";
				SubmitButton.Text = Language.GetEntry("551");
				// An existing folder gets its stored values, and then its fixed fields are locked.
				if (RootFolderId != 0)
				{
					LoadRootFolder();
					DisableFixedFields();
				}
			}
			InitializeEnumNames();
			// Cleared on every request, so a client command is sent only when OnSubmit sets one.
			OnLoadCommand.Value = "";
			LocationTooltipImageSrc = new ForwardSlashPath(FileVistaConfiguration.ResourceBasePath).Append("images/icons16/tooltip.png");
		}

		protected override void PagePreRender(object sender, EventArgs e)
		{
			IncludeCssFile(ResourceManager.GetUrl(CssBundle));
			IncludeJsFile(ResourceManager.GetUrl(JsBundle));
		}

		protected void OnSubmit(object sender, EventArgs e)
		{
			// If any validator failed, the hidden fields are left unchanged and nothing is saved.
			if (!base.Page.IsValid)
			{
				return;
			}
			// The finally block always writes the result: "RefreshClose" with an empty message on
			// success, or "Message" with the exception text on failure.
			bool failed = false;
			string text = string.Empty;
			try
			{
				List<AccessControlListModel> accessControlLists = AccessControlSerializer.Deserialize(SerializedAccessControlLists);
				if (RootFolderId != 0)
				{
					if (DemoMode)
					{
						// The feature-tests folder may be edited in demo mode only when
						// FeatureTestsEdit allows it.
						if (RootFolderId == FileVistaConfiguration.Current.DemoMode.FeatureTestsId)
						{
							if (!FileVistaConfiguration.Current.DemoMode.FeatureTestsEdit)
							{
								throw new ApplicationException(Language.GetEntry("Message.Error.FeatureTests"));
							}
						}
						else
						{
							// For other demo folders the root list is rewritten. Entries for the
							// demo administrator user and for the administrators group are
							// removed, and one entry for the demo administrator is added with a
							// fixed permission mask.
							int demoModeAdministratorId = FileVistaConfiguration.Current.DemoMode.AdministratorId;
							AccessControlListModel accessControlListModel = accessControlLists.Find((AccessControlListModel o) => o.Path == AccessControlListModel.RootPath);
							// If no list exists for the root path, a non-inheriting one is created
							// so the demo administrator entry has a place to go.
							if (accessControlListModel == null)
							{
								accessControlListModel = new AccessControlListModel
								{
									Path = AccessControlListModel.RootPath,
									Inherit = false,
									AccessControlEntryModels = new List<AccessControlEntryModel>()
								};
								accessControlLists.Add(accessControlListModel);
							}
							int administratorsGroupId = ApplicationContext.Settings.AdministratorsGroupId;
							accessControlListModel.AccessControlEntryModels.RemoveAll((AccessControlEntryModel o) => o.UserId == demoModeAdministratorId || o.GroupId == administratorsGroupId);
							accessControlListModel.AccessControlEntryModels.Add(new AccessControlEntryModel
							{
								UserId = demoModeAdministratorId,
								AllowedPermissions = 1073774591
							});
						}
					}
					if (GroupId == 0)
					{
						// In demo mode the location is passed as null rather than the posted
						// value.
						ApplicationContext.DataContext.UpdateRootFolder(RootFolderId, DemoMode ? null : Location.Value, Description.Text, accessControlLists);
					}
					else
					{
						// The posted entries are clamped to the group's entry before saving, so a
						// manager cannot grant more than the group itself has.
						RestrictToGroupAccessControlEntry(accessControlLists);
						ApplicationContext.DataContext.UpdateRootFolderOfGroup(RootFolderId, accessControlLists, GroupId, User.ModelId, ApplicationContext.Settings.AdministratorsGroupId);
					}
				}
				else
				{
					if (DemoMode)
					{
						// New root folders cannot be created in demo mode.
						throw new ApplicationException(Language.GetEntry("591"));
					}
					// A folder name that already exists is rejected before anything is created.
					if (ApplicationContext.DataContext.RootFolderExists(RFName.Text))
					{
						throw new ApplicationException(Language.GetEntry("522"));
					}
					RootFolderId = ApplicationContext.DataContext.CreateRootFolder(RFName.Text, Location.Value, Description.Text, accessControlLists);
					// Storing the new id means the next postback takes the edit branch instead of
					// creating a second folder.
					NewRootFolderId.Value = RootFolderId.ToString(CultureInfo.InvariantCulture);
					DisableFixedFields();
				}
				// Runs only when the save above did not throw.
				ApplicationContext.RefreshNotificationTrees();
			}
			catch (Exception ex)
			{
				failed = true;
				// Any exception, including the ApplicationExceptions thrown above, becomes the
				// message shown to the user.
				text = ex.Message;
			}
			finally
			{
				ClientMessage.Value = text;
				OnLoadCommand.Value = (failed ? "Message" : "RefreshClose");
			}
		}

		private void InitializeEnumNames()
		{
			PermissionSetNames = new Dictionary<string, string>();
			// Each callback maps the enum name it receives to a localized label whose key is a
			// prefix plus that name. A repeated name would make Dictionary.Add throw.
			PermissionSetsJsonObject = EnumUtil.Serialize(delegate(string enumName, PermissionSetType enumValue)
			{
				PermissionSetNames.Add(enumName, Language.GetEntry("FileVista.PermissionSet." + enumName));
			}, true, false);
			PermissionNames = new Dictionary<string, string>();
			PermissionsJsonObject = EnumUtil.Serialize(delegate(string enumName, PermissionTypes enumValue)
			{
				PermissionNames.Add(enumName, Language.GetEntry("FileVista.Permission." + enumName));
			}, false, false);
			NotificationSetNames = new Dictionary<string, string>();
			NotificationSetsJsonObject = EnumUtil.Serialize(delegate(string enumName, NotificationSetType enumValue)
			{
				NotificationSetNames.Add(enumName, Language.GetEntry("FileVista.NotificationSet." + enumName));
			}, true, false);
			NotificationNames = new Dictionary<string, string>();
			NotificationsJsonObject = EnumUtil.Serialize(delegate(string enumName, NotificationTypes enumValue)
			{
				NotificationNames.Add(enumName, Language.GetEntry("FileVista.Notification." + enumName));
			}, false, false);
			// Maps each unit's name to its numeric value as a string, because the "D" format gives
			// the underlying integer rather than the name.
			QuotaUnitNamesAndValues = new Dictionary<string, string>
			{
				{
					ByteSizeUnit.Bytes.ToString(),
					ByteSizeUnit.Bytes.ToString("D")
				},
				{
					ByteSizeUnit.KB.ToString(),
					 ByteSizeUnit.KB.ToString("D")
				},
				{
					ByteSizeUnit.MB.ToString(),
					 ByteSizeUnit.MB.ToString("D")
				},
				{
					ByteSizeUnit.GB.ToString(),
					 ByteSizeUnit.GB.ToString("D")
				}
			};
		}

		private void LoadRootFolder()
		{
			RootFolderModel rootFolder = ApplicationContext.DataContext.GetRootFolder(RootFolderId);
			// An unknown id leaves the form fields as they are.
			if (rootFolder == null)
			{
				return;
			}
			RFName.Text = rootFolder.Name;
			// Group managers never receive the folder location, so both the shown and the hidden
			// location are blank for them.
			CensoredLocation.Text = ((GroupId != 0) ? "" : ((string)((GleamTech.FileSystems.Location)rootFolder.Location).ToCensoredString()));
			Location.Value = ((GroupId != 0) ? "" : rootFolder.Location);
			Description.Text = rootFolder.Description;
			// Administrators get every entry on the folder. Group edits get the entries scoped by
			// the group, the current user and the administrators group id.
			IEnumerable<AccessControlEntryModel> accessControlEntries = ((GroupId == 0) ? ApplicationContext.DataContext.GetAccessControlEntriesOfRootFolder(RootFolderId) : ApplicationContext.DataContext.GetAccessControlEntryModelsOfRoot(RootFolderId, GroupId, User.ModelId, ApplicationContext.Settings.AdministratorsGroupId));
			SerializedAccessControlLists = AccessControlSerializer.Serialize(accessControlEntries);
		}

		/// <summary>
		/// Once a folder exists its name is locked. For group or demo edits the location,
		/// description and location validator are also disabled; the validator must go because the
		/// location stays blank for group managers and would otherwise fail the required check.
		/// </summary>
		private void DisableFixedFields()
		{
			RFName.Enabled = false;
			if (GroupId != 0 || DemoMode)
			{
				CensoredLocation.Enabled = false;
				ChooseLocationButton.Enabled = false;
				Description.Enabled = false;
				LocationValidator.Enabled = false;
			}
		}

		/// <summary>
		/// Changes the given entries in place, so the caller saves the clamped values.
		/// </summary>
		private void RestrictToGroupAccessControlEntry(IEnumerable<AccessControlListModel> accessControlLists)
		{
			foreach (AccessControlListModel accessControlList in accessControlLists)
			{
				foreach (AccessControlEntryModel accessControlEntryModel in accessControlList.AccessControlEntryModels)
				{
					// Clears any bit the group denies; for example, allowed 1011 with group-denied
					// 0010 becomes 1001.
					accessControlEntryModel.AllowedPermissions &= ~groupAccessControlEntry.DeniedPermissions;
					accessControlEntryModel.AllowedNotifications &= ~groupAccessControlEntry.DeniedNotifications;
					ByteSizeValue entryQuota = null;
					// A quota exists only when both its size and its unit are set.
					if (accessControlEntryModel.QuotaSize.HasValue && accessControlEntryModel.QuotaUnit.HasValue)
					{
						entryQuota = new ByteSizeValue(accessControlEntryModel.QuotaSize.Value, (ByteSizeUnit)accessControlEntryModel.QuotaUnit.Value);
					}
					ByteSizeValue groupQuota = null;
					if (groupAccessControlEntry.QuotaSize.HasValue && groupAccessControlEntry.QuotaUnit.HasValue)
					{
						groupQuota = new ByteSizeValue(groupAccessControlEntry.QuotaSize.Value, (ByteSizeUnit)groupAccessControlEntry.QuotaUnit.Value);
					}
					// When both the entry and the group limit disk usage, the smaller quota in
					// bytes wins; for example, an entry at 2 GB with a group at 500 MB becomes 500
					// MB.
					if (accessControlEntryModel.LimitDiskUsage == true && groupAccessControlEntry.LimitDiskUsage == true)
					{
						if (groupQuota != null && entryQuota != null && groupQuota.SizeInBytes < entryQuota.SizeInBytes)
						{
							entryQuota = groupQuota;
						}
					}
					else if (groupAccessControlEntry.LimitDiskUsage == true && groupQuota != null)
					{
						accessControlEntryModel.LimitDiskUsage = true;
						entryQuota = groupQuota;
					}
					// The quota is written back only when one was found, so an entry without a
					// quota keeps its null size and unit.
					if (entryQuota != null)
					{
						accessControlEntryModel.QuotaSize = (int)entryQuota.Size;
						accessControlEntryModel.QuotaUnit = (int)entryQuota.Unit;
					}
					// Parse can return null; each use below checks for null first.
					FileTypeSet allowedFileTypes = FileTypeSet.Parse(accessControlEntryModel.AllowedFileTypes);
					FileTypeSet deniedFileTypes = FileTypeSet.Parse(accessControlEntryModel.DeniedFileTypes);
					FileTypeSet groupAllowedFileTypes = FileTypeSet.Parse(groupAccessControlEntry.AllowedFileTypes);
					FileTypeSet groupDeniedFileTypes = FileTypeSet.Parse(groupAccessControlEntry.DeniedFileTypes);
					// When both restrict file types, the group-denied types are removed from the
					// entry's allowed set, and the entry's denied set is kept.
					if (accessControlEntryModel.RestrictFileTypes == true && groupAccessControlEntry.RestrictFileTypes == true)
					{
						if (allowedFileTypes != null && groupDeniedFileTypes != null)
						{
							allowedFileTypes.ExceptWith(groupDeniedFileTypes);
						}
					}
					else if (groupAccessControlEntry.RestrictFileTypes == true)
					{
						if (groupAllowedFileTypes != null)
						{
							allowedFileTypes = groupAllowedFileTypes;
						}
						if (groupDeniedFileTypes != null)
						{
							deniedFileTypes = groupDeniedFileTypes;
						}
						if (allowedFileTypes != null || deniedFileTypes != null)
						{
							accessControlEntryModel.RestrictFileTypes = true;
						}
					}
					// Only non-null sets are written back, so a missing list keeps its stored
					// string.
					if (allowedFileTypes != null)
					{
						accessControlEntryModel.AllowedFileTypes = allowedFileTypes.ToString();
					}
					if (deniedFileTypes != null)
					{
						accessControlEntryModel.DeniedFileTypes = deniedFileTypes.ToString();
					}
				}
			}
		}
	}
}
