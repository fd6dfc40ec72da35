<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.DefaultPage" %>
<%@ Register TagPrefix="GleamTech" Namespace="GleamTech.Web.UI" Assembly="GleamTech.FileVista" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body><%= ApplicationInfo %>
    <div id="Header" style="padding: 6px 0; font: 13px sans-serif;">
        <span id="UserTitle"><%= UserTitle %> <b><%= UserFullName %></b></span>
        <% if (AdministrationUrl != null) { %> | <a id="AdministrationLink" href="<%= AdministrationUrl %>"><%= Language.GetEntry("FileVista.Action.Administration") %></a><% } %>
        <% if (LogoutAction != null) { %> | <a id="LogoutLink" href="<%= LoginUrl %>" onclick="var x = new XMLHttpRequest(); x.open('POST', '<%= LogoutAction %>'); x.setRequestHeader('Content-Type', 'application/json'); x.onloadend = function () { location.href = '<%= LoginUrl %>'; }; x.send('{}'); return false;"><%= Language.GetEntry("FileVista.Action.Logout") %></a><% } %>
    </div>
    <GleamTech:FileManager ID="FileManager" runat="server" />
</body>
</html>
