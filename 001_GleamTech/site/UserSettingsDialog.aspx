<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.UserSettingsDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <asp:HiddenField ID="CommandUrl" runat="server" />
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="error" />
        <table class="fields">
            <tbody id="CultureFields">
                <tr><td><label for="DisplayLanguagesDropDownList"><%= Language.GetEntry("FileVista.Administration.DisplayLanguage") %>:</label></td>
                    <td><asp:DropDownList ID="DisplayLanguagesDropDownList" runat="server" /></td></tr>
                <tr><td><label for="FormatLanguagesDropDownList"><%= Language.GetEntry("FileVista.Administration.FormatLanguage") %>:</label></td>
                    <td><asp:DropDownList ID="FormatLanguagesDropDownList" runat="server" /></td></tr>
            </tbody>
            <tr><td></td><td><asp:CheckBox ID="CheckBoxChangePassword" runat="server" /></td></tr>
            <tr><td><asp:Label ID="LabelPassword" runat="server" AssociatedControlID="Password"><%= Language.GetEntry("FileVista.Administration.Password") %>:</asp:Label></td>
                <td><asp:TextBox ID="Password" runat="server" TextMode="Password" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="Password" Display="None" /></td></tr>
            <tr><td><asp:Label ID="LabelPasswordConfirm" runat="server" AssociatedControlID="PasswordConfirm"><%= Language.GetEntry("FileVista.Administration.ConfirmPassword") %>:</asp:Label></td>
                <td><asp:TextBox ID="PasswordConfirm" runat="server" TextMode="Password" /><asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="PasswordConfirm" ControlToCompare="Password" Display="None" /></td></tr>
        </table>
        <div class="buttons">
            <asp:Button ID="Button1" runat="server" OnClick="Button1_Click" />
            <asp:Button ID="Button2" runat="server" CausesValidation="false" OnClientClick="GleamTech.Dialog.close(false); return false;" />
        </div>
    </form>
</body>
</html>
