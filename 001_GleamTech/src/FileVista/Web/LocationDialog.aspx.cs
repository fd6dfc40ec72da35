/*
 * Edits a storage location of one of three kinds (a physical path, an Amazon S3 bucket or an Azure
 * Blob container) and returns it to client script through hidden fields. On the first request
 * PageLoad fills the dropdowns and identity labels, then loads any `location` query value into the
 * controls through SetControlValuesFromLocation. A type change reloads the controls from a bare
 * `Type=` location. On submit, SetLocationHiddenValueFromControls rebuilds a Location from the
 * controls and writes its full and censored strings. OnLoadCommand and ClientMessage tell the
 * script whether to close or to show an error.
 */
using GleamTech.AspNet;
using GleamTech.AspNet.NetFramework;
using GleamTech.FileSystems;
using GleamTech.FileSystems.AmazonS3;
using GleamTech.FileSystems.AzureBlob;
using GleamTech.FileSystems.Physical;
using GleamTech.IO;
using GleamTech.Security;
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace GleamTech.FileVista.Web
{
    public class LocationDialog : DialogPage
    {
        protected string LocationTooltipImageSrc;

        protected override void PageLoad(object sender, System.EventArgs e)
        {
            // Items and selections are restored from view state on postback, so adding them again
            // would duplicate every entry.
            if (!Page.IsPostBack)
            {
                // The item values `Physical`, `AmazonS3` and `AzureBlob` are compared as literal
                // strings in both conversion methods, and OnSelectedIndexChanged sends them as
                // `Type=` text, so all these places must change together.
                TypeDropDownList.Items.Add(new ListItem("Physical", "Physical"));

                // The order of these four items is an invariant: both conversion methods refer to
                // them by index (0 application, 1 specific user, 2 Windows, 3 claims).
                ConnectAsDropDownList.Items.Add("Application user");
                ConnectAsDropDownList.Items.Add("Specific user");
                ConnectAsDropDownList.Items.Add("Authenticated user: Windows");
                ConnectAsDropDownList.Items.Add("Authenticated user: Claims");
                ConnectAsDropDownList.Attributes["onchange"] = "onConnectAsDropDownListChange(this)";

                CurrentUser0Label.Text = ImpersonationInfo.GetApplicationPoolIdentityName();
                // An empty identity name is shown as `(not found)` rather than as a blank label.
                if (CurrentUser0Label.Text.Length == 0)
                    CurrentUser0Label.Text = "(not found)";

                CurrentUser2Label.Text = ImpersonationInfo.GetAuthenticatedWindowsIdentityName();
                if (CurrentUser2Label.Text.Length == 0)
                    CurrentUser2Label.Text = "(not found)";

                // An exception from the claims lookup is swallowed, so the label keeps its
                // previous text and the length check below decides what is shown.
                try { CurrentUser3Label.Text = ImpersonationInfo.GetAuthenticatedClaimsIdentityName(); }
                catch { }

                if (CurrentUser3Label.Text.Length == 0)
                    CurrentUser3Label.Text = "(not found)";

                // Apart from `Auto`, the values are LogonType names: SetControlValuesFromLocation
                // selects them by ToString(), and submit reads them back with a case-insensitive
                // Enum.TryParse.
                LogonTypeDropDownList.Items.Add("Auto");
                LogonTypeDropDownList.Items.Add(LogonType.Network.ToString());
                LogonTypeDropDownList.Items.Add(LogonType.NetworkCleartext.ToString());
                LogonTypeDropDownList.Items.Add(LogonType.NewCredentials.ToString());
                LogonTypeDropDownList.Items.Add(LogonType.Interactive.ToString());

                TypeDropDownList.Items.Add(new ListItem("Amazon S3", "AmazonS3"));

                // Each region pair gives display text (Item1) and value (Item2), and a location's
                // Region must match one of these values to be selected.
                foreach (var region in AmazonS3Location.GetRegions())
                    RegionDropDownList.Items.Add(new ListItem(region.Item1, region.Item2));

                TypeDropDownList.Items.Add(new ListItem("Azure Blob", "AzureBlob"));
                SubmitButton.Text = Language.GetEntry("551");

                try
                {
                    // The query value becomes a Location through an explicit string cast. A parse
                    // failure, or setting a dropdown to a value it does not list, lands in the
                    // catch, which passes the message to the client as an `Error` command.
                    if (!string.IsNullOrEmpty(Request.QueryString["location"]))
                        SetControlValuesFromLocation((Location)Request.QueryString["location"]);
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    ClientMessage.Value = message;
                    OnLoadCommand.Value = "Error";
                }
            }

            // This is set on every request, postbacks included, because a plain field does not
            // survive the round trip.
            LocationTooltipImageSrc = new ForwardSlashPath(FileVistaConfiguration.ResourceBasePath).Append("images/icons16/tooltip.png").ToString();
        }

        protected void OnSubmit(object sender, EventArgs e)
        {
            // An empty message means success. The finally block therefore always writes both
            // hidden fields: `SetAndClose` with no message, or `Error` with the exception text.
            string message = string.Empty;

            try
            {
                SetLocationHiddenValueFromControls();
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            finally
            {
                ClientMessage.Value = message;
                OnLoadCommand.Value = message.Length == 0 ? "SetAndClose" : "Error";
            }
        }

        protected void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the type is given, so the new location carries that type's defaults.
            // PathTextBox is shared by all types and is overwritten, while boxes belonging to
            // other types keep what was typed.
            SetControlValuesFromLocation((Location)("Type=" + TypeDropDownList.SelectedValue));
        }

        /// <summary>
        /// Chooses a branch by the location's runtime type. A location of any other type changes no
        /// type-specific controls but still runs the secret loop at the end.
        /// </summary>
        private void SetControlValuesFromLocation(Location location)
        {
            if (location is PhysicalLocation)
            {
                var physicalLocation = (PhysicalLocation)location;

                TypeDropDownList.SelectedValue = "Physical";
                PathTextBox.Text = physicalLocation.Path;
                // For example, a location with no authenticated user and a UserName of `svc`
                // selects index 1 (specific user). The same location with a null UserName selects
                // index 0.
                switch (physicalLocation.AuthenticatedUser)
                {
                    case AuthenticatedUser.Windows:
                        ConnectAsDropDownList.SelectedIndex = 2;
                        break;
                    case AuthenticatedUser.Claims:
                        ConnectAsDropDownList.SelectedIndex = 3;
                        break;
                    default:
                        if (physicalLocation.UserName == null)
                            ConnectAsDropDownList.SelectedIndex = 0;
                        else
                            ConnectAsDropDownList.SelectedIndex = 1;
                        break;
                }
                UserNameTextBox.Text = physicalLocation.UserName;
                PasswordTextBox.Text = physicalLocation.Password;
                // With no LogonType, the dropdown keeps its current selection (`Auto` on a fresh
                // load).
                if (physicalLocation.LogonType.HasValue)
                    LogonTypeDropDownList.SelectedValue = physicalLocation.LogonType.ToString();
            }
            else if (location is AmazonS3Location)
            {
                var amazonS3Location = (AmazonS3Location)location;

                TypeDropDownList.SelectedValue = "AmazonS3";
                PathTextBox.Text = amazonS3Location.Path;
                BucketNameTextBox.Text = amazonS3Location.BucketName;
                RegionDropDownList.SelectedValue = amazonS3Location.Region;
                AccessKeyIdTextBox.Text = amazonS3Location.AccessKeyId;
                SecretAccessKeyTextBox.Text = amazonS3Location.SecretAccessKey;
                ServiceUrlTextBox.Text = amazonS3Location.ServiceUrl;
            }
            else if (location is AzureBlobLocation)
            {
                var azureBlobLocation = (AzureBlobLocation)location;

                TypeDropDownList.SelectedValue = "AzureBlob";
                PathTextBox.Text = azureBlobLocation.Path;
                ContainerTextBox.Text = azureBlobLocation.Container;
                AccountNameTextBox.Text = azureBlobLocation.AccountName;
                AccountKeyTextBox.Text = azureBlobLocation.AccountKey;
                UseHttpsCheckBox.Checked = azureBlobLocation.UseHttps;
                EndpointSuffixTextBox.Text = azureBlobLocation.EndpointSuffix;
                BlobEndpointTextBox.Text = azureBlobLocation.BlobEndpoint;
            }

            // A password-mode box renders no Text: its value attribute sends the saved secret back with the form.
            foreach (var secretTextBox in new[] { PasswordTextBox, SecretAccessKeyTextBox, AccountKeyTextBox })
                secretTextBox.Attributes["value"] = secretTextBox.Text;
        }

        /// <summary>
        /// Performs the reverse of SetControlValuesFromLocation, reading the selected type string.
        /// An unrecognised type leaves location null, so both hidden fields are cleared.
        /// </summary>
        private void SetLocationHiddenValueFromControls()
        {
            Location location = null;

            if (TypeDropDownList.SelectedValue == "Physical")
            {
                var physicalLocation = new PhysicalLocation
                {
                    Path = PathTextBox.Text
                };
                // Index 0 sets nothing, so the location keeps its defaults. Index 1 with a blank
                // user name also sets nothing and so reloads as index 0, because UserName stays
                // null.
                switch (ConnectAsDropDownList.SelectedIndex)
                {
                    case 1:
                        if (!string.IsNullOrWhiteSpace(UserNameTextBox.Text))
                        {
                            physicalLocation.UserName = UserNameTextBox.Text;
                            physicalLocation.Password = PasswordTextBox.Text;
                            LogonType logonType;
                            // A value that does not parse leaves LogonType unset.
                            if (Enum.TryParse(LogonTypeDropDownList.SelectedValue, true, out logonType))
                                physicalLocation.LogonType = logonType;
                        }
                        break;
                    case 2:
                        physicalLocation.AuthenticatedUser = AuthenticatedUser.Windows;
                        break;
                    case 3:
                        physicalLocation.AuthenticatedUser = AuthenticatedUser.Claims;
                        break;
                }

                location = physicalLocation;
            }
            else if (TypeDropDownList.SelectedValue == "AmazonS3")
            {
                var amazonS3Location = new AmazonS3Location
                {
                    BucketName = BucketNameTextBox.Text,
                    Region = RegionDropDownList.SelectedValue
                };
                // Blank optional boxes are skipped, so the location keeps its own defaults rather
                // than empty strings. The secret key is taken only together with a non-blank key
                // id.
                if (!string.IsNullOrWhiteSpace(PathTextBox.Text))
                    amazonS3Location.Path = PathTextBox.Text;
                if (!string.IsNullOrWhiteSpace(ServiceUrlTextBox.Text))
                    amazonS3Location.ServiceUrl = ServiceUrlTextBox.Text;
                if (!string.IsNullOrWhiteSpace(AccessKeyIdTextBox.Text))
                {
                    amazonS3Location.AccessKeyId = AccessKeyIdTextBox.Text;
                    amazonS3Location.SecretAccessKey = SecretAccessKeyTextBox.Text;
                }

                location = amazonS3Location;
            }
            else if (TypeDropDownList.SelectedValue == "AzureBlob")
            {
                // Unlike the S3 branch, every Azure box is copied as it is, blank values included.
                var azureBlobLocation = new AzureBlobLocation
                {
                    Path = PathTextBox.Text,
                    Container = ContainerTextBox.Text,
                    AccountName = AccountNameTextBox.Text,
                    AccountKey = AccountKeyTextBox.Text,
                    UseHttps = UseHttpsCheckBox.Checked,
                    EndpointSuffix = EndpointSuffixTextBox.Text,
                    BlobEndpoint = BlobEndpointTextBox.Text
                };

                location = azureBlobLocation;
            }

            if (location != null)
            {
                // Both strings come from the same object, so the two hidden fields always describe
                // one location or are both empty.
                SerializedLocation.Value = location.ToString();
                SerializedCensoredLocation.Value = location.ToCensoredString();
            }
            else
            {
                SerializedLocation.Value = string.Empty;
                SerializedCensoredLocation.Value = string.Empty;
            }
        }

        #region ResourceBundles
        internal static ResourceBundle _scriptBundle;

        /// <summary>
        /// Runs once per application domain. The bundle is shared by every request, and
        /// PagePreRender only emits its URL.
        /// </summary>
        static LocationDialog()
        {
            var scriptBundle = new ResourceBundle(FileVistaConfiguration.ResManager("locationdialog-combined.js"));

            scriptBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Util.js");
            scriptBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\ToolTip.js");
            scriptBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\Common.js");
            scriptBundle.Add(FileVistaConfiguration.AssemblyResourceStore, "Js\\LocationDialog.js");

            LocationDialog._scriptBundle = scriptBundle;
        }
        #endregion

        #region Page Events
        /// <summary>
        /// These fields bind to server controls by ID, so each name must match the ID used in the
        /// page markup.
        /// </summary>
        protected HtmlForm form1;
        protected DropDownList TypeDropDownList;
        protected TextBox PathTextBox;
        protected DropDownList ConnectAsDropDownList;
        protected Label CurrentUser0Label;
        protected TextBox UserNameTextBox;
        protected TextBox PasswordTextBox;
        protected DropDownList LogonTypeDropDownList;
        protected Label CurrentUser2Label;
        protected Label CurrentUser3Label;
        protected TextBox BucketNameTextBox;
        protected DropDownList RegionDropDownList;
        protected TextBox AccessKeyIdTextBox;
        protected TextBox SecretAccessKeyTextBox;
        protected TextBox ServiceUrlTextBox;
        protected TextBox ContainerTextBox;
        protected TextBox AccountNameTextBox;
        protected TextBox AccountKeyTextBox;
        protected CheckBox UseHttpsCheckBox;
        protected TextBox EndpointSuffixTextBox;
        protected TextBox BlobEndpointTextBox;
        protected HiddenField OnLoadCommand;
        protected HiddenField ClientMessage;
        protected HiddenField SerializedLocation;
        protected HiddenField SerializedCensoredLocation;
        protected Button SubmitButton;

        protected override void PagePreRender(object sender, System.EventArgs e)
        {
            IncludeCssFile(ResourceManager.GetUrl(FileVistaConfiguration.AssemblyResourceStore, "Css\\Page.css"));

            IncludeJsFile(ResourceManager.GetUrl(LocationDialog._scriptBundle));
        }
        #endregion
    }
}
