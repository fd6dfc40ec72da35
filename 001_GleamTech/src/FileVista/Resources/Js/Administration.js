// The administration page: the sections (users, groups, root folders, event log, public links), each a
// list that the action handler (action.ashx) fills, with the commands of the toolbar and context menus
// (UI/Administration.ToolBar.xml, UI/Administration.ContextMenus.xml), which open the dialogs.
var GleamTech = window.GleamTech || {};
GleamTech.FileVista = GleamTech.FileVista || {};
GleamTech.FileVista.AdministrationPage = (function () {
    var entry = function (key) { return GleamTech.Util.Language.getEntry(key); };
    var byId = function (id) { return document.getElementById(id); };
    var toArray = function (value) { return value === undefined || value === null ? [] : (value instanceof Array ? value : [value]); };

    // Per section: the action that lists it, the list's name in the result, the columns [row index, title].
    var sections = {
        "1": { method: "GetUsers", list: "Users", columns: [[2, "Name"], [3, "FullName"], [1, "Description"], [4, "Logins"], [5, "LastLogin"], [6, "Created"], [7, "Modified"]] },
        "2": { method: "GetGroups", list: "Groups", columns: [[2, "Name"], [1, "Description"], [3, "Members"], [4, "Created"], [5, "Modified"]] },
        "3": { method: "GetRootFolders", list: "RootFolders", columns: [[2, "Name"], [1, "Description"], [3, "Location"], [4, "Created"], [5, "Modified"]] },
        "4": { method: "GetEvents", list: "Events", columns: [[1, "Type"], [2, "Date"], [3, "Time"], [4, "User"]] },
        "6": { method: "GetPublicLinks", list: "PublicLinks", columns: [[1, "Link"], [2, "Path"], [3, "Owner"], [4, "Hits"], [5, "LastHit"], [6, "Expiration"], [7, "HitLimit"], [8, "Created"], [9, "Modified"]] }
    };
    var dialogSizes = {
        UserDialog: [480, 470], GroupDialog: [560, 500], RootFolderDialog: [860, 620], EventDialog: [480, 380], EventFilterDialog: [480, 470],
        SettingsDialog: [680, 560], LicenseDialog: [540, 420], AboutDialog: [540, 500], UserSettingsDialog: [480, 340], UserImportDialog: [760, 560]
    };

    var options, isAdministrator, current, grid, toolBar, eventFilter = {};

    var managedGroupId = function () {
        var list = byId("ManagedGroups");
        return isAdministrator || !list ? null : parseInt(list.value, 10);
    };

    var call = function (method, values, success) {
        GleamTech.Util.Json.post(options.actionBasePath + method, values, success, function (message) {
            if (message === "SessionExpiredOrUserNotFound")
                location.href = "login.aspx";
            else
                alert(message);
        });
    };

    var openDialog = function (page, query, refresh) {
        var size = dialogSizes[page] || [500, 400];
        GleamTech.ModalDialog.open(page + ".aspx" + (query ? "?" + query : ""), size[0], size[1], function (changed) {
            if (changed && refresh) load();
        });
    };

    // The commands of a section's toolbar or context menu, without the administrators' own for group managers.
    var items = function (data, root) {
        var result = [];
        toArray(data && data[root] && data[root].Section).forEach(function (section) {
            if (section.id === current)
                toArray(section.Item).forEach(function (item) {
                    if (isAdministrator || item.administrator !== "true")
                        result.push({ command: item.command, text: entry(item.text) });
                });
        });
        return result;
    };

    var load = function () {
        var section = sections[current];
        var values = { managedGroupId: managedGroupId() };
        if (current === "4")
            for (var key in eventFilter) values[key] = eventFilter[key];
        call(section.method, values, function (result) {
            grid.setRows(result[section.list] || []);
            updateToolBar();
        });
    };

    var updateToolBar = function () {
        var count = grid.selected.length;
        ["Edit", "Rename", "Open"].forEach(function (command) { toolBar.enable(command, count === 1); });
        toolBar.enable("Delete", count > 0);
    };

    var showSection = function (id) {
        current = id;
        byId("SectionTitle").textContent = options.sections.filter(function (s) { return s[1] === id; })[0][0];
        grid.setColumns(sections[id].columns.map(function (column) {
            var result = { index: column[0], title: entry("FileVista.Administration.Column." + column[1]) };
            if (id === "4" && column[0] === 1)
                result.render = function (value) {
                    var span = document.createElement("span");
                    var icon = span.appendChild(document.createElement("img"));
                    icon.src = options.resourceBasePath + "/Images/Events/" + options.eventIcons[value];
                    icon.alt = "";
                    span.appendChild(document.createTextNode(entry("FileVista.Event." + options.eventNames[value])));
                    return span;
                };
            return result;
        }));
        grid.setRows([]);
        toolBar.setItems(items(GleamTech.FileVista.AdministrationPageToolBarData, "ToolBar"));
        load();
    };

    var selectedIds = function () { return grid.selected.map(function (row) { return row[0]; }); };

    var deleteSelected = function () {
        if (!grid.selected.length || !confirm(entry("FileVista.Administration.ConfirmDelete")))
            return;
        var ids = selectedIds(), group = managedGroupId();
        var next = function () {
            if (!ids.length) return load();
            var id = ids.shift();
            if (current === "2") call("DeleteGroup", { groupId: id }, next);
            else if (current === "3") call("DeleteRootFolder", { rootFolderId: id }, next);
            else if (current === "6") call("DeletePublicLink", { publicLinkId: id, managedGroupId: group }, next);
        };
        if (current === "1")
            call("DeleteUsers", { userIds: ids, managedGroupId: group }, load);
        else
            next();
    };

    var renameSelected = function () {
        var row = grid.selected[0];
        var name = row && prompt(entry("FileVista.Administration.EnterNewName"), row[2]);
        if (!name || name === row[2])
            return;
        if (current === "1") call("RenameUser", { userId: row[0], newUserName: name, managedGroupId: managedGroupId() }, load);
        else if (current === "2") call("RenameGroup", { groupId: row[0], newGroupName: name }, load);
        else if (current === "3") call("RenameRootFolder", { rootFolderId: row[0], newRootFolderName: name }, load);
    };

    var run = function (command) {
        var row = grid.selected[0], group = managedGroupId(), groupQuery = group ? "groupId=" + group : "";
        switch (command) {
            case "NewUser": return openDialog("UserDialog", groupQuery, true);
            case "NewGroup": return openDialog("GroupDialog", "", true);
            case "NewRootFolder": return openDialog("RootFolderDialog", "", true);
            case "ImportUsers": return openDialog("UserImportDialog", "", true);
            case "Refresh": return load();
            case "Delete": return deleteSelected();
            case "Rename": return renameSelected();
            case "Filter": return openDialog("EventFilterDialog", "", false);
            case "Open": return row && window.open("public.ashx/" + row[1], "_blank");
            case "Edit":
                if (!row) return;
                if (current === "1") openDialog("UserDialog", "userId=" + row[0] + "&" + groupQuery, true);
                else if (current === "2") openDialog("GroupDialog", "groupId=" + row[0], true);
                else if (current === "3") openDialog("RootFolderDialog", "rootFolderId=" + row[0] + "&" + groupQuery, true);
                else if (current === "4") openDialog("EventDialog", "eventId=" + row[0] + "&" + groupQuery, false);
                else if (current === "6") run("Open");
        }
    };

    var runHeader = function (command) {
        switch (command) {
            case "Files": location.href = "./"; break;
            case "Logout": call("Logout", {}, function () { location.href = "login.aspx"; }); break;
            case "UserSettingsDialog": openDialog(command, "", false); break;
            default: openDialog(command, "", false);
        }
    };

    return {
        init: function (pageOptions) {
            options = pageOptions;
            isAdministrator = options.sections.some(function (s) { return s[1] === "2"; });

            var headerItems = [{ command: "Files", text: entry("FileVista.Administration.Files") },
                { command: "UserSettingsDialog", text: entry("FileVista.Administration.MySettings") }];
            if (isAdministrator)
                headerItems.push({ command: "SettingsDialog", text: entry("FileVista.Administration.Settings") },
                    { command: "LicenseDialog", text: entry("FileVista.Administration.License") });
            headerItems.push({ command: "AboutDialog", text: entry("FileVista.Administration.About") });
            if (options.canLogout)
                headerItems.push({ command: "Logout", text: entry("FileVista.Administration.Logout") });
            new GleamTech.Header(byId("HeaderLinks"), headerItems, runHeader);

            if (!isAdministrator) {
                var list = byId("ManagedGroups");
                options.managedGroups.forEach(function (group) {
                    list.appendChild(new Option(group[0], group[1]));
                });
                list.onchange = load;
                byId("ManagedGroupsPanel").style.display = "";
            }

            toolBar = new GleamTech.ToolBar(byId("ToolBar"), run);
            grid = new GleamTech.GridView(byId("Grid"), {
                onOpen: function () { run("Edit"); },
                onSelectionChange: updateToolBar,
                onContextMenu: function (e) {
                    GleamTech.ContextMenu.show(e.pageX, e.pageY, items(GleamTech.FileVista.AdministrationPageContextMenusData, "ContextMenus"), run);
                }
            });
            new GleamTech.Separator(byId("Separator"));

            var tree = new GleamTech.TreeView(byId("Sections"), function (node) { showSection(node.value); });
            var first = null;
            options.sections.forEach(function (section) {
                var node = tree.add({ text: section[0], value: section[1] });
                first = first || node;
            });
            tree.select(first);
        },

        // Called by the event filter dialog with {types, userName, fromDate, toDate}.
        setEventFilter: function (filter) {
            eventFilter = filter;
            if (current === "4") load();
        },

        getEventFilter: function () { return eventFilter; }
    };
})();
