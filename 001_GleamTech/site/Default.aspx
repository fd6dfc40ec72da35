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
    <GleamTech:FileManager ID="FileManager" runat="server" ClientLoaded="addPublicLinkCommands" />
    <script type="text/javascript">
        // Public links: for one selected item of a folder with the Share permission, the public link
        // dialog (a new link) and the list of the item's links, each in a window of its own.
        function addPublicLinkCommands(fileManager) {
            var share = 1073741824, update = fileManager.update, buttons = [
                ["PublicLinkDialog.aspx", "<%= Language.GetEntry("FileVista.Label.PublicLink") %>"],
                ["ManagePublicLinksDialog.aspx", "<%= Language.GetEntry("FileVista.Label.PublicLinks") %>"]
            ].map(function (command) {
                var button = fileManager.toolbar.insertBefore(document.createElement("button"), fileManager.nameBox.previousSibling);
                button.type = "button";
                button.className = "g-fm-command";
                button.textContent = command[1];
                button.onclick = function () {
                    var item = fileManager.selected()[0], current = fileManager.current;
                    window.open(command[0] + "?stateId=" + encodeURIComponent(fileManager.instanceID)
                        + "&path=" + encodeURIComponent(current.root.name + (current.path ? "/" + current.path : ""))
                        + (item.isFolder && command[0] === "PublicLinkDialog.aspx" ? "&folderName=" : "&fileName=") + encodeURIComponent(item.name),
                        "_blank", "width=560,height=480");
                };
                return button;
            });
            fileManager.update = function () {
                update.call(this);
                var enabled = !!this.current && this.selected().length === 1 && (this.current.permissions & share) === share;
                buttons.forEach(function (button) { button.disabled = !enabled; });
            };
            fileManager.update();
        }
    </script>
</body>
</html>
