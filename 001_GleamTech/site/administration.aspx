<%@ Page Language="C#" Inherits="GleamTech.FileVista.Web.AdministrationPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
</head>
<body class="administration"><%= ApplicationInfo %>
    <div id="Header">
        <span class="header-title"><%= HttpUtility.HtmlEncode(Title) %></span>
        <span class="header-user" title="<%= HttpUtility.HtmlAttributeEncode(UserTitle) %>"><%= HttpUtility.HtmlEncode(UserFullName) %></span>
        <span id="HeaderLinks"></span>
    </div>
    <div id="Body">
        <div id="Sections"></div>
        <div id="Separator"></div>
        <div id="Main">
            <div class="section-title"><span id="SectionTitle"></span>
                <span id="ManagedGroupsPanel" style="display: none"><select id="ManagedGroups"></select></span>
            </div>
            <div id="ToolBar"></div>
            <div id="Grid"></div>
        </div>
    </div>
    <script type="text/javascript">
        GleamTech.FileVista.AdministrationPage.init({
            actionBasePath: "<%= ActionBasePath %>",
            resourceBasePath: "<%= ResourceBasePath %>",
            isGroupManager: <%= IsGroupManager %>,
            canLogout: <%= CanLogout %>,
            sections: <%= Sections %>,
            managedGroups: <%= ManagedGroups %>,
            eventNames: <%= EventNames %>,
            eventIcons: <%= EventIcons %>
        });
    </script>
</body>
</html>
