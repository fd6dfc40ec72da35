<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.ExpiredPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Session expired</title>
</head>
<body style="font-family: Segoe UI, Arial, sans-serif; font-size: 13px">
    <p>Your session has expired. Please <a href="login.aspx" target="_top">log in</a> again.</p>
</body>
</html>
