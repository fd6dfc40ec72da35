<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.ShowDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="showdialog"><%= ApplicationInfo %>
    <div id="ShowDialog" data-dialog="<%= InsertDialog %>" data-action-base-path="<%= ActionBasePath %>"></div>
</body>
</html>
