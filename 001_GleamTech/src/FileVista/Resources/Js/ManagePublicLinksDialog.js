// The public links of an item of the file manager: a list of them (the action handler's GetPublicLinks
// rows: id, name in the URL, path, owner, hits, last hit, expiration, hit limit, created, modified). A
// double click or the context menu edits a link in the public link dialog; the context menu also opens
// or deletes it.
var GleamTech = window.GleamTech || {};
GleamTech.FileVista = GleamTech.FileVista || {};
GleamTech.FileVista.ManagePublicLinksDialog = (function () {
    var entry = function (key) { return GleamTech.Util.Language.getEntry(key); };
    var columns = [[1, "Name"], [3, "Owner"], [4, "Hits"], [5, "LastHit"], [6, "Expiration"], [7, "HitLimit"], [8, "Created"], [9, "Modified"]];

    return {
        // The page's parameters: element id, culture, resource paths, action handler path, root folder id,
        // path, item name and the links.
        init: function (parameters) {
            var actionBasePath = parameters[4], query = { rootFolderId: parameters[5], path: parameters[6], name: parameters[7] };
            // A link's URL: the public link handler beside the action handler, with the link's resource name.
            var url = function (row) { return actionBasePath.replace(/action\.ashx\/$/, "public.ashx/") + row[1]; };
            var grid = new GleamTech.GridView(document.getElementById(parameters[0]), {
                columns: columns.map(function (column) { return { index: column[0], title: entry("FileVista.Administration.Column." + column[1]) }; }),
                onOpen: function (row) { run("Edit", row); },
                onContextMenu: function (e) {
                    var menus = GleamTech.FileVista.ManagePublicLinksDialogContextMenusData.ContextMenus.Section.filter(function (s) { return s.id === "6"; })[0];
                    GleamTech.ContextMenu.show(e.pageX, e.pageY, [{ command: "Edit", text: entry("FileVista.Administration.Edit") }].concat(menus.Item.map(function (item) {
                        return { command: item.command, text: entry(item.text) };
                    })), function (command) { run(command, grid.selected[0]); });
                }
            });
            var load = function () {
                GleamTech.Util.Json.post(actionBasePath + "GetPublicLinks", query, function (result) { grid.setRows(result.PublicLinks); }, alert);
            };
            var run = function (command, row) {
                if (!row) return;
                if (command === "Open")
                    window.open(url(row), "_blank");
                else if (command === "Delete" && confirm(entry("FileVista.Administration.ConfirmDelete")))
                    GleamTech.Util.Json.post(actionBasePath + "DeletePublicLink", { publicLinkId: row[0] }, load, alert);
                else if (command === "Edit")
                    GleamTech.ModalDialog.open("PublicLinkDialog.aspx?publicLinkId=" + row[0], 520, 420, load);
            };
            grid.setRows(parameters[8]);
        }
    };
})();
