<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.ManagePublicLinksDialogPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="dialog"><%= ApplicationInfo %>
    <div id="managePublicLinksDialog"></div>
    <div class="buttons"><button type="button" onclick="GleamTech.Dialog.close(true)"><%= Language.GetEntry("Label.OK") %></button></div>
    <script type="text/javascript">
        GleamTech.FileVista.ManagePublicLinksDialog.init(<%= SerializedParameters %>);
    </script>
</body>
</html>
