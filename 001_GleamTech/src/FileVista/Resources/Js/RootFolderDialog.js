// The root folder dialog: its folders (GetFoldersOfRootFolders) in a tree and, per folder path, the
// access control entries of users and groups. The lists are kept in the form AccessControlSerializer
// writes and reads: {path: [inherit, {name: [isGroup, id, limitDiskUsage, quotaSize, quotaUnit,
// restrictFileTypes, allowedFileTypes, deniedFileTypes, allowedPermissions, deniedPermissions,
// allowedNotifications, deniedNotifications]}]}; they are posted as PostedAccessControlLists.
(function () {
    var byId = function (id) { return document.getElementById(id); };
    var entry = function (key) { return GleamTech.Util.Language.getEntry(key); };
    var options, lists, tree, currentPath, currentName;

    var post = function (method, values, success) {
        GleamTech.Util.Json.post(byId("ActionBasePath").value + method, values, success, function (message) { alert(message); });
    };

    var pathList = function (create) {
        var list = lists[currentPath];
        if (!list && create)
            list = lists[currentPath] = [currentPath !== "/", {}];
        return list;
    };

    var currentEntry = function () {
        var list = pathList(false);
        return list && currentName ? list[1][currentName] : null;
    };

    var loadFolders = function (node, done) {
        post("GetFoldersOfRootFolders", {
            rootFolderId: options.rootFolderId || null,
            name: byId("RFName").value,
            location: byId("Location").value,
            folderPath: node.value,
            managedGroupId: options.groupId || null,
            createIfNotExists: false
        }, function (result) {
            done((result.FoldersOfRootFolder || []).map(function (folder) {
                return { text: folder[0], value: (node.value === "/" ? "" : node.value) + "/" + folder[0], hasChildren: folder[1] };
            }));
        });
    };

    var showPath = function (node) {
        currentPath = node.value;
        currentName = null;
        byId("PathTitle").textContent = node.value;
        var list = pathList(false);
        byId("InheritLabel").style.display = currentPath === "/" ? "none" : "";
        byId("Inherit").checked = list ? list[0] : true;
        var entries = byId("Entries");
        entries.innerHTML = "";
        if (list)
            for (var name in list[1])
                entries.appendChild(new Option(name + (list[1][name][0] ? " (" + entry("FileVista.Administration.Group") + ")" : ""), name));
        showEntry();
    };

    var fillFlags = function (table, names, values, allowed, denied, allowIndex, denyIndex) {
        table.innerHTML = "";
        var head = table.insertRow(-1);
        head.insertCell(-1);
        head.insertCell(-1).textContent = entry("FileVista.Administration.Allow");
        head.insertCell(-1).textContent = entry("FileVista.Administration.Deny");
        for (var name in values) {
            if (!values[name]) continue;
            (function (value) {
                var row = table.insertRow(-1);
                row.insertCell(-1).textContent = names[name];
                [[allowed, allowIndex], [denied, denyIndex]].forEach(function (pair) {
                    var box = row.insertCell(-1).appendChild(document.createElement("input"));
                    box.type = "checkbox";
                    box.checked = (pair[0] & value) !== 0;
                    box.onclick = function () {
                        var e = currentEntry();
                        e[pair[1]] = this.checked ? (e[pair[1]] | value) : (e[pair[1]] & ~value);
                    };
                });
            })(values[name]);
        }
    };

    var showEntry = function () {
        var e = currentEntry();
        byId("EntryTabs").style.display = e ? "" : "none";
        if (!e) return;
        fillFlags(byId("PermissionTable"), options.names.Permission, options.permissions, e[8], e[9], 8, 9);
        fillFlags(byId("NotificationTable"), options.names.Notification, options.notifications, e[10], e[11], 10, 11);
        byId("PermissionSet").selectedIndex = 0;
        byId("NotificationSet").selectedIndex = 0;
        byId("LimitDiskUsage").checked = e[2] === true;
        byId("QuotaSize").value = e[3] === null ? "" : e[3];
        byId("QuotaUnit").value = e[4] === null ? "2" : String(e[4]);
        byId("RestrictFileTypes").checked = e[5] === true;
        byId("AllowedFileTypes").value = e[6] || "";
        byId("DeniedFileTypes").value = e[7] || "";
    };

    var fillSets = function (select, sets, names) {
        select.appendChild(new Option("", ""));
        for (var name in sets)
            select.appendChild(new Option(names[name], sets[name]));
    };

    window.onSetChange = function (select, allowIndex, denyIndex) {
        var e = currentEntry();
        if (!e || select.value === "") return;
        e[allowIndex] = parseInt(select.value, 10);
        e[denyIndex] = 0;
        showEntry();
    };

    window.onQuotaChange = function () {
        var e = currentEntry(), size = parseInt(byId("QuotaSize").value, 10);
        e[2] = byId("LimitDiskUsage").checked;
        e[3] = isNaN(size) ? null : size;
        e[4] = isNaN(size) ? null : parseInt(byId("QuotaUnit").value, 10);
    };

    window.onFileTypesChange = function () {
        var e = currentEntry();
        e[5] = byId("RestrictFileTypes").checked;
        e[6] = byId("AllowedFileTypes").value || null;
        e[7] = byId("DeniedFileTypes").value || null;
    };

    window.onInheritClick = function (box) {
        pathList(true)[0] = box.checked;
    };

    window.onEntryChange = function (select) {
        currentName = select.value;
        showEntry();
    };

    window.showEntrySearch = function (show) {
        byId("EntrySearch").style.display = show ? "" : "none";
        if (show) byId("SearchText").focus();
    };

    window.searchEntries = function () {
        post("SearchUsersAndGroups", {
            searchFor: options.groupId ? 4 : 1,
            searchCriteria: byId("SearchText").value,
            managedGroupId: options.groupId || null
        }, function (result) {
            var list = byId("SearchResults");
            list.innerHTML = "";
            (result.UsersAndGroups || []).forEach(function (item) {
                var option = new Option(item[2] + (item[0] === "G" ? " (" + entry("FileVista.Administration.Group") + ")" : ""), item[1]);
                option.setAttribute("data-name", item[2]);
                option.setAttribute("data-group", item[0] === "G" ? "1" : "0");
                list.appendChild(option);
            });
        });
    };

    window.addEntry = function () {
        var option = byId("SearchResults").selectedOptions[0];
        if (!option || !currentPath) return;
        var name = option.getAttribute("data-name"), list = pathList(true);
        if (!list[1][name])
            list[1][name] = [option.getAttribute("data-group") === "1", parseInt(option.value, 10), null, null, null, null, null, null, 0, 0, 0, 0];
        currentName = name;
        showPath({ value: currentPath });
        byId("Entries").value = name;
        currentName = name;
        showEntry();
    };

    window.removeEntry = function () {
        var list = pathList(false);
        if (!list || !currentName) return;
        delete list[1][currentName];
        showPath({ value: currentPath });
    };

    window.onNameChange = function (box) {
        if (tree && tree.root) tree.root.label.textContent = box.value || "/";
    };

    window.chooseLocation = function () {
        GleamTech.ModalDialog.open("LocationDialog.aspx?location=" + encodeURIComponent(byId("Location").value), 560, 400);
    };

    // Called by the location dialog with the location chosen there.
    window.setLocation = function (location, censoredLocation) {
        byId("Location").value = location;
        byId("CensoredLocation").value = censoredLocation;
        resetTree();
    };

    window.savePostedAccessControlLists = function () {
        byId("PostedAccessControlLists").value = JSON.stringify(lists);
    };

    var resetTree = function () {
        tree.clear();
        tree.root = tree.add({ text: byId("RFName").value || "/", value: "/", hasChildren: byId("Location").value !== "" || !!options.rootFolderId });
        tree.select(tree.root);
        if (tree.root.hasChildren)
            tree.expand(tree.root, true);
    };

    window.addEventListener("load", function () {
        options = window.RootFolderDialogOptions;
        lists = options.accessControlLists;
        fillSets(byId("PermissionSet"), options.permissionSets, options.names.PermissionSet);
        fillSets(byId("NotificationSet"), options.notificationSets, options.names.NotificationSet);
        for (var unit in options.quotaUnits)
            byId("QuotaUnit").appendChild(new Option(unit, options.quotaUnits[unit]));
        new GleamTech.TabPanel(byId("EntryTabs"), options.tabs);
        tree = new GleamTech.TreeView(byId("FolderTree"), showPath, loadFolders);
        resetTree();
    });
})();
