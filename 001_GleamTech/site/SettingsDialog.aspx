<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.SettingsDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog settingsdialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <asp:HiddenField ID="ConfirmMessage" runat="server" />
        <asp:HiddenField ID="FieldLogSize" runat="server" />
        <asp:HiddenField ID="FieldLogClearDays" runat="server" />
        <asp:HiddenField ID="FieldMaxPasswordAge" runat="server" />
        <asp:HiddenField ID="FieldMaxAttempts" runat="server" />
        <asp:HiddenField ID="FieldMaxPublicLinkAge" runat="server" />
        <asp:HiddenField ID="FieldMaxPublicLinkHits" runat="server" />
        <asp:HiddenField ID="ActiveTab" runat="server" />
        <asp:HiddenField ID="TextGeneral" runat="server" />
        <asp:HiddenField ID="TextFolderBrowsing" runat="server" />
        <asp:HiddenField ID="TextLogging" runat="server" />
        <asp:HiddenField ID="TextEmail" runat="server" />
        <asp:HiddenField ID="ResourceBasePath" runat="server" />
        <asp:HiddenField ID="SelectedEventTypes" runat="server" />
        <asp:HiddenField ID="UploadMethods" runat="server" />
        <div id="Tabs">
            <div class="tab-page">
                <table class="fields">
                    <tr><td><label for="ApplicationTitleTextBox"><%= Language.GetEntry("FileVista.Administration.ApplicationTitle") %>:</label></td>
                        <td><asp:TextBox ID="ApplicationTitleTextBox" runat="server" CssClass="wide" /></td></tr>
                    <tr><td><label for="DisplayLanguagesDropDownList"><%= Language.GetEntry("FileVista.Administration.DisplayLanguage") %>:</label></td>
                        <td><asp:DropDownList ID="DisplayLanguagesDropDownList" runat="server" /></td></tr>
                    <tr><td><label for="FormatLanguagesDropDownList"><%= Language.GetEntry("FileVista.Administration.FormatLanguage") %>:</label></td>
                        <td><asp:DropDownList ID="FormatLanguagesDropDownList" runat="server" /></td></tr>
                    <tr><td colspan="2"><asp:CheckBox ID="CheckBoxBaseUrl" runat="server" />
                        <asp:DropDownList ID="DropDownBaseUrl" runat="server"><asp:ListItem>http://</asp:ListItem><asp:ListItem>https://</asp:ListItem></asp:DropDownList>
                        <asp:TextBox ID="TextBoxBaseUrl" runat="server" /></td></tr>
                    <tr><td><label for="TextMaxPasswordAge"><%= Language.GetEntry("FileVista.Administration.MaxPasswordAge") %>:</label></td>
                        <td><input type="number" id="TextMaxPasswordAge" data-field="FieldMaxPasswordAge" value="<%= maxPasswordAge %>" /></td></tr>
                    <tr><td><label for="TextMaxAttempts"><%= Language.GetEntry("FileVista.Administration.MaxAttempts") %>:</label></td>
                        <td><input type="number" id="TextMaxAttempts" data-field="FieldMaxAttempts" value="<%= maxAttempts %>" /></td></tr>
                    <tr><td><label for="TextMaxPublicLinkAge"><%= Language.GetEntry("FileVista.Administration.MaxPublicLinkAge") %>:</label></td>
                        <td><input type="number" id="TextMaxPublicLinkAge" data-field="FieldMaxPublicLinkAge" value="<%= maxPublicLinkAge %>" /></td></tr>
                    <tr><td><label for="TextMaxPublicLinkHits"><%= Language.GetEntry("FileVista.Administration.MaxPublicLinkHits") %>:</label></td>
                        <td><input type="number" id="TextMaxPublicLinkHits" data-field="FieldMaxPublicLinkHits" value="<%= maxPublicLinkHits %>" /></td></tr>
                </table>
            </div>
            <div class="tab-page">
                <table class="fields">
                    <tr><td><label for="DropDownViewLayout"><%= Language.GetEntry("FileVista.Administration.ViewLayout") %>:</label></td>
                        <td><asp:DropDownList ID="DropDownViewLayout" runat="server" /></td></tr>
                    <tr><td colspan="2">
                        <asp:CheckBox ID="CheckBoxShowFileExtensions" runat="server" /><br />
                        <asp:CheckBox ID="CheckBoxShowSystemTypeDescriptions" runat="server" /><br />
                        <asp:CheckBox ID="CheckBoxShowHiddenFilesAndFolders" runat="server" /><br />
                        <asp:CheckBox ID="CheckBoxShowSystemFilesAndFolders" runat="server" /><br />
                        <asp:CheckBox ID="CheckBoxDownloadOnDoubleClick" runat="server" /><br />
                        <asp:CheckBox ID="CheckBoxCheckboxSelectionEnabled" runat="server" /></td></tr>
                    <tr><td><label for="TextboxExcludedExtensionsForPreview"><%= Language.GetEntry("FileVista.Administration.ExcludedExtensionsForPreview") %>:</label></td>
                        <td><asp:TextBox ID="TextboxExcludedExtensionsForPreview" runat="server" CssClass="wide" /></td></tr>
                    <tr><td><label for="TextboxTemporaryFilesLocation"><%= Language.GetEntry("FileVista.Administration.TemporaryFilesLocation") %>:</label></td>
                        <td><asp:TextBox ID="TextboxTemporaryFilesLocation" runat="server" CssClass="wide" /></td></tr>
                    <tr><td><label for="TextBoxMaxSizeToCompress"><%= Language.GetEntry("FileVista.Administration.MaxSizeToCompress") %>:</label></td>
                        <td><asp:TextBox ID="TextBoxMaxSizeToCompress" runat="server" Columns="8" />
                            <asp:DropDownList ID="DropDownMaxSizeToCompress" runat="server"><asp:ListItem>KB</asp:ListItem><asp:ListItem>MB</asp:ListItem><asp:ListItem>GB</asp:ListItem></asp:DropDownList></td></tr>
                    <tr><td><label for="TextBoxDownloadWithChunkedTransferThreshold"><%= Language.GetEntry("FileVista.Administration.ChunkedTransferThreshold") %>:</label></td>
                        <td><asp:TextBox ID="TextBoxDownloadWithChunkedTransferThreshold" runat="server" Columns="8" />
                            <asp:DropDownList ID="DropDownDownloadWithChunkedTransferThreshold" runat="server"><asp:ListItem>KB</asp:ListItem><asp:ListItem>MB</asp:ListItem><asp:ListItem>GB</asp:ListItem></asp:DropDownList></td></tr>
                    <tr><td><label for="ListBoxUploadMethod"><%= Language.GetEntry("FileVista.Administration.UploadMethods") %>:</label></td>
                        <td><asp:ListBox ID="ListBoxUploadMethod" runat="server" Rows="3" />
                            <button type="button" id="UploadMethodUp" onclick="moveUploadMethod(-1)">&#9650;</button>
                            <button type="button" id="UploadMethodDown" onclick="moveUploadMethod(1)">&#9660;</button></td></tr>
                </table>
            </div>
            <div class="tab-page">
                <div id="EventPanel" class="event-panel"></div>
                <table class="fields">
                    <tr><td><label for="TextLogSize"><%= Language.GetEntry("FileVista.Administration.LogSize") %>:</label></td>
                        <td><input type="number" id="TextLogSize" data-field="FieldLogSize" value="<%= logSize %>" /></td></tr>
                    <tr><td><label for="TextLogClearDays"><%= Language.GetEntry("FileVista.Administration.LogClearDays") %>:</label></td>
                        <td><input type="number" id="TextLogClearDays" data-field="FieldLogClearDays" value="<%= logClearDays %>" /></td></tr>
                </table>
                <asp:Button ID="ButtonClearLog" runat="server" OnClick="ButtonClearLog_Click" OnClientClick="return confirm(document.getElementById('ConfirmMessage').value);" />
            </div>
            <div class="tab-page">
                <asp:CheckBox ID="CheckBoxSendEmailNotifications" runat="server" />
                <table class="fields">
                    <tr><td><label for="TextboxFromEmailAddress"><%= Language.GetEntry("FileVista.Administration.FromEmailAddress") %>:</label></td>
                        <td><asp:TextBox ID="TextboxFromEmailAddress" runat="server" CssClass="wide" /></td></tr>
                    <tr><td><label for="DropDownEmailDeliveryMethod"><%= Language.GetEntry("FileVista.Administration.DeliveryMethod") %>:</label></td>
                        <td><asp:DropDownList ID="DropDownEmailDeliveryMethod" runat="server" /></td></tr>
                    <tbody id="SmtpFields">
                        <tr><td><label for="TextboxSmtpServer"><%= Language.GetEntry("FileVista.Label.SmtpServer") %>:</label></td>
                            <td><asp:TextBox ID="TextboxSmtpServer" runat="server" /> : <asp:TextBox ID="TextboxSmtpServerPort" runat="server" Columns="5" /></td></tr>
                        <tr><td><label for="DropDownSmtpAuthentication"><%= Language.GetEntry("FileVista.Administration.Authentication") %>:</label></td>
                            <td><asp:DropDownList ID="DropDownSmtpAuthentication" runat="server" /></td></tr>
                        <tr class="smtp-user"><td><label for="TextboxSmtpUserName"><%= Language.GetEntry("FileVista.Administration.UserName") %>:</label></td>
                            <td><asp:TextBox ID="TextboxSmtpUserName" runat="server" /></td></tr>
                        <tr class="smtp-user"><td><label for="TextboxSmtpPassword"><%= Language.GetEntry("FileVista.Administration.Password") %>:</label></td>
                            <td><asp:TextBox ID="TextboxSmtpPassword" runat="server" TextMode="Password" /></td></tr>
                        <tr><td></td><td><asp:CheckBox ID="CheckBoxSmtpUseSsl" runat="server" /></td></tr>
                    </tbody>
                    <tbody id="PickupFields">
                        <tr><td><label for="TextboxPickupDirectoryLocation"><%= Language.GetEntry("FileVista.Label.SpecifiedPickupDirectory") %>:</label></td>
                            <td><asp:TextBox ID="TextboxPickupDirectoryLocation" runat="server" CssClass="wide" /></td></tr>
                    </tbody>
                </table>
                <asp:Button ID="ButtonTestSmtp" runat="server" OnClick="ButtonTestSmtp_Click" />
            </div>
        </div>
        <div class="buttons">
            <asp:Button ID="ButtonOK" runat="server" OnClick="ButtonOK_Click" />
            <asp:Button ID="ButtonCancel" runat="server" OnClientClick="GleamTech.Dialog.close(false); return false;" />
        </div>
    </form>
    <script type="text/javascript">
        var SettingsDialogOptions = {
            eventSets: <%= EventSetsJsonObject %>,
            events: <%= EventsJsonObject %>,
            eventSetNames: <%= SerializeToJson(EventSetNames) %>,
            eventNames: <%= SerializeToJson(EventNames) %>
        };
    </script>
</body>
</html>
