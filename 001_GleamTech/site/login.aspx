<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.LoginPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body><%= ApplicationInfo %>
    <form id="formLogin" runat="server" onsubmit="return login();">
        <div class="page"><input type="hidden" id="LoginAction" value="<%= LoginAction %>" />
            <img class="logo" src="<%= LoginImageUrl %>" alt="" />
            <h1><%= Title %></h1>
            <table class="fields">
                <tr><td><label for="UserName">User name:</label></td><td><input type="text" id="UserName" name="UserName" value="<%= RememberedUsername %>" autofocus="autofocus" /></td></tr>
                <tr><td><label for="Password">Password:</label></td><td><input type="password" id="Password" name="Password" /></td></tr>
                <tr><td><label for="DropDownListLanguages">Language:</label></td><td><asp:DropDownList ID="DropDownListLanguages" runat="server" AutoPostBack="true" /></td></tr>
                <tr><td></td><td><label><input type="checkbox" id="Remember" /> Remember me</label></td></tr>
            </table>
            <div id="LoginMessage" class="error"></div>
            <div class="buttons"><input type="submit" id="LoginButton" value="Log in" /></div>
            <%= DemoInfo %>
            <asp:Literal ID="Literal1" runat="server" />
        </div>
    </form>
</body>
</html>
