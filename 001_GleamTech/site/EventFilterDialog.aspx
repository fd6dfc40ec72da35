<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.EventFilterDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <form id="form1" runat="server">
        <input type="hidden" id="SelectedEventTypes" value="<%= SelectedEventTypes %>" />
        <div id="EventPanel" class="event-panel"></div>
        <table class="fields">
            <tr><td><label for="TextBoxUser"><%= Language.GetEntry("Label.Column.User") %>:</label></td>
                <td><asp:TextBox ID="TextBoxUser" runat="server" /></td></tr>
            <tr><td><label for="TextBoxFromDate"><%= Language.GetEntry("FileVista.Administration.FromDate") %>:</label></td>
                <td><asp:TextBox ID="TextBoxFromDate" runat="server" /></td></tr>
            <tr><td><label for="TextBoxToDate"><%= Language.GetEntry("FileVista.Administration.ToDate") %>:</label></td>
                <td><asp:TextBox ID="TextBoxToDate" runat="server" /></td></tr>
        </table>
        <div class="buttons">
            <asp:Button ID="Button1" runat="server" OnClientClick="applyFilter(); return false;" />
            <asp:Button ID="Button2" runat="server" OnClientClick="GleamTech.Dialog.close(false); return false;" />
        </div>
    </form>
    <script type="text/javascript">
        var EventFilterDialogOptions = {
            eventSets: <%= EventSetsJsonObject %>,
            events: <%= EventsJsonObject %>,
            eventSetNames: <%= SerializeToJson(EventSetNames) %>,
            eventNames: <%= SerializeToJson(EventNames) %>
        };
    </script>
</body>
</html>
