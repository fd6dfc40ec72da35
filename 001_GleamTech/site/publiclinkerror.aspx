<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.PublicLinkErrorPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body id="bodyTag" runat="server"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <div class="page">
            <h1><asp:Label ID="LabelTitle" runat="server" /></h1>
            <p><asp:Label ID="LabelDescription" runat="server" /></p>
            <% if (PromptForPassword) { %>
            <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="error" />
            <table class="fields">
                <tr><td><asp:Label ID="LabelPassword" runat="server" AssociatedControlID="Password"><%= Language.GetEntry("FileVista.Administration.Password") %>:</asp:Label></td>
                    <td><asp:TextBox ID="Password" runat="server" TextMode="Password" autofocus="autofocus" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="Password" Display="None" /></td></tr>
            </table>
            <div class="buttons"><asp:Button ID="ButtonOK" runat="server" /></div>
            <% } %>
            <p><asp:Label ID="LabelContact" runat="server" /></p>
        </div>
    </form>
</body>
</html>
