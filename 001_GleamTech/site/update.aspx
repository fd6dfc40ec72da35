<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.UpdatePage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>FileVista Update Wizard</title>
</head>
<body id="BodyTag" runat="server">
    <form id="form1" runat="server">
        <asp:HiddenField ID="FieldUpdateStep" runat="server" />
        <asp:HiddenField ID="FieldFromVersion" runat="server" />
        <asp:HiddenField ID="UpdateLicenseKey" runat="server" />
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <div class="page">
            <img class="logo" src="<%= ConfigurationImageUrl %>" alt="" />
            <h1><asp:Label ID="LabelSetupTitle" runat="server" /></h1>

            <div id="divUpdateStep0">
                <p>FileVista does not need an update: its configuration and database are at this version.</p>
            </div>

            <div id="divUpdateStep1">
                <p>This wizard updates the FileVista database to the new version. A backup of the configuration and the database is made in App_Data/Backup first.</p>
                <table class="fields">
                    <tr><td>Current version:</td><td><asp:Label ID="LabelOldVersion" runat="server" /></td></tr>
                    <tr><td>New version:</td><td><asp:Label ID="LabelNewVersion" runat="server" /></td></tr>
                    <% if (ShowPermissionInstructions) { %>
                    <tr><td>App_Data folder:</td><td><asp:Label ID="LabelAppDataPath" runat="server" /></td></tr>
                    <tr><td>Identity:</td><td><asp:Label ID="LabelIdentity" runat="server" /></td></tr>
                    <tr><td>Identity writing to disk:</td><td><asp:Label ID="LabelRevertedIdentity" runat="server" /></td></tr>
                    <tr><td>Write permission:</td><td><asp:Label ID="LabelPermission" runat="server" /></td></tr>
                    <% } %>
                </table>
                <% if (ShowPermissionInstructions) { %>
                <p>The identity writing to disk needs write permission on the App_Data folder.</p>
                <% } %>
            </div>

            <div id="divUpdateStep2">
                <div><asp:Literal ID="LiteralLicenceInfo" runat="server" /></div>
                <% if (UpdateLicenseKey.Value == "1") { %>
                <p><asp:TextBox ID="TextBoxLicenceKey" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
                <% } %>
            </div>

            <div id="divUpdateStep3">
                <p>The update did not complete. The backup in App_Data/Backup holds the files as they were before it.</p>
                <p><asp:TextBox ID="TextBoxUpdateError" runat="server" TextMode="MultiLine" Rows="12" Columns="60" ReadOnly="true" /></p>
            </div>

            <div id="divUpdateStep4">
                <p>FileVista's database is now at the new version. Log in to continue.</p>
            </div>

            <div class="buttons">
                <asp:Button ID="ButtonNext" runat="server" Text="Next" OnClick="ButtonNext_Click" />
                <asp:Button ID="ButtonFinish" runat="server" Text="Finish" OnClientClick="location.href = 'login.aspx'; return false;" />
            </div>
        </div>
    </form>
    <script type="text/javascript">
        (function () {
            var step = <%= UpdateStep %>;
            for (var i = 0; i <= 4; i++)
                document.getElementById("divUpdateStep" + i).style.display = i === step ? "" : "none";
        })();
    </script>
</body>
</html>
