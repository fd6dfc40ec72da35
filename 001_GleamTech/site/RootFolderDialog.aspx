<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.RootFolderDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog rootfolderdialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <asp:HiddenField ID="ActionBasePath" runat="server" />
        <asp:HiddenField ID="ResourceBasePath" runat="server" />
        <asp:HiddenField ID="FileUltimateResourceBasePath" runat="server" />
        <asp:HiddenField ID="NewRootFolderId" runat="server" />
        <asp:HiddenField ID="Location" runat="server" />
        <input type="hidden" id="PostedAccessControlLists" name="PostedAccessControlLists" value="" />
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="error" />
        <table class="fields">
            <tr><td><label for="RFName"><%= Language.GetEntry("FileVista.Administration.Column.Name") %>:</label></td>
                <td><asp:TextBox ID="RFName" runat="server" MaxLength="100" />
                    <asp:RequiredFieldValidator ID="NameValidator" runat="server" ControlToValidate="RFName" Display="None" />
                    <asp:RegularExpressionValidator ID="NameValidator2" runat="server" ControlToValidate="RFName" Display="None" ValidationExpression="[^\\/:*?&quot;&lt;&gt;|]+" ErrorMessage="A name can not contain any of these characters: \ / : * ? &quot; &lt; &gt; |" /></td></tr>
            <tr><td><label for="Description"><%= Language.GetEntry("Label.Column.Description") %>:</label></td>
                <td><asp:TextBox ID="Description" runat="server" MaxLength="255" /></td></tr>
            <tr><td><label for="CensoredLocation"><%= Language.GetEntry("FileVista.Administration.Column.Location") %>:</label></td>
                <td><asp:TextBox ID="CensoredLocation" runat="server" CssClass="location" />
                    <asp:RequiredFieldValidator ID="LocationValidator" runat="server" ControlToValidate="CensoredLocation" Display="None" />
                    <asp:Button ID="ChooseLocationButton" runat="server" CausesValidation="false" OnClientClick="chooseLocation(); return false;" />
                    <img src="<%= LocationTooltipImageSrc %>" alt="" class="tooltip-icon" data-tooltip="<%= HttpUtility.HtmlAttributeEncode(Language.GetEntry("FileVista.Administration.LocationTooltip")) %>" /></td></tr>
        </table>
        <div class="acl">
            <div id="FolderTree" class="acl-tree"></div>
            <div class="acl-path">
                <div id="PathTitle" class="acl-title"></div>
                <label id="InheritLabel"><input type="checkbox" id="Inherit" onclick="onInheritClick(this)" /> <%= Language.GetEntry("FileVista.Administration.Inherit") %></label>
                <div class="acl-entries">
                    <select id="Entries" size="6" onchange="onEntryChange(this)"></select>
                    <div>
                        <button type="button" id="AddEntryButton" onclick="showEntrySearch(true)"><%= Language.GetEntry("FileVista.Administration.Add") %>...</button><br />
                        <button type="button" id="RemoveEntryButton" onclick="removeEntry()"><%= Language.GetEntry("564") %></button>
                    </div>
                    <div id="EntrySearch" style="display: none">
                        <input type="text" id="SearchText" onkeydown="if (event.keyCode === 13) { searchEntries(); return false; }" />
                        <button type="button" id="SearchButton" onclick="searchEntries()"><%= Language.GetEntry("FileVista.Administration.Search") %></button><br />
                        <select id="SearchResults" size="5" ondblclick="addEntry()"></select><br />
                        <button type="button" id="AddButton" onclick="addEntry()"><%= Language.GetEntry("FileVista.Administration.Add") %></button>
                        <button type="button" onclick="showEntrySearch(false)"><%= Language.GetEntry("552") %></button>
                    </div>
                </div>
                <div id="EntryTabs" style="display: none">
                    <div class="tab-page">
                        <select id="PermissionSet" onchange="onSetChange(this, 8, 9, 'Permission')"></select>
                        <table id="PermissionTable" class="flags"></table>
                    </div>
                    <div class="tab-page">
                        <label><input type="checkbox" id="LimitDiskUsage" onclick="onQuotaChange()" /> <%= Language.GetEntry("FileVista.Administration.LimitDiskUsage") %></label><br />
                        <input type="number" id="QuotaSize" min="0" onchange="onQuotaChange()" /> <select id="QuotaUnit" onchange="onQuotaChange()"></select>
                    </div>
                    <div class="tab-page">
                        <label><input type="checkbox" id="RestrictFileTypes" onclick="onFileTypesChange()" /> <%= Language.GetEntry("FileVista.Administration.RestrictFileTypes") %></label>
                        <table class="fields">
                            <tr><td><%= Language.GetEntry("FileVista.Administration.AllowedFileTypes") %>:</td><td><input type="text" id="AllowedFileTypes" onchange="onFileTypesChange()" /></td></tr>
                            <tr><td><%= Language.GetEntry("FileVista.Administration.DeniedFileTypes") %>:</td><td><input type="text" id="DeniedFileTypes" onchange="onFileTypesChange()" /></td></tr>
                        </table>
                    </div>
                    <div class="tab-page">
                        <select id="NotificationSet" onchange="onSetChange(this, 10, 11, 'Notification')"></select>
                        <table id="NotificationTable" class="flags"></table>
                    </div>
                </div>
            </div>
        </div>
        <div class="buttons">
            <asp:Button ID="SubmitButton" runat="server" OnClick="OnSubmit" OnClientClick="savePostedAccessControlLists();" />
            <button type="button" id="CancelButton" onclick="GleamTech.Dialog.close(false)"><%= Language.GetEntry("552") %></button>
        </div>
    </form>
    <script type="text/javascript">
        // the texts this dialog's script shows
        GleamTech.Util.Language.entries["FileVista.Administration.Group"] = <%= SerializeToJson(Language.GetEntry("FileVista.Administration.Group")) %>;
        GleamTech.Util.Language.entries["FileVista.Administration.Allow"] = <%= SerializeToJson(Language.GetEntry("FileVista.Administration.Allow")) %>;
        GleamTech.Util.Language.entries["FileVista.Administration.Deny"] = <%= SerializeToJson(Language.GetEntry("FileVista.Administration.Deny")) %>;
    </script>
    <script type="text/javascript">
        var RootFolderDialogOptions = {
            rootFolderId: <%= RootFolderId %>,
            groupId: <%= GroupId %>,
            demoMode: <%= DemoMode ? "true" : "false" %>,
            accessControlLists: <%= SerializedAccessControlLists %>,
            groupAccessControlEntry: <%= SerializedGroupAccessControlEntry %>,
            permissionSets: <%= PermissionSetsJsonObject %>,
            permissions: <%= PermissionsJsonObject %>,
            notificationSets: <%= NotificationSetsJsonObject %>,
            notifications: <%= NotificationsJsonObject %>,
            names: {
                PermissionSet: <%= SerializeToJson(PermissionSetNames) %>,
                Permission: <%= SerializeToJson(PermissionNames) %>,
                NotificationSet: <%= SerializeToJson(NotificationSetNames) %>,
                Notification: <%= SerializeToJson(NotificationNames) %>
            },
            quotaUnits: <%= SerializeToJson(QuotaUnitNamesAndValues) %>,
            tabs: [<%= SerializeToJson(Language.GetEntry("FileVista.Administration.Permissions")) %>, <%= SerializeToJson(Language.GetEntry("FileVista.Administration.Quota")) %>,
                <%= SerializeToJson(Language.GetEntry("FileVista.Administration.FileTypes")) %>, <%= SerializeToJson(Language.GetEntry("FileVista.Administration.Notifications")) %>]
        };
    </script>
</body>
</html>
