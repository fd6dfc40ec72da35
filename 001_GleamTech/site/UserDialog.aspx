<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.UserDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="error" />
        <table class="fields">
            <tr><td><label for="Username"><%= Language.GetEntry("FileVista.Administration.Column.Name") %>:</label></td>
                <td><asp:TextBox ID="Username" runat="server" MaxLength="100" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="Username" Display="None" /></td></tr>
            <tr><td><label for="Fullname"><%= Language.GetEntry("FileVista.Administration.Column.FullName") %>:</label></td>
                <td><asp:TextBox ID="Fullname" runat="server" MaxLength="100" /></td></tr>
            <tr><td><label for="Email"><%= Language.GetEntry("FileVista.Administration.Email") %>:</label></td>
                <td><asp:TextBox ID="Email" runat="server" MaxLength="100" /><asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="Email" Display="None" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></td></tr>
            <tr><td><label for="Description"><%= Language.GetEntry("Label.Column.Description") %>:</label></td>
                <td><asp:TextBox ID="Description" runat="server" MaxLength="255" /></td></tr>
            <tr><td></td><td><asp:CheckBox ID="CheckBoxChangePassword" runat="server" /></td></tr>
            <tr><td><asp:Label ID="LabelPassword" runat="server" AssociatedControlID="Password"><%= Language.GetEntry("FileVista.Administration.Password") %>:</asp:Label></td>
                <td><asp:TextBox ID="Password" runat="server" TextMode="Password" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="Password" Display="None" /></td></tr>
            <tr><td><asp:Label ID="LabelPasswordConfirm" runat="server" AssociatedControlID="PasswordConfirm"><%= Language.GetEntry("FileVista.Administration.ConfirmPassword") %>:</asp:Label></td>
                <td><asp:TextBox ID="PasswordConfirm" runat="server" TextMode="Password" /><asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="PasswordConfirm" ControlToCompare="Password" Display="None" /></td></tr>
        </table>
        <div class="options">
            <asp:CheckBox ID="CheckBox3" runat="server" /><br />
            <asp:CheckBox ID="CheckBox2" runat="server" /><br />
            <asp:CheckBox ID="CheckBox1" runat="server" /><br />
            <asp:CheckBox ID="CheckBox4" runat="server" /><br />
            <asp:CheckBox ID="CheckBox5" runat="server" />
        </div>
        <div class="buttons">
            <asp:Button ID="Button1" runat="server" OnClick="Button1_Click" />
            <asp:Button ID="Button2" runat="server" CausesValidation="false" OnClientClick="GleamTech.Dialog.close(false); return false;" />
        </div>
    </form>
</body>
</html>
