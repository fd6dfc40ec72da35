<%@ Page Language="C#" Inherits="DocumentUltimate.Examples.ViewerPage" %>
<%@ Register TagPrefix="du" Namespace="GleamTech.DocumentUltimate.AspNet.WebForms" Assembly="GleamTech.DocumentUltimate" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Document viewer</title>
</head>
<body style="margin: 0">
    <du:DocumentViewerControl ID="documentViewer" runat="server" Width="100%" Height="100vh" />
</body>
</html>
