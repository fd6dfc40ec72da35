<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.AboutDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <img class="logo" src="<%= LogoUrl %>" alt="" />
        <h2><asp:Label ID="Product" runat="server" /></h2>
        <table class="fields">
            <tr><td>Version:</td><td><asp:Label ID="Version" runat="server" /></td></tr>
            <tr><td>Build date:</td><td><asp:Label ID="BuildDate" runat="server" /></td></tr>
            <tr><td>Database version:</td><td><asp:Label ID="DatabaseVersion" runat="server" /><asp:Label ID="DatabaseTargetVersion" runat="server" Visible="false" /></td></tr>
            <tr><td>License version:</td><td><asp:Label ID="LicenseVersion" runat="server" /></td></tr>
            <tr><td>Machine name:</td><td><asp:Label ID="MachineName" runat="server" /></td></tr>
            <tr><td>Operating system:</td><td><asp:Label ID="OperatingSystem" runat="server" /></td></tr>
            <tr><td>Runtime:</td><td><asp:Label ID="RuntimeIdentifier" runat="server" /></td></tr>
            <tr><td>Process memory:</td><td><asp:Label ID="ProcessMemory" runat="server" /></td></tr>
            <tr><td>Framework:</td><td><asp:Label ID="Framework" runat="server" /></td></tr>
            <tr><td>Web framework:</td><td><asp:Label ID="WebFramework" runat="server" /></td></tr>
            <tr><td>Identity:</td><td><asp:Label ID="CurrentIdentity" runat="server" /></td></tr>
        </table>
        <p><asp:Label ID="Copyright" runat="server" /><br /><asp:Literal ID="ProductUrl" runat="server" /></p>
        <div class="buttons">
            <asp:Button ID="ButtonOK" runat="server" OnClientClick="GleamTech.Dialog.close(false); return false;" />
        </div>
    </form>
</body>
</html>
