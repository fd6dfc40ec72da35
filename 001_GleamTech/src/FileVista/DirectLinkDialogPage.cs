/*
 * Runs the dialog where a user creates a direct link to a file or folder in a file manager, or
 * edits one that already exists. On every request PageLoad takes one of two paths. If the query
 * string carries an existing link ID, it checks that the user owns that link. If not, it reads the
 * file manager state, the root folder, the current folder and the file name, and checks the
 * DirectLink permission. The fields filled there feed both button handlers. The first request also
 * fills localized texts, checkbox scripts and default values, and PagePreRender includes combined
 * CSS and script resources. Creating a link swaps the create button for an update button whose
 * postback URL adds the new link ID, and errors from either handler go back to the browser through
 * hidden fields.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;

using GleamTech;
using GleamTech.Web;
using GleamTech.Web.UI;
using GleamTech.Web.VistaDB;

namespace GleamTech.FileVista
{
    public class DirectLinkDialogPage : DialogPage
    {
        /// <summary>
        /// Relative link forms: a path segment when the integrated pipeline is in use, or a query
        /// string on the link handler under the classic pipeline.
        /// </summary>
        private const string IntegratedPipelineLinkFormat = "link/{0}";
        private const string ClassicPipelineLinkFormat = "link.ashx?{0}";

        /// <summary>
        /// A page instance serves a single request, so these fields start empty on every postback
        /// and PageLoad must fill them again before any click handler reads them.
        /// </summary>
        private string fileManagerID;
        private int rootFolderIndex;
        private string currentFolderName;
        private string fileName;
        private string initialCustomName;
        private bool isFolder;
        private int fileManagerRootFolderID;
        /// <summary>
        /// Read from the query string on the update path, or returned by CreateDirectLink;
        /// UpdateDirectLink and SetDirectLinkPassword use it to find the stored link.
        /// </summary>
        private int directLinkID;

        /// <summary>
        /// Protected fields bound to the server controls with the same IDs in the page markup.
        /// </summary>
        protected HtmlForm form1;
        protected HiddenField ClientMessage;
        protected HiddenField OnLoadCommand;
        protected ValidationSummary ValidationSummary1;
        protected HiddenField ActiveTab;
        /// <summary>
        /// The numbers for days and hits stay in hidden fields, so client script can edit them, and
        /// they come back on postback.
        /// </summary>
        protected HiddenField FieldExpirationDays;
        protected HiddenField FieldHitLimit;
        protected HiddenField FieldCustomName;
        /// <summary>
        /// Holds the GUID-based name made at creation, so that a later update without a custom name
        /// can go back to it.
        /// </summary>
        protected HiddenField FieldGeneratedName;
        /// <summary>
        /// The last custom name that was stored, kept so that an update can tell whether the name
        /// really changed.
        /// </summary>
        protected HiddenField FieldSavedCustomName;
        protected HiddenField TextGeneral;
        protected HiddenField TextAdvanced;
        protected HiddenField PasswordTemplate;
        protected HiddenField ResourceUrl;
        protected CheckBox CheckBoxExpires;
        protected CheckBox CheckBoxLimitHits;
        protected CheckBox CheckBoxPasswordProtect;
        protected Label LabelPassword;
        protected TextBox Password;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected Label LabelPasswordConfirm;
        protected TextBox PasswordConfirm;
        protected CompareValidator CompareValidator1;
        protected CheckBox CheckBoxCustomName;
        protected Label LabelCustomName;
        protected TextBox TextBoxCustomName;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected CheckBox CheckBoxIsInline;
        protected Button ButtonCreateDirectLink;
        protected Button ButtonUpdateDirectLink;
        protected Label LabelDirectLink;
        protected Button ButtonTest;
        protected Button ButtonEmail;
        protected Button ButtonOK;

        protected override void PageLoad(object sender, EventArgs e)
        {
            // If this parameter is present, the page edits an existing link. Convert.ToInt32
            // throws on non-numeric text, and the page then fails to load.
            if (Request.QueryString[QueryParameters.FileManagerRootFolderID] != null)
            {
                directLinkID = Convert.ToInt32(Request.QueryString[QueryParameters.FileManagerRootFolderID]);

                //Validate that the link is the user's own
                if (!ApplicationManager.DataManager.DirectLinkOfUserExists(directLinkID, User.ID))
                    throw new HttpException(403, "You do not have permission to update this direct link.");
            }
            else
            {
                // A missing FileName parameter marks the target as a folder. A missing root folder
                // index turns into 0 through Convert.ToInt32(null), which selects the first root
                // folder.
                fileManagerID = Request.QueryString[QueryParameters.FileManagerID];
                rootFolderIndex = Convert.ToInt32(Request.QueryString[QueryParameters.FileManagerRootFolderIndex]);
                currentFolderName = Request.QueryString[QueryParameters.CurrentFolderName];
                fileName = Request.QueryString[QueryParameters.FileName];
                initialCustomName = Request.QueryString[QueryParameters.CustomName];
                isFolder = fileName == null;

                FileManagerState fileManagerState = FileManager.GetState(fileManagerID);

                FileManagerRootFolder fileManagerRootFolder = fileManagerState.RootFolders[rootFolderIndex];
                fileManagerRootFolderID = fileManagerRootFolder.ID;

                // If no subfolder matches the name, permissions are checked on the root folder
                // itself.
                FileManagerFolder fileManagerCurrentFolder = fileManagerRootFolder.FindSubfolder(currentFolderName) ?? fileManagerRootFolder;

                //Validate user permissions
                if (isFolder)
                {
                    if (!fileManagerCurrentFolder.CheckPermissions(FileManagerPermissions.DirectLink))
                        throw new HttpException(403, "You do not have permission to create a direct link for this folder.");
                }
                else
                {
                    // A file needs both the DirectLink permission on its folder and the folder's
                    // approval of that file name.
                    if (!fileManagerCurrentFolder.CheckPermissions(FileManagerPermissions.DirectLink) || !fileManagerCurrentFolder.IsFileAllowed(fileName))
                        throw new HttpException(403, "You do not have permission to create a direct link for this file.");
                }
            }
            // Texts, scripts and defaults are set on the first request only. On later postbacks
            // the controls and hidden fields carry their own values back.
            if (!Page.IsPostBack)
            {
                ResourceUrl.Value = ApplicationManager.ResourceUrl;
                ButtonOK.Text = Language.GetString(LanguageResources.OK);
                ButtonCreateDirectLink.Text = Language.GetString(LanguageResources.DirectLinkDialog_CreateDirectLinkButtonText);
                ButtonUpdateDirectLink.Text = Language.GetString(LanguageResources.DirectLinkDialog_UpdateDirectLinkButtonText);
                CheckBoxIsInline.Text = Language.GetString(LanguageResources.DirectLinkDialog_IsInlineText);
                CheckBoxCustomName.Text = Language.GetString(LanguageResources.DirectLinkDialog_CustomNameText);
                CheckBoxPasswordProtect.Text = Language.GetString(LanguageResources.DirectLinkDialog_PasswordProtectText);
                CompareValidator1.ErrorMessage = Language.GetString(LanguageResources.DirectLinkDialog_PasswordsDoNotMatchErrorText);
                RequiredFieldValidator2.ErrorMessage = Language.GetString(LanguageResources.DirectLinkDialog_PasswordIsMandatoryErrorText);
                RequiredFieldValidator3.ErrorMessage = Language.GetString(LanguageResources.DirectLinkDialog_CustomNameIsMandatoryErrorText);
                TextGeneral.Value = Language.GetString(LanguageResources.General);
                TextAdvanced.Value = Language.GetString(LanguageResources.Advanced);
                ButtonTest.Text = Language.GetString(LanguageResources.Test);
                ButtonEmail.Text = Language.GetString(LanguageResources.Email);

                // Each checkbox calls the dialog's script with the names of the inputs it
                // controls. The password box toggles both password inputs.
                CheckBoxExpires.Attributes["onclick"] = "OnCheckBoxClick(this, 'FieldExpirationDays');";
                CheckBoxLimitHits.Attributes["onclick"] = "OnCheckBoxClick(this, 'FieldHitLimit');";
                CheckBoxPasswordProtect.Attributes["onclick"] = "OnCheckBoxClick(this, 'Password');OnCheckBoxClick(this,'PasswordConfirm');";
                CheckBoxCustomName.Attributes["onclick"] = "OnCheckBoxCustomNameClick(this)";

                RequiredFieldValidator2.Enabled = false;
                RequiredFieldValidator3.Enabled = false;
                // Test and Email make sense only once a link exists, so they stay disabled until a
                // create or update succeeds.
                ButtonTest.Enabled = false;
                ButtonEmail.Enabled = false;

                // The defaults are 30 days to expiry and 30 hits. They are used only if the
                // matching checkbox is ticked at submit.
                FieldExpirationDays.Value = "30";
                FieldHitLimit.Value = "30";

                // A folder takes its suggested name from the CustomName query parameter, and a
                // file takes it from its own name. For example, "Report.pdf" becomes the cleaned
                // "Report", then "-", then the cleaned ".pdf".
                FieldCustomName.Value = isFolder ? GenerateCustomName(initialCustomName) : GenerateCustomName(fileName);
                ButtonUpdateDirectLink.Visible = false;

                //Setup the masked passwords
                PasswordTemplate.Value = new String('*', 8);

                //Set active tab to General
                ActiveTab.Value = "1";
            }

            // These run on every request, so the labels show the current hidden values. The value
            // is wrapped in braces, for example "{30}".
            CheckBoxExpires.Text = Language.GetString(LanguageResources.DirectLinkDialog_ExpiresInText, "{" + FieldExpirationDays.Value + "}");
            CheckBoxLimitHits.Text = Language.GetString(LanguageResources.DirectLinkDialog_LimitHitsText, "{" + FieldHitLimit.Value + "}");
            TextBoxCustomName.Text = FieldCustomName.Value;
            // Clearing the command here means an alert from an earlier request is not replayed.
            // Only a handler in this request can set it again.
            OnLoadCommand.Value = ""; //clear the command
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            // Each combined resource is built and registered only when the handler does not know
            // its name yet. Later requests find it by name and only include its URL.
            string compositeResourceName = ApplicationManager.CreateResourceOrEntityName("directlink.css");
            CompositeResource directLinkCSSCompositeResource = ResourceHandler.GetCompositeResource(compositeResourceName);
            if (directLinkCSSCompositeResource == null)
            {
                directLinkCSSCompositeResource = new CompositeResource(compositeResourceName);
                directLinkCSSCompositeResource.AddResource(ApplicationManager.AssemblyName, ApplicationResources.Common_CssUrl);
                directLinkCSSCompositeResource.AddResource(ApplicationManager.AssemblyName, ApplicationResources.DirectLinkDialogPage_CssUrl);
                ResourceHandler.RegisterCompositeResource(directLinkCSSCompositeResource);
            }
            this.IncludeCssFile(ResourceHandler.GetResourceUrl(compositeResourceName));

            compositeResourceName = ApplicationManager.CreateResourceOrEntityName("directlink.js");
            CompositeResource directLinkJSCompositeResource = ResourceHandler.GetCompositeResource(compositeResourceName);
            if (directLinkJSCompositeResource == null)
            {
                directLinkJSCompositeResource = new CompositeResource(compositeResourceName);
                // The script bundle draws files from two assemblies: a JSON helper from the
                // FileManager assembly and the dialog scripts from the application assembly.
                directLinkJSCompositeResource.AddResource(GleamTech.Web.UI.FileManager.AssemblyName, "GleamTech.Web.UI.FileManager.js.DnnJson.js");
                directLinkJSCompositeResource.AddResource(ApplicationManager.AssemblyName, ApplicationResources.Dom_Js);
                directLinkJSCompositeResource.AddResource(ApplicationManager.AssemblyName, ApplicationResources.Common_JsUrl);
                directLinkJSCompositeResource.AddResource(ApplicationManager.AssemblyName, ApplicationResources.DirectLinkDialogPage_JsUrl);
                ResourceHandler.RegisterCompositeResource(directLinkJSCompositeResource);
            }
            this.IncludeJavaScriptFile(ResourceHandler.GetResourceUrl(compositeResourceName), false);
        }

        /// <summary>
        /// Produces the URL-cleaned name used for custom links. The extension is kept as a suffix
        /// after a hyphen, and Path.GetExtension includes the dot, so "My File.txt" becomes
        /// clean("My File") + "-" + clean(".txt"). A name with no extension is cleaned as a whole.
        /// Text the user types as a custom name goes through the same method.
        /// </summary>
        private string GenerateCustomName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            string str;
            if (extension == string.Empty)
                str = ApplicationManager.CleanUpForUrl(fileName);
            else
                str = ApplicationManager.CleanUpForUrl(Path.GetFileNameWithoutExtension(fileName)) + "-" + ApplicationManager.CleanUpForUrl(extension);
            return str;
        }

        protected void ButtonCreateDirectLink_Click(object sender, EventArgs e) 
        {
            // Any exception inside try becomes a message for the browser instead of an error page.
            // Success leaves errorText empty.
            bool error = false;
            string errorText = String.Empty;
            try
            {
                DateTime? expirationDate = null;
                if (CheckBoxExpires.Checked)
                    expirationDate = DateTime.Now.AddDays(Double.Parse(FieldExpirationDays.Value));

                int? hitLimit = null;
                if (CheckBoxLimitHits.Checked)
                    hitLimit = int.Parse(FieldHitLimit.Value);

                string password = null;
                if (CheckBoxPasswordProtect.Checked)
                    password = Password.Text;

                string extension;
                if (isFolder)
                    extension = String.Empty;
                else
                    extension = Path.GetExtension(fileName);
                // Format "N" gives 32 hex digits with no hyphens, and the original extension is
                // added after them. This name is stored in the hidden field even when a custom
                // name is used, so an update can fall back to it later.
                FieldGeneratedName.Value = Guid.NewGuid().ToString("N") + extension;

                string customName;
                if (CheckBoxCustomName.Checked)
                    customName = GenerateCustomName(TextBoxCustomName.Text);
                else
                    customName = FieldGeneratedName.Value;

                // Folders store null because inline display applies to files only.
                bool? isInline = isFolder ? null : new bool?(CheckBoxIsInline.Checked);

                // Custom names must be unique, so a name that is taken stops creation before
                // anything is written.
                if (ApplicationManager.DataManager.DirectLinkExists(customName))
                    throw new ApplicationException(Language.GetString(LanguageResources.DirectLinkDialog_NameNotAvailableErrorText));

                this.directLinkID = ApplicationManager.DataManager.CreateDirectLink(
                    User.ID,
                    fileManagerRootFolderID,
                    currentFolderName,
                    fileName,
                    customName,
                    isFolder,
                    isInline,
                    expirationDate,
                    hitLimit,
                    password
                    );

                // For a custom name "report-pdf", the integrated pipeline gives "link/report-pdf"
                // and the classic pipeline gives "link.ashx?report-pdf", and GetExternalUrl then
                // makes it absolute.
                var documentUrl = String.Format(HttpRuntime.UsingIntegratedPipeline ? "link/{0}" : "link.ashx?{0}", customName);
                LabelDirectLink.Text = ApplicationManager.GetExternalUrl(documentUrl);
                ButtonUpdateDirectLink.Visible = true;
                // The link ID is added to the current URL with "&" or "?", depending on whether a
                // query string is already there. For example, "/d.aspx?a=1" becomes
                // "/d.aspx?a=1&FileManagerRootFolderID=7", so the update postback carries the link
                // ID in its query string.
                ButtonUpdateDirectLink.PostBackUrl = Request.RawUrl + (Request.RawUrl.Contains("?") ? "&" : "?") + "FileManagerRootFolderID=" + this.directLinkID.ToString();
                ButtonCreateDirectLink.Visible = false;
                ButtonTest.Enabled = true;
                ButtonEmail.Enabled = true;
                if (CheckBoxPasswordProtect.Checked)
                {
                    // The placeholder goes into the rendered value attribute so both password
                    // boxes look filled after the postback. Posting it back unchanged tells the
                    // update handler to keep the stored password.
                    Password.Attributes.Add("value", PasswordTemplate.Value);
                    PasswordConfirm.Attributes.Add("value", PasswordTemplate.Value);
                }
                // This remembers the stored custom name, so a later update that keeps the same
                // name does not collide with itself in the availability check.
                if (CheckBoxCustomName.Checked)
                    FieldSavedCustomName.Value = customName;
            }
            catch (Exception ex)
            {
                error = true;
                errorText = ex.Message;
            }
            finally
            {
                // This always runs, so a success writes an empty message and clears any earlier
                // one. The alert command is set only on failure.
                ClientMessage.Value = errorText;
                if (error)
                    OnLoadCommand.Value = ClientAction.Alert;
            }
        }

        protected void ButtonUpdateDirectLink_Click(object sender, EventArgs e)
        {
            bool error = false;
            string errorText = string.Empty;
            try
            {
                DateTime? expirationDate = null;
                if (CheckBoxExpires.Checked)
                    expirationDate = DateTime.Now.AddDays(Double.Parse(FieldExpirationDays.Value));

                int? hitLimit = null;
                if (CheckBoxLimitHits.Checked)
                    hitLimit = int.Parse(FieldHitLimit.Value);

                string password = null;
                if (CheckBoxPasswordProtect.Checked)
                    password = Password.Text;

                string customName;
                bool isCustomNameChanged;
                if (CheckBoxCustomName.Checked)
                {
                    customName = GenerateCustomName(TextBoxCustomName.Text);
                    // The name is compared after cleaning, so typing the same name again in a
                    // different form that cleans to the saved value counts as unchanged.
                    isCustomNameChanged = (FieldSavedCustomName.Value != customName);
                }
                else
                {
                    // Without a custom name, the link goes back to the GUID name made at creation.
                    customName = FieldGeneratedName.Value;
                    isCustomNameChanged = false;
                }

                bool? isInline = isFolder ? null : new bool?(CheckBoxIsInline.Checked);

                // Availability is checked only for a changed name. The link's own current name
                // would otherwise show up as taken.
                if (isCustomNameChanged && ApplicationManager.DataManager.DirectLinkExists(customName))
                    throw new ApplicationException(Language.GetString(LanguageResources.DirectLinkDialog_NameNotAvailableErrorText));

                ApplicationManager.DataManager.UpdateDirectLink(directLinkID, customName, isInline, expirationDate, hitLimit, false);
                // The password is changed only when the posted value differs from the placeholder.
                // If the box is unchecked, password is null, which also differs, so null is passed
                // to SetDirectLinkPassword.
                if (password != PasswordTemplate.Value)
                    ApplicationManager.DataManager.SetDirectLinkPassword(directLinkID, password);

                var documentUrl = String.Format(HttpRuntime.UsingIntegratedPipeline ? "link/{0}" : "link.ashx?{0}", customName);
                // The URL is rebuilt from the possibly renamed link, so the label shows the
                // address that now works.
                LabelDirectLink.Text = ApplicationManager.GetExternalUrl(documentUrl);
                ButtonUpdateDirectLink.Visible = true;
                ButtonCreateDirectLink.Visible = false;
                ButtonTest.Enabled = true;
                ButtonEmail.Enabled = true;
                if (CheckBoxPasswordProtect.Checked)
                {
                    Password.Attributes.Add("value", PasswordTemplate.Value);
                    PasswordConfirm.Attributes.Add("value", PasswordTemplate.Value);
                }
                if (CheckBoxCustomName.Checked)
                    FieldSavedCustomName.Value = customName;
            }
            catch (Exception ex)
            {
                error = true;
                errorText = ex.Message;
            }
            finally
            {
                // As in the create handler, success clears the message and only a failure sets the
                // alert command.
                ClientMessage.Value =  errorText;
                if (error)
                    OnLoadCommand.Value = ClientAction.Alert;
            }
        }
    }
}
