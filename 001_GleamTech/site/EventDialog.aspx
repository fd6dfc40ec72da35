<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.EventDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <table class="fields">
            <tr><td><%= Language.GetEntry("Label.Column.Type") %>:</td><td><asp:Label ID="LabelType" runat="server" /></td></tr>
            <tr><td><%= Language.GetEntry("FileVista.Administration.Column.Date") %>:</td><td><asp:Label ID="LabelDate" runat="server" /></td></tr>
            <tr><td><%= Language.GetEntry("FileVista.Administration.Column.Time") %>:</td><td><asp:Label ID="LabelTime" runat="server" /></td></tr>
            <tr><td><%= Language.GetEntry("Label.Column.User") %>:</td><td><asp:Label ID="LabelUser" runat="server" /></td></tr>
        </table>
        <p><%= Language.GetEntry("Label.Column.Description") %>:</p>
        <asp:TextBox ID="TextBoxDescription" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="10" CssClass="wide" />
        <div class="buttons">
            <asp:Button ID="Button1" runat="server" OnClientClick="GleamTech.Dialog.close(false); return false;" />
        </div>
    </form>
</body>
</html>
