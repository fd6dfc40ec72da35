<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.GroupDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <asp:HiddenField ID="ClientMessage" runat="server" />
        <asp:HiddenField ID="OnLoadCommand" runat="server" />
        <asp:HiddenField ID="ActionBasePath" runat="server" />
        <asp:HiddenField ID="ListBoxValues" runat="server" />
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="error" />
        <table class="fields">
            <tr><td><label for="GroupName"><%= Language.GetEntry("FileVista.Administration.Column.Name") %>:</label></td>
                <td><asp:TextBox ID="GroupName" runat="server" MaxLength="100" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="GroupName" Display="None" /></td></tr>
            <tr><td><label for="Description"><%= Language.GetEntry("Label.Column.Description") %>:</label></td>
                <td><asp:TextBox ID="Description" runat="server" MaxLength="255" /></td></tr>
        </table>
        <fieldset>
            <legend><%= Language.GetEntry("FileVista.Administration.Column.Members") %></legend>
            <select id="Members" size="8" multiple="multiple" class="members"></select>
            <div class="member-buttons">
                <asp:Button ID="Button3" runat="server" CausesValidation="false" OnClientClick="showMemberSearch(true); return false;" /><br />
                <asp:Button ID="Button4" runat="server" CausesValidation="false" OnClientClick="removeMembers(); return false;" /><br />
                <asp:Button ID="Button5" runat="server" CausesValidation="false" OnClientClick="setManagers(true); return false;" /><br />
                <asp:Button ID="Button7" runat="server" CausesValidation="false" OnClientClick="setManagers(false); return false;" />
            </div>
            <div id="MemberSearch" class="member-search" style="display: none">
                <input type="text" id="SearchText" onkeydown="if (event.keyCode === 13) { searchMembers(); return false; }" />
                <button type="button" id="SearchButton" onclick="searchMembers()"><%= Language.GetEntry("FileVista.Administration.Search") %></button><br />
                <select id="SearchResults" size="6" multiple="multiple" class="members" ondblclick="addMembers()"></select><br />
                <button type="button" id="AddButton" onclick="addMembers()"><%= Language.GetEntry("FileVista.Administration.Add") %></button>
                <asp:Button ID="Button6" runat="server" CausesValidation="false" OnClientClick="showMemberSearch(false); return false;" />
            </div>
            <asp:CheckBox ID="CheckBox1" runat="server" />
        </fieldset>
        <p><asp:CheckBox ID="CheckBoxMaxMembers" runat="server" /> <asp:TextBox ID="TextBoxMaxMembers" runat="server" CssClass="narrow" /></p>
        <div class="buttons">
            <asp:Button ID="Button1" runat="server" OnClick="Button1_Click" OnClientClick="saveMembers();" />
            <asp:Button ID="Button2" runat="server" CausesValidation="false" OnClientClick="GleamTech.Dialog.close(false); return false;" />
        </div>
    </form>
    <script type="text/javascript">
        // the texts this dialog's script shows
        GleamTech.Util.Language.entries["FileVista.Administration.Manager"] = <%= SerializeToJson(Language.GetEntry("FileVista.Administration.Manager")) %>;
    </script>
</body>
</html>
