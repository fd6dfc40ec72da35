/*
 * Creates, updates and deletes a public link for one file or folder chosen in the file manager.
 * The link id comes from the publicLinkId query value. Failing that, ExtractInformationFromRequest
 * resolves the file or folder from the file-manager state, and an id created on an earlier
 * postback is read back from the NewPublicLinkId hidden field. Non-administrators must own the
 * link or manage its owner's group. The first request for a file or folder creates a link at once.
 * A dialog opened for an existing link edits only its attributes, and ExistingPublicLink marks
 * that mode. Names and paths in the URL are reduced by MakeAlphanumeric. Handlers report errors
 * through the ClientMessage and OnLoadCommand hidden fields.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using GleamTech.AspNet;
using GleamTech.FileVista;
using GleamTech.AspNet.UI;
using GleamTech.FileVista.Models;
using GleamTech.Web.UI;
using GleamTech.Globalization;
using GleamTech.IO;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GleamTech.FileVista.Web
{
    public partial class PublicLinkDialogPage : DialogPage
    {
        /// <summary>
        /// These fields up to fmFolder are filled only by ExtractInformationFromRequest, which runs
        /// only when the query string has no publicLinkId.
        /// </summary>
        private string fileManagerStateId;
        private string folderPath;
        private string fileName;
        private string folderName;
        private string nameWithoutExtension;
        private string extension;
        /// <summary>
        /// True when the query string has no fileName. folderName then supplies the name, and the
        /// extension is empty.
        /// </summary>
        private bool suppliedNameIsFolder;
        /// <summary>
        /// Model id of the user's root folder that contains fmFolder, found through
        /// fmFolder.RootName. It is passed to CreatePublicLink.
        /// </summary>
        private int rootFolderId;
        /// <summary>
        /// 0 means no link exists yet for this dialog.
        /// </summary>
        private int publicLinkId;
        private FileManagerFolder fmFolder;

        internal static ResourceBundle publicLinkDialogCssBundle;
        internal static ResourceBundle publicLinkDialogJsBundle;

        /// <summary>
        /// Runs once per type, so all requests share both bundles. Files are listed in the order
        /// they are added.
        /// </summary>
        static PublicLinkDialogPage()
        {
            publicLinkDialogCssBundle = new ResourceBundle(
                FileVistaConfiguration.ResManager("publiclinkdialog-combined.css"))
            {
                { FileVistaConfiguration.AssemblyResourceStore, "Css\\Page.css", null },
                { FileVistaConfiguration.AssemblyResourceStore, "Css\\TabPanel.css", null }
            };

            publicLinkDialogJsBundle = new ResourceBundle(
                FileVistaConfiguration.ResManager("publiclinkdialog-combined.js"))
            {
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\Util.js", null },
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\TabPanel.js", null },
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\Common.js", null },
                { FileVistaConfiguration.AssemblyResourceStore, "Js\\PublicLinkDialog.js", null }
            };
        }

        protected override void PageLoad(object sender, EventArgs e)
        {
            // A missing or empty publicLinkId gives 0.
            publicLinkId = String.IsNullOrEmpty(Request.QueryString["publicLinkId"])
                ? 0 : int.Parse(Request.QueryString["publicLinkId"]);

            // With no link id in the query string, the dialog was opened for a file or folder.
            // Once a link has been created on an earlier round trip, its id is carried in
            // NewPublicLinkId, so later postbacks act on that link.
            if (publicLinkId == 0)
            {
                ExtractInformationFromRequest();

                publicLinkId = String.IsNullOrEmpty(NewPublicLinkId.Value)
                    ? 0 : int.Parse(NewPublicLinkId.Value);
            }

            // The check is skipped for id 0, when no link exists yet. Otherwise a
            // non-administrator passes only as the link's owner or as a group manager for the
            // owner; everyone else gets a localized message and the request ends.
            if (publicLinkId != 0 && !User.IsInRole("Administrator"))
            {
                int publicLinkOwnerId = ApplicationContext.DataContext.GetPublicLinkOwnerId(publicLinkId);

                if(publicLinkOwnerId != User.ModelId)
                {
                    if (!User.IsInRole("GroupManager")
                        || !ApplicationContext.DataContext.GroupManagerOfUserExists(publicLinkOwnerId, User.ModelId, ApplicationContext.Settings.AdministratorsGroupId))
                    {
                        Response.Write(Language.GetEntry("555"));
                        Response.End();
                    }
                }
            }

            // Captions, client handlers and the initial mode are set only on the first request.
            if (!Page.IsPostBack)
            {
                ResourceBasePath.Value = FileVistaConfiguration.ResourceBasePath;

                ButtonClose.Text = Language.GetEntry("Label.OK");
                ButtonCreate.Text = Language.GetEntry("FileVista.Label.Create");
                ButtonDelete.Text = Language.GetEntry("FileVista.Label.Delete");
                ButtonUpdate.Text = Language.GetEntry("FileVista.Label.Update");

                CheckBoxIncludePath.Text = Language.GetEntry("FileVista.Label.IncludePathInLink");
                CheckBoxDoNotForceSave.Text = Language.GetEntry("692");
                CheckBoxPasswordProtect.Text = Language.GetEntry("695");

                CompareValidator1.ErrorMessage = Language.GetEntry("605");
                RequiredFieldValidator2.ErrorMessage = Language.GetEntry("606");

                ButtonTest.Text = Language.GetEntry("700");
                ButtonEmail.Text = Language.GetEntry("701");

                CheckBoxIncludePath.Attributes["onclick"] = "onCheckBoxIncludePathClick()";
                CheckBoxExpires.Attributes["onclick"] = "onCheckBoxExpiresClick()";
                CheckBoxLimitHits.Attributes["onclick"] = "onCheckBoxLimitHitsClick()";
                CheckBoxPasswordProtect.Attributes["onclick"] = "onCheckBoxPasswordProtectClick()";

                // Eight asterisks fill the password boxes in place of the stored password. A
                // submitted value equal to this template means the password was left unchanged.
                PasswordTemplate.Value = new string('*', 8);

                // For a new file or folder the link is created immediately with default settings,
                // so the dialog opens showing a working URL.
                if (publicLinkId == 0)
                {
                    InitializeForAddMode();
                    SetControlStatesForAddOrUpdateMode(true);
                }
                else
                {
                    InitializeForUpdateMode();
                }
            }
        }

        protected override void PagePreRender(object sender, EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(publicLinkDialogCssBundle));
            IncludeJsFile(ResourceManager.GetUrl(publicLinkDialogJsBundle));

            // The two captions embed text inputs carrying the current values of
            // FieldExpirationDays and FieldHitLimit, attribute-encoded. They are built at
            // PreRender so they show values set by this request's event handlers.
            CheckBoxExpires.Text = Language.GetEntry("693", "<input id=\"TextBoxExpirationDays\" type=\"text\" style=\"width: 30px; text-align: right\" maxLength= \"3\" value=\"" + HttpUtility.HtmlAttributeEncode(FieldExpirationDays.Value) + "\" />");
            CheckBoxLimitHits.Text = Language.GetEntry("694", "<input id=\"TextBoxHitLimit\" type=\"text\" style=\"width: 30px; text-align: right\" maxLength= \"5\" value=\"" + HttpUtility.HtmlAttributeEncode(FieldHitLimit.Value) + "\" />");
        }

        /// <summary>
        /// Creates a new link from the form's current values, through the same step the first
        /// request uses.
        /// </summary>
        protected void ButtonCreate_Click(object sender, EventArgs e)
        {
            SetControlStatesForAddOrUpdateMode(true);
        }

        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            bool returnError = false;
            string errorMessage = string.Empty;

            try
            {
                // After deletion, NewPublicLinkId is cleared and publicLinkId reset to 0, so later
                // postbacks return to add mode with a fresh form.
                ApplicationContext.DataContext.DeletePublicLink(publicLinkId);
                NewPublicLinkId.Value = string.Empty;
                publicLinkId = 0;
                InitializeForAddMode();
            }
            catch (Exception ex)
            {
                returnError = true;
                errorMessage = ex.Message;
            }
            finally
            {
                ClientMessage.Value = errorMessage;
                OnLoadCommand.Value = returnError ? "Message" : string.Empty;
            }
        }
        
        protected void ButtonUpdate_Click(object sender, EventArgs e)
        {
            // ExistingPublicLink is filled only by InitializeForUpdateMode. When it is set, only
            // attributes are saved. Otherwise the link was created in this dialog, and its name
            // and path are saved as well.
            if (ExistingPublicLink.Value.Length > 0)
            {
                UpdatePublicLinkAttributes();   
            }
            else
            {
                SetControlStatesForAddOrUpdateMode(false);
            }
        }

        /// <summary>
        /// Saves the same way Update does. It then sets "Close", which replaces any "Message"
        /// command the save wrote.
        /// </summary>
        protected void ButtonClose_Click(object sender, EventArgs e)
        {
            if (ExistingPublicLink.Value.Length > 0)
            {
                UpdatePublicLinkAttributes();
            }
            else
            {
                SetControlStatesForAddOrUpdateMode(false);
            }
            
            OnLoadCommand.Value = "Close";
        }

        /// <summary>
        /// Defaults are an expiry of 1 day and a limit of 10 hits, both unchecked. The name and
        /// path come from the requested file or folder, reduced by MakeAlphanumeric.
        /// </summary>
        private void InitializeForAddMode()
        {
            TextBoxName.Text = MakeAlphanumeric(nameWithoutExtension, false);
            
            CheckBoxIncludePath.Checked = false;
            FieldPath.Value = MakeAlphanumeric(fmFolder.FullPath, true);

            CheckBoxDoNotForceSave.Checked = false;
            CheckBoxExpires.Checked = false;
            FieldExpirationDays.Value = "1";
            CheckBoxLimitHits.Checked = false;
            FieldHitLimit.Value = "10";
            CheckBoxPasswordProtect.Checked = false;
            
            ButtonCreate.Visible = true;
            ButtonDelete.Visible = false;
            ButtonUpdate.Visible = false;

            LabelPublicLink.InnerHtml = "&nbsp;";

            ButtonTest.Enabled = false;
            ButtonEmail.Enabled = false;
        }

        private void ExtractInformationFromRequest()
        {
            fileManagerStateId = Request.QueryString["stateId"];
            folderPath = Request.QueryString["path"];
            fileName = Request.QueryString["fileName"];
            folderName = Request.QueryString["folderName"];

            if (fileName != null)
            {
                // For "Report.v2.PDF" the name is "Report.v2" and the extension "PDF" once the
                // leading dot is trimmed. A file without an extension gets an empty one.
                nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                extension = Path.GetExtension(fileName);
                extension = (extension == null) ? string.Empty : extension.TrimStart(new[] { '.' });
            }
            else
            {
                suppliedNameIsFolder = true;
                nameWithoutExtension = folderName;
                extension = string.Empty;
            }

            FileManagerState fileManagerState;
            // The stateId must match file-manager state available to this request. When it does
            // not, OnUserNotFound handles the request and fmFolder stays unset.
            if (!FileManager.TryGetState(fileManagerStateId, out fileManagerState))
            {
                OnUserNotFound();
            }
            else
            {
                fmFolder = fileManagerState.RootFolders.GetFolder(folderPath);
                // The folder's root name selects which of the user's root folders supplies
                // rootFolderId.
                rootFolderId = User.RootFolders[fmFolder.RootName].ModelId;

                // The user must have List permission on the folder, and the named file or folder
                // must be discoverable in it.
                fmFolder.DemandPermissions(FileManagerPermissions.List);

                if (suppliedNameIsFolder)
                {
                    fmFolder.DemandFolderDiscovery(folderName);
                }
                else
                {
                    fmFolder.DemandFileDiscovery(fileName);
                }
            }
        }

        /// <summary>
        /// Shared by create (true) and full update (false). Either path ends with the link shown,
        /// Create hidden, Delete, Update, Test and Email available, and the normalized name and
        /// path written back into the form.
        /// </summary>
        private void SetControlStatesForAddOrUpdateMode(bool isNewPublicLink)
        {
            bool returnError = false;
            string errorMessage = string.Empty;

            try
            {
                string existingNameWithoutExtensionInLink, existingPathInLink;
                // The out values are the normalized name and path. They are written back to
                // TextBoxName and FieldPath at the end, so the form shows exactly what the URL
                // uses.
                string nameWithoutExtensionInLink = HandleIncludePathLogic(out existingNameWithoutExtensionInLink, out existingPathInLink);

                bool forceSave;
                DateTime? expirationTime;
                int? hitLimit;
                string password;
                GetPublicLinkAttributesFromForm(out forceSave, out expirationTime, out hitLimit, out password);

                PublicLinkModel publicLinkModel;
                if (isNewPublicLink)
                {
                    publicLinkId = ApplicationContext.DataContext.CreatePublicLink(User.ModelId, rootFolderId, fmFolder.Path, suppliedNameIsFolder ? folderName : fileName,
                        nameWithoutExtensionInLink, suppliedNameIsFolder, forceSave, expirationTime, hitLimit, password);

                    // Remembering the new id in the page lets the next postback's PageLoad find it
                    // and run the ownership check on it.
                    NewPublicLinkId.Value = publicLinkId.ToString(CultureInfo.InvariantCulture);

                    // Only Id and NameForUrl are filled, since that is what this model needs for
                    // building the URL here.
                    publicLinkModel = new PublicLinkModel
                    {
                        Id = publicLinkId,
                        NameForUrl = nameWithoutExtensionInLink
                    };
                }
                else
                {
                    ApplicationContext.DataContext.UpdatePublicLink(publicLinkId, nameWithoutExtensionInLink,
                        forceSave, expirationTime, hitLimit, false);    //This 'false' parameter is used to indicate that he password attribute will not to be updated here.

                    // If the box still holds the template the password is left alone. Unchecking
                    // protection makes the password null, which differs from the template, so the
                    // second update then passes null.
                    if (password != PasswordTemplate.Value)
                    {
                        ApplicationContext.DataContext.UpdatePublicLink(publicLinkId, password);
                    }

                    publicLinkModel = ApplicationContext.DataContext.GetPublicLink(publicLinkId);
                }

                LabelPublicLink.InnerHtml = GeneratePublicLinkFullUrl(publicLinkModel);

                ButtonCreate.Visible = false;
                ButtonDelete.Visible = true;
                ButtonUpdate.Visible = true;

                ButtonTest.Enabled = true;
                ButtonEmail.Enabled = true;

                if (CheckBoxPasswordProtect.Checked)
                {
                    // The template goes back into both boxes, so a later submission without edits
                    // matches PasswordTemplate and keeps the stored password.
                    Password.Attributes.Add("value", PasswordTemplate.Value);
                    PasswordConfirm.Attributes.Add("value", PasswordTemplate.Value);
                }

                TextBoxName.Text = existingNameWithoutExtensionInLink;
                FieldPath.Value = existingPathInLink;
            }
            catch (Exception ex)
            {
                returnError = true;
                errorMessage = ex.Message;
            }
            finally
            {
                ClientMessage.Value = errorMessage;
                OnLoadCommand.Value = returnError ? "Message" : string.Empty;
            }
        }

        /// <summary>
        /// Used when the dialog was opened for an existing link. Name and path are locked, so only
        /// the settings and the password are saved.
        /// </summary>
        private void UpdatePublicLinkAttributes()
        {
            bool returnError = false;
            string errorMessage = string.Empty;

            try
            {
                bool forceSave;
                DateTime? expirationTime;
                int? hitLimit;
                string password;
                GetPublicLinkAttributesFromForm(out forceSave, out expirationTime, out hitLimit, out password);

                ApplicationContext.DataContext.UpdatePublicLink(publicLinkId,
                    forceSave, expirationTime, hitLimit, false);    //This 'false' parameter is used to indicate that the password attribute will not to be updated here.

                if (password != PasswordTemplate.Value)
                {
                    ApplicationContext.DataContext.UpdatePublicLink(publicLinkId, password);
                }

                // The URL shown is restored from ExistingPublicLink rather than rebuilt, because
                // the name and path cannot change in this mode.
                LabelPublicLink.InnerText = ExistingPublicLink.Value;

                if (CheckBoxPasswordProtect.Checked)
                {
                    Password.Attributes.Add("value", PasswordTemplate.Value);
                    PasswordConfirm.Attributes.Add("value", PasswordTemplate.Value);
                }
            }
            catch (Exception ex)
            {
                returnError = true;
                errorMessage = ex.Message;
            }
            finally
            {
                ClientMessage.Value = errorMessage;
                OnLoadCommand.Value = returnError ? "Message" : string.Empty;
            }
        }

        private void InitializeForUpdateMode()
        {
            PublicLinkModel publicLinkModel = ApplicationContext.DataContext.GetPublicLink(publicLinkId);
            if (publicLinkModel == null)    //This can happen when user deletes the public link in between when an update for it arrives (this can be a delayed update).
            {
                Response.Write("No public link found with the specified id!");
                Response.End();
                return;
            }

            // For a file, the extension and any directory part are removed. For a folder,
            // NameForUrl is shown as stored.
            TextBoxName.Text = publicLinkModel.IsFolder ? publicLinkModel.NameForUrl : Path.GetFileNameWithoutExtension(publicLinkModel.NameForUrl);
            TextBoxName.Enabled = false;
            CheckBoxIncludePath.Enabled = false;

            // A NameForUrl with a directory part means the link was made with the path included.
            // That part is restored into FieldPath, and HandleIncludePathLogic turns any
            // backslashes back into '/'.
            string existingPathInLink = Path.GetDirectoryName(publicLinkModel.NameForUrl);
            if (!String.IsNullOrEmpty(existingPathInLink))
            {
                CheckBoxIncludePath.Checked = true;
                FieldPath.Value = existingPathInLink;
            }

            CheckBoxDoNotForceSave.Checked = !publicLinkModel.ForceSave;
            
            if (publicLinkModel.ExpirationTime != null)
            {
                CheckBoxExpires.Checked = true;
                // The remaining days are shown, rounded up, so a link expiring in 36 hours
                // shows 2 and one expiring in under a day shows 1.
                FieldExpirationDays.Value = ((int)Math.Ceiling((((DateTime)publicLinkModel.ExpirationTime) - DateTime.Now).TotalDays)).ToString(CultureInfo.InvariantCulture);
            }
            else
	        {
                // A link without expiry keeps the 1-day default in case the box is ticked later.
                FieldExpirationDays.Value = "1";
	        }

            if (publicLinkModel.HitLimit != null)
            {
                CheckBoxLimitHits.Checked = true;
                FieldHitLimit.Value = ((int)publicLinkModel.HitLimit).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                FieldHitLimit.Value = "10";
            }
            
            if (publicLinkModel.Password != null)
            {
                CheckBoxPasswordProtect.Checked = true;

                Password.Attributes.Add("value", PasswordTemplate.Value);
                PasswordConfirm.Attributes.Add("value", PasswordTemplate.Value);
            }
            
            ButtonCreate.Visible = false;
            // Delete stays hidden when the dialog is opened for an existing link.
            ButtonDelete.Visible = false;
            ButtonUpdate.Visible = true;

            LabelPublicLink.InnerHtml = GeneratePublicLinkFullUrl(publicLinkModel);

            // Keeping the URL here marks the dialog as opened for an existing link. Update and
            // Close check this field.
            ExistingPublicLink.Value = LabelPublicLink.InnerHtml;

            ButtonTest.Enabled = true;
            ButtonEmail.Enabled = true;
        }

        /// <summary>
        /// Builds the NameForUrl value. The name comes from TextBoxName and falls back to the
        /// original name when it is emptied, the extension is appended, and the path is prefixed
        /// only when CheckBoxIncludePath is ticked.
        /// </summary>
        private string HandleIncludePathLogic(out string nameWithoutExtensionInLink, out string pathInLink)
        {
            nameWithoutExtensionInLink = MakeAlphanumeric(TextBoxName.Text, false);

            if (nameWithoutExtensionInLink.Length == 0) //This can happen when user deletes the file or folder name in the Name attribute textbox...
            {
                nameWithoutExtensionInLink = MakeAlphanumeric(nameWithoutExtension, false);
            }

            string extensionInLink = MakeAlphanumeric(extension, false);
            // With "My Report" and extension "PDF" this gives "my-report.pdf". With an empty
            // extension, as for folders, the name is used alone.
            string nameInLink = (extensionInLink.Length > 0) ? (nameWithoutExtensionInLink + "." + extensionInLink) : nameWithoutExtensionInLink;
            
            // Backslashes become '/' and outer slashes are trimmed before reduction, so "/Shared
            // Docs/" becomes "shared-docs".
            pathInLink = MakeAlphanumeric(FieldPath.Value.Replace('\\', '/').Trim(new []{'/'}), true);
            if (pathInLink.Length == 0)     //This can happen when user deletes the Path attribute value in its textbox...
            {
                pathInLink = MakeAlphanumeric(fmFolder.FullPath, true);
            }

            return !CheckBoxIncludePath.Checked ? nameInLink : new ForwardSlashPath(pathInLink).Append(nameInLink).ToString();
        }

        /// <summary>
        /// Reads the link settings from the form. Each unchecked option yields null, and the expiry
        /// is the current time plus the day count, so "3" means three days from now.
        /// </summary>
        private void GetPublicLinkAttributesFromForm(out bool forceSave, out DateTime? expirationTime, out int? hitLimit, out string password)
        {
            forceSave = !CheckBoxDoNotForceSave.Checked;

            expirationTime = null;
            if (CheckBoxExpires.Checked)
            {
                expirationTime = DateTime.Now.AddDays(Double.Parse(FieldExpirationDays.Value));
            }

            hitLimit = null;
            if (CheckBoxLimitHits.Checked)
            {
                hitLimit = int.Parse(FieldHitLimit.Value);
            }

            password = null;
            if (CheckBoxPasswordProtect.Checked)
            {
                // The raw box text is returned. Callers compare it with PasswordTemplate to decide
                // whether it is saved.
                password = Password.Text;
            }
        }

        /// <summary>
        /// Combines the handler path for the link's resource name with a base address. The base is
        /// Settings.BaseUrl when it is set and parses as a Uri; otherwise it is the current
        /// request's URL.
        /// </summary>
        private static string GeneratePublicLinkFullUrl(PublicLinkModel publicLinkModel)
        {
            string resourceName = PublicLinkHandler.GetResourceName(publicLinkModel);

            string virtualPath = ApplicationContext.GetPublicLinkHandlerPath(resourceName);
            
            Uri requestUrl;
            string uriString = ApplicationContext.Settings.BaseUrl;
            return new Uri(!string.IsNullOrWhiteSpace(uriString) && Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out requestUrl)
                ? requestUrl : HttpContext.Current.Request.Url, virtualPath).ToString();
        }

        /// <summary>
        /// Transliterates through Unidecoder, turns each run of '&amp;' into "-and-", replaces
        /// other characters outside letters, digits and '-' with '-' (keeping '/' when allowed),
        /// collapses repeated dashes, trims dashes at both ends and lowercases. "Tom &amp; Jerry!"
        /// becomes "tom-and-jerry".
        /// </summary>
        private static string MakeAlphanumeric(string originalString, bool allowForwardSlash = false)
        {
            var normalized = Unidecoder.Unidecode(originalString);

            //First convert ampersands...
            normalized = Regex.Replace(normalized, @"&+", "-and-");

            //Then convert all whitespaces and other non-alphanumeric characters into dashes...
            normalized = allowForwardSlash ? Regex.Replace(normalized, @"[^a-zA-Z0-9-/]", "-") : Regex.Replace(normalized, @"[^a-zA-Z0-9-]", "-");
            
            //...and normalize consecutive dashes into a single one...
            normalized = Regex.Replace(normalized, @"-+", "-");

            //...and trim leading or trailing dashes...
            normalized = normalized.Trim(new[] { '-' });

            return normalized.ToLowerInvariant();
        }

        private static string RemoveWhiteSpace(string originalString)
        {
            var normalized = originalString.Normalize(NormalizationForm.FormKD);
            normalized = normalized.Replace('\u0131', 'i');  //Small dotless turkish 'i'.

            var bytes = Encoding.GetEncoding(
                Encoding.ASCII.CodePage,
                new EncoderReplacementFallback(string.Empty),
                new DecoderReplacementFallback(string.Empty)
            ).GetBytes(normalized);

            return Encoding.ASCII.GetString(bytes);
        }
    }
}
