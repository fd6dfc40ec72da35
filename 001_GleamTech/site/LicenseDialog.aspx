<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.LicenseDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <table class="fields">
            <tr><td><asp:Label ID="LabelLicenseType" runat="server" Text="License type:" /></td>
                <td><asp:Label ID="LicenseType" runat="server" /> <asp:Label ID="LicenseVersion" runat="server" /></td></tr>
            <tr><td><asp:Label ID="LabelLicenseFeatures" runat="server" Text="Features:" /></td><td><asp:Label ID="LicenseFeatures" runat="server" /></td></tr>
            <tr><td><asp:Label ID="LabelLicensedTo" runat="server" Text="Licensed to:" /></td><td><asp:Label ID="LicensedTo" runat="server" /></td></tr>
            <tr><td><asp:Label ID="LabelLicenseDate" runat="server" Text="Purchase date:" /></td><td><asp:Label ID="LicenseDate" runat="server" /></td></tr>
        </table>
        <p>
            <asp:RadioButton ID="RadioButtonTrialLicenseMode" runat="server" GroupName="LicenseMode" /><br />
            <asp:RadioButton ID="RadioButtonPurchasedLicenseMode" runat="server" GroupName="LicenseMode" />
        </p>
        <p class="indent">
            <asp:CheckBox ID="CheckBoxApplyLicenseKey" runat="server" /><br />
            <asp:TextBox ID="LicenseKey" runat="server" TextMode="MultiLine" Rows="4" CssClass="wide" />
        </p>
        <p><asp:Literal ID="LiteralLicenceAction" runat="server" /></p>
        <div class="buttons">
            <asp:Button ID="ButtonOK" runat="server" OnClick="ButtonOK_Click" />
        </div>
    </form>
</body>
</html>
