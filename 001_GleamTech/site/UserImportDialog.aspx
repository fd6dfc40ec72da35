<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.UserImportDialog" %>
<%@ Register TagPrefix="fv" Namespace="GleamTech.FileVista.Web" Assembly="GleamTech.FileVista" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <style type="text/css">
        body { font-family: Segoe UI, Arial, sans-serif; font-size: 13px; margin: 8px; }
        .userImporter .fields td { padding: 2px 4px; }
        .userImporter .fields input[type=text], .userImporter .fields input[type=password], .userImporter select { width: 260px; }
        .userImporter .grid { border-collapse: collapse; margin: 8px 0; width: 100%; }
        .userImporter .grid th, .userImporter .grid td { border: 1px solid #ccc; padding: 2px 6px; text-align: left; }
        .userImporter .buttons { margin: 8px 0; }
        .userImporter .error { color: #c00; }
    </style>
</head>
<body><%= ApplicationInfo %>
    <fv:UserImportControl ID="UserImporter" runat="server" />
</body>
</html>
