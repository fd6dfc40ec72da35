<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.ConfigurationPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>FileVista Configuration Wizard</title>
</head>
<body id="BodyTag" runat="server">
    <form id="formSetup" runat="server">
        <asp:HiddenField ID="FieldSetupStep" runat="server" />
        <asp:HiddenField ID="FieldProvider" runat="server" />
        <asp:HiddenField ID="FieldConnectionString" runat="server" />
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <div class="page">
            <img class="logo" src="<%= ConfigurationImageUrl %>" alt="" />
            <h1><asp:Label ID="LabelSetupTitle" runat="server" /></h1>
            <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="error" />

            <div id="divSetupStep0" runat="server">
                <p>FileVista is already configured. To run the wizard again, remove App_Data/FileVista.config.</p>
            </div>

            <div id="divSetupStep1" runat="server">
                <p>This wizard configures FileVista. The application data folder must be writable.</p>
                <table class="fields">
                    <tr><td>Version:</td><td><asp:Label ID="LabelAppVersion" runat="server" /></td></tr>
                    <tr><td>Application path:</td><td><asp:Label ID="LabelAppPath" runat="server" /></td></tr>
                    <tr><td>Machine name:</td><td><asp:Label ID="LabelMachineName" runat="server" /></td></tr>
                    <tr><td>Operating system:</td><td><asp:Label ID="LabelOperatingSystem" runat="server" /></td></tr>
                    <tr><td>Framework:</td><td><asp:Label ID="LabelFramework" runat="server" /></td></tr>
                    <tr><td>Web framework:</td><td><asp:Label ID="LabelWebFramework" runat="server" /></td></tr>
                    <tr><td>App_Data folder:</td><td><asp:Label ID="LabelAppDataPath" runat="server" /></td></tr>
                    <tr><td>Identity:</td><td><asp:Label ID="LabelIdentity" runat="server" /></td></tr>
                    <tr><td>Identity writing to disk:</td><td><asp:Label ID="LabelRevertedIdentity" runat="server" /></td></tr>
                    <tr><td>Write permission:</td><td><asp:Label ID="LabelPermission" runat="server" /></td></tr>
                </table>
            </div>

            <div id="divSetupStep2" runat="server">
                <p><asp:RadioButton ID="RadioButtonVistaDB" runat="server" GroupName="DbType" Text="VistaDB (embedded database file)" /></p>
                <table class="fields" id="VistaDBSettings">
                    <tr><td>Database file:</td><td><asp:TextBox ID="TextBoxVistaDBFilePath" runat="server" /></td></tr>
                </table>
                <p><asp:RadioButton ID="RadioButtonSqlServer" runat="server" GroupName="DbType" Text="SQL Server (the database must exist)" /></p>
                <table class="fields" id="SqlServerSettings">
                    <tr><td>Server:</td><td><asp:TextBox ID="TextBoxSqlServer" runat="server" /></td></tr>
                    <tr><td>Database:</td><td><asp:TextBox ID="TextBoxSqlDatabase" runat="server" /></td></tr>
                    <tr><td></td><td><asp:CheckBox ID="CheckBoxSqlTrusted" runat="server" Text="Use Windows authentication" /></td></tr>
                    <tbody id="SqlServerCredentials">
                        <tr><td>User name:</td><td><asp:TextBox ID="TextBoxSqlUser" runat="server" /></td></tr>
                        <tr><td>Password:</td><td><asp:TextBox ID="TextBoxSqlPassword" runat="server" TextMode="Password" /></td></tr>
                    </tbody>
                </table>
            </div>

            <div id="divSetupStep3" runat="server">
                <table class="fields">
                    <tr><td>Administrator user name:</td><td><asp:TextBox ID="TextBoxAdministrator" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="TextBoxAdministrator" Display="None" /></td></tr>
                    <tr><td>Password:</td><td><asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" /><asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="TextBoxPassword" Display="None" /></td></tr>
                    <tr><td>Confirm password:</td><td><asp:TextBox ID="TextBoxPasswordConfirm" runat="server" TextMode="Password" /><asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="TextBoxPasswordConfirm" ControlToCompare="TextBoxPassword" Display="None" /></td></tr>
                    <tr><td>Display language:</td><td><asp:DropDownList ID="DisplayLanguagesDropDownList" runat="server" /></td></tr>
                    <tr><td>Format language:</td><td><asp:DropDownList ID="FormatLanguagesDropDownList" runat="server" /></td></tr>
                    <tr><td>Root folder name:</td><td><asp:TextBox ID="TextBoxRFName" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="TextBoxRFName" Display="None" /></td></tr>
                    <tr><td>Root folder path:</td><td><asp:TextBox ID="TextBoxRFPath" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="TextBoxRFPath" Display="None" /></td></tr>
                </table>
            </div>

            <div id="divSetupStep4" runat="server">
                <p>FileVista is configured. Log in with the administrator account to start.</p>
            </div>

            <div class="buttons">
                <asp:Button ID="ButtonNext" runat="server" Text="Next" OnClick="ButtonNext_Click" />
                <asp:Button ID="ButtonFinish" runat="server" Text="Finish" OnClientClick="location.href = 'login.aspx'; return false;" CausesValidation="false" />
            </div>
        </div>
    </form>
    <script type="text/javascript">
        (function () {
            var step = <%= setupStep %>;
            for (var i = 0; i <= 4; i++) {
                var div = document.getElementById("divSetupStep" + i);
                if (div) div.style.display = i === step ? "" : "none";
            }
        })();
    </script>
</body>
</html>
