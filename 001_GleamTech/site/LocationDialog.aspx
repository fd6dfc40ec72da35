<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.LocationDialog" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="SerializedLocation" runat="server" />
        <asp:HiddenField ID="SerializedCensoredLocation" runat="server" />
        <table class="fields">
            <tr><td><label for="TypeDropDownList"><%= Language.GetEntry("Label.Column.Type") %>:</label></td>
                <td><asp:DropDownList ID="TypeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="OnSelectedIndexChanged" /></td></tr>
            <tr><td><label for="PathTextBox"><%= Language.GetEntry("FileVista.Administration.Path") %>:</label></td>
                <td><asp:TextBox ID="PathTextBox" runat="server" CssClass="wide" />
                    <img src="<%= LocationTooltipImageSrc %>" alt="" class="tooltip-icon" data-tooltip="<%= HttpUtility.HtmlAttributeEncode(Language.GetEntry("FileVista.Administration.PathTooltip")) %>" /></td></tr>
            <tbody id="PhysicalFields" class="location-fields" data-type="Physical">
                <tr><td><label for="ConnectAsDropDownList"><%= Language.GetEntry("FileVista.Administration.ConnectAs") %>:</label></td>
                    <td><asp:DropDownList ID="ConnectAsDropDownList" runat="server" /></td></tr>
                <tr class="connect-as" data-index="0"><td></td><td><asp:Label ID="CurrentUser0Label" runat="server" /></td></tr>
                <tr class="connect-as" data-index="1"><td><label for="UserNameTextBox"><%= Language.GetEntry("FileVista.Administration.UserName") %>:</label></td>
                    <td><asp:TextBox ID="UserNameTextBox" runat="server" /></td></tr>
                <tr class="connect-as" data-index="1"><td><label for="PasswordTextBox"><%= Language.GetEntry("FileVista.Administration.Password") %>:</label></td>
                    <td><asp:TextBox ID="PasswordTextBox" runat="server" TextMode="Password" /></td></tr>
                <tr class="connect-as" data-index="1"><td><label for="LogonTypeDropDownList"><%= Language.GetEntry("FileVista.Administration.LogonType") %>:</label></td>
                    <td><asp:DropDownList ID="LogonTypeDropDownList" runat="server" /></td></tr>
                <tr class="connect-as" data-index="2"><td></td><td><asp:Label ID="CurrentUser2Label" runat="server" /></td></tr>
                <tr class="connect-as" data-index="3"><td></td><td><asp:Label ID="CurrentUser3Label" runat="server" /></td></tr>
            </tbody>
            <tbody id="AmazonS3Fields" class="location-fields" data-type="AmazonS3">
                <tr><td><label for="BucketNameTextBox">Bucket:</label></td><td><asp:TextBox ID="BucketNameTextBox" runat="server" /></td></tr>
                <tr><td><label for="RegionDropDownList">Region:</label></td><td><asp:DropDownList ID="RegionDropDownList" runat="server" /></td></tr>
                <tr><td><label for="AccessKeyIdTextBox">Access key ID:</label></td><td><asp:TextBox ID="AccessKeyIdTextBox" runat="server" /></td></tr>
                <tr><td><label for="SecretAccessKeyTextBox">Secret access key:</label></td><td><asp:TextBox ID="SecretAccessKeyTextBox" runat="server" TextMode="Password" /></td></tr>
                <tr><td><label for="ServiceUrlTextBox">Service URL:</label></td><td><asp:TextBox ID="ServiceUrlTextBox" runat="server" CssClass="wide" /></td></tr>
            </tbody>
            <tbody id="AzureBlobFields" class="location-fields" data-type="AzureBlob">
                <tr><td><label for="ContainerTextBox">Container:</label></td><td><asp:TextBox ID="ContainerTextBox" runat="server" /></td></tr>
                <tr><td><label for="AccountNameTextBox">Account name:</label></td><td><asp:TextBox ID="AccountNameTextBox" runat="server" /></td></tr>
                <tr><td><label for="AccountKeyTextBox">Account key:</label></td><td><asp:TextBox ID="AccountKeyTextBox" runat="server" TextMode="Password" /></td></tr>
                <tr><td></td><td><asp:CheckBox ID="UseHttpsCheckBox" runat="server" Text="Use HTTPS" /></td></tr>
                <tr><td><label for="EndpointSuffixTextBox">Endpoint suffix:</label></td><td><asp:TextBox ID="EndpointSuffixTextBox" runat="server" /></td></tr>
                <tr><td><label for="BlobEndpointTextBox">Blob endpoint:</label></td><td><asp:TextBox ID="BlobEndpointTextBox" runat="server" CssClass="wide" /></td></tr>
            </tbody>
        </table>
        <div class="buttons">
            <asp:Button ID="SubmitButton" runat="server" OnClick="OnSubmit" />
            <button type="button" id="CancelButton" onclick="GleamTech.Dialog.close(false)"><%= Language.GetEntry("552") %></button>
        </div>
    </form>
</body>
</html>
