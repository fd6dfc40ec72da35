<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.PublicLinkDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <asp:HiddenField ID="FieldPath" runat="server" />
        <asp:HiddenField ID="FieldExpirationDays" runat="server" />
        <asp:HiddenField ID="FieldHitLimit" runat="server" />
        <asp:HiddenField ID="PasswordTemplate" runat="server" />
        <asp:HiddenField ID="ResourceBasePath" runat="server" />
        <asp:HiddenField ID="NewPublicLinkId" runat="server" />
        <asp:HiddenField ID="ExistingPublicLink" runat="server" />
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="error" />
        <table class="fields">
            <tr><td><asp:Label ID="LabelCustomName" runat="server" AssociatedControlID="TextBoxName"><%= Language.GetEntry("FileVista.Label.NameInLink") %>:</asp:Label></td>
                <td><asp:TextBox ID="TextBoxName" runat="server" /></td></tr>
        </table>
        <div class="options">
            <asp:CheckBox ID="CheckBoxIncludePath" runat="server" /><br />
            <span id="PathInLink" class="indent"><input type="text" id="TextBoxPath" class="location" /></span><br />
            <asp:CheckBox ID="CheckBoxDoNotForceSave" runat="server" /><br />
            <asp:CheckBox ID="CheckBoxExpires" runat="server" /><br />
            <asp:CheckBox ID="CheckBoxLimitHits" runat="server" /><br />
            <asp:CheckBox ID="CheckBoxPasswordProtect" runat="server" />
        </div>
        <table class="fields indent">
            <tr><td><asp:Label ID="LabelPassword" runat="server" AssociatedControlID="Password"><%= Language.GetEntry("FileVista.Administration.Password") %>:</asp:Label></td>
                <td><asp:TextBox ID="Password" runat="server" TextMode="Password" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="Password" Display="None" Enabled="false" /></td></tr>
            <tr><td><asp:Label ID="LabelPasswordConfirm" runat="server" AssociatedControlID="PasswordConfirm"><%= Language.GetEntry("FileVista.Administration.ConfirmPassword") %>:</asp:Label></td>
                <td><asp:TextBox ID="PasswordConfirm" runat="server" TextMode="Password" /><asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="PasswordConfirm" ControlToCompare="Password" Display="None" Enabled="false" /></td></tr>
        </table>
        <div class="buttons">
            <asp:Button ID="ButtonCreate" runat="server" OnClick="ButtonCreate_Click" />
            <asp:Button ID="ButtonDelete" runat="server" OnClick="ButtonDelete_Click" CausesValidation="false" />
        </div>
        <fieldset>
            <legend><%= Language.GetEntry("FileVista.Label.PublicLink") %></legend>
            <div id="LabelPublicLink" runat="server" class="wide"></div>
        </fieldset>
        <div class="buttons">
            <asp:Button ID="ButtonUpdate" runat="server" OnClick="ButtonUpdate_Click" />
            <asp:Button ID="ButtonTest" runat="server" OnClientClick="onButtonTestClick(); return false;" />
            <asp:Button ID="ButtonEmail" runat="server" OnClientClick="onButtonEmailClick(); return false;" />
            <asp:Button ID="ButtonClose" runat="server" OnClick="ButtonClose_Click" OnClientClick="return onButtonCloseClick();" />
        </div>
    </form>
</body>
</html>
