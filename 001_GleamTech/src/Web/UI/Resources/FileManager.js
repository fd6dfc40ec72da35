// The plain client of the FileManager control. It finds each div.GleamTech.FileManager that the control
// renders, reads its data- attributes and root folder divs, and offers a folder tree, a file list and a
// command for each action. Actions are POSTed to {actionHandlerUrl}{Method} as "name=JSON value" lines;
// downloads are form posts (fields holding JSON values) into a frame or a new window; uploads are
// multipart posts to the upload handler with ?UploadMethod=Browser, answered "UploadSaved:" or
// "UploadFailed:" + JSON string.
var GleamTech = window.GleamTech || {};
GleamTech.FileManager = GleamTech.FileManager || {};
// The bundle assigns the icon map (extension -> icon) to GleamTech.FileManager.FileExtensions.Data after
// this script, so the object is made here.
GleamTech.FileManager.FileExtensions = GleamTech.FileManager.FileExtensions || {};

(function () {
    var Permissions = {
        Traverse: 1, List: 2, Create: 4, Delete: 8, Rename: 16, Edit: 32, Upload: 64, Download: 128,
        Compress: 256, Extract: 512, Cut: 1024, Copy: 2048, Paste: 4096
    };

    var Commands = [
        ["refresh", "Refresh"], ["newFolder", "New folder"], ["rename", "Rename"], ["delete", "Delete"],
        ["copy", "Copy"], ["cut", "Cut"], ["paste", "Paste"], ["addToZip", "Add to zip"], ["extract", "Extract"],
        ["open", "Open"], ["download", "Download"], ["downloadAsZip", "Download as zip"], ["upload", "Upload"]
    ];

    var Messages = {
        SessionExpiredOrInstanceNotFound: "Your session has expired. Reload the page to go on."
    };

    // A folder's permissions come as a number, as flag names ("Traverse, List") or not at all (null:
    // the parent folder's apply).
    function parsePermissions(value, inherited) {
        if (value === null || value === undefined || value === "")
            return inherited;
        if (/^\d+$/.test(value))
            return parseInt(value, 10);
        return value.split(",").reduce(function (mask, name) { return mask | (Permissions[name.trim()] || 0); }, 0);
    }

    function has(permissions, permission) {
        return (permissions & permission) === permission;
    }

    function formatSize(size) {
        var units = ["B", "KB", "MB", "GB", "TB"], i = 0;
        while (size >= 1024 && i < units.length - 1) { size /= 1024; i++; }
        return (i === 0 ? size : size.toFixed(i < 2 ? 0 : 2)) + " " + units[i];
    }

    function make(tagName, className, text) {
        var element = document.createElement(tagName);
        if (className)
            element.className = className;
        if (text !== undefined)
            element.textContent = text;
        return element;
    }

    function FileManager(element) {
        var self = this;
        this.element = element;
        this.instanceID = element.getAttribute("data-instanceid");
        this.actionHandlerUrl = element.getAttribute("data-actionhandlerurl");
        this.coreResourceUrl = element.getAttribute("data-coreresourceurl");
        this.showFileExtensions = element.getAttribute("data-showfileextensions") === "true";
        this.clipboard = null;
        this.current = null;
        this.folderCount = 0;

        // The upload handler's URL is on the div the control writes right after the container.
        var uploadElement = element.nextElementSibling;
        this.uploadUrl = uploadElement && uploadElement.hasAttribute("data-actionhandlerurl")
            && !uploadElement.classList.contains("g-fileulitmate-hidden") ? uploadElement.getAttribute("data-actionhandlerurl") : null;

        this.roots = [].map.call(element.querySelectorAll(".g-fileUltimate-rootFolders > div"), function (div, index) {
            return {
                index: index,
                name: div.getAttribute("data-name"),
                permissions: parseInt(div.getAttribute("data-permissions"), 10) || 0,
                allowedFileTypes: div.getAttribute("data-allowedfiletypes"),
                navigable: div.getAttribute("data-foldersnavigation") !== "false"
            };
        });

        this.toolbar = element.appendChild(make("div", "g-fm-toolbar"));
        this.buttons = {};
        Commands.forEach(function (command) {
            var button = self.toolbar.appendChild(make("button", "g-fm-command", command[1]));
            button.type = "button";
            button.setAttribute("data-command", command[0]);
            button.addEventListener("click", function () { self.run(command[0]); });
            self.buttons[command[0]] = button;
        });
        this.toolbar.appendChild(make("label", null, "Name: "));
        this.nameBox = this.toolbar.appendChild(make("input", "g-fm-name"));
        this.nameBox.type = "text";

        var body = element.appendChild(make("div", "g-fm-body"));
        this.tree = body.appendChild(make("ul", "g-fm-tree"));
        var listPane = body.appendChild(make("div", "g-fm-list"));
        this.pathBar = listPane.appendChild(make("div", "g-fm-path"));
        this.table = listPane.appendChild(make("table", "g-fm-items"));
        this.status = element.appendChild(make("div", "g-fm-status"));

        this.fileInput = element.appendChild(make("input"));
        this.fileInput.type = "file";
        this.fileInput.multiple = true;
        this.fileInput.style.display = "none";
        this.fileInput.addEventListener("change", function () { self.upload([].slice.call(self.fileInput.files)); });

        // The frame gets its name before it is put in the page, where its window takes that name.
        this.frameName = element.id + "-download";
        this.frame = make("iframe");
        this.frame.name = this.frameName;
        this.frame.style.display = "none";
        element.appendChild(this.frame);
        this.frame.addEventListener("load", function () {
            // The frame loads a page only when a download failed (a file is saved, not shown).
            var text = self.frame.contentDocument && self.frame.contentDocument.body ? self.frame.contentDocument.body.textContent : "";
            if (text.trim())
                self.showError(self.parseMessage(text));
        });

        this.roots.forEach(function (root) {
            self.tree.appendChild(self.createNode(root, "", root.name, root.permissions, root.navigable));
        });
        if (this.roots.length > 0)
            this.open(this.roots[0], "", this.roots[0].permissions);
        else
            this.update();

        // The handlers read the control's state from the session, so it is kept alive while the page is open.
        setInterval(function () { self.call("KeepSessionAlive", {}); }, 5 * 60 * 1000);
    }

    FileManager.prototype.parseMessage = function (text) {
        var message;
        try { message = JSON.parse(text.trim()); } catch (e) { message = text.trim(); }
        if (typeof message !== "string")
            message = String(message);
        return Messages[message] || message.replace(/^Invalid method request: /, "");
    };

    // Calls an action; each argument goes on its own line as name=JSON. An error comes back as HTTP 500
    // with the message as a JSON string.
    FileManager.prototype.call = function (method, args, onSuccess) {
        var self = this, request = new XMLHttpRequest();
        request.open("POST", this.actionHandlerUrl + method);
        request.setRequestHeader("Content-Type", "application/json; charset=utf-8");
        request.setRequestHeader("Accept", "application/json");
        request.onload = function () {
            if (request.status === 200) {
                if (onSuccess)
                    onSuccess(JSON.parse(request.responseText));
            } else
                self.showError(self.parseMessage(request.responseText || request.statusText));
        };
        request.onerror = function () { self.showError("The server cannot be reached."); };
        request.send(Object.keys(args).map(function (name) { return name + "=" + JSON.stringify(args[name]); }).join("\n"));
    };

    // The arguments every action starts with: the instance, the root folder and the folder's path.
    FileManager.prototype.args = function (extra) {
        var args = { instanceID: this.instanceID, rootFolderIndex: this.current.root.index, path: this.current.path };
        for (var name in extra)
            args[name] = extra[name];
        return args;
    };

    FileManager.prototype.showError = function (message) {
        this.status.textContent = message;
        this.status.className = "g-fm-status g-fm-error";
    };

    FileManager.prototype.showInfo = function (message) {
        this.status.textContent = message;
        this.status.className = "g-fm-status";
    };

    FileManager.prototype.createNode = function (root, path, name, permissions, expandable) {
        var self = this, node = make("li", "g-fm-node");
        var toggle = node.appendChild(make("span", "g-fm-toggle", expandable ? "+" : ""));
        var link = node.appendChild(make("a", "g-fm-folder", name));
        link.href = "#";
        node.setAttribute("data-root", root.index);
        node.setAttribute("data-path", path);
        link.addEventListener("click", function (e) { e.preventDefault(); self.open(root, path, permissions); });
        toggle.addEventListener("click", function () {
            if (node.querySelector("ul")) {
                node.removeChild(node.querySelector("ul"));
                toggle.textContent = "+";
            } else if (expandable)
                self.expand(node, root, path, permissions);
        });
        return node;
    };

    // Shows a folder's subfolders in the tree (TraverseFolder).
    FileManager.prototype.expand = function (node, root, path, permissions) {
        var self = this;
        this.call("TraverseFolder", { instanceID: this.instanceID, rootFolderIndex: root.index, path: path, isRefresh: false }, function (result) {
            var list = make("ul");
            (result.Folders || []).forEach(function (folder) {
                list.appendChild(self.createNode(root, path ? path + "/" + folder[0] : folder[0], folder[0],
                    parsePermissions(folder[1], permissions), folder[3] === "true" || folder[3] === "1"));
            });
            var old = node.querySelector("ul");
            if (old)
                node.removeChild(old);
            node.appendChild(list);
            node.querySelector(".g-fm-toggle").textContent = "-";
        });
    };

    // Lists a folder (ListFolder) and makes it the current folder.
    FileManager.prototype.open = function (root, path, permissions, isRefresh) {
        var self = this;
        this.call("ListFolder", { instanceID: this.instanceID, rootFolderIndex: root.index, path: path, isRefresh: !!isRefresh }, function (result) {
            self.current = { root: root, path: path, permissions: permissions };
            self.pathBar.textContent = root.name + (path ? "/" + path : "");
            self.render(result);
            if (!isRefresh)
                self.showInfo("");
        });
    };

    FileManager.prototype.refresh = function () {
        this.open(this.current.root, this.current.path, this.current.permissions, true);
        var node = this.tree.querySelector('li[data-root="' + this.current.root.index + '"][data-path="' + this.current.path.replace(/"/g, '\\"') + '"]');
        if (node && node.querySelector("ul"))
            this.expand(node, this.current.root, this.current.path, this.current.permissions);
    };

    FileManager.prototype.iconUrl = function (icon) {
        return this.coreResourceUrl + "icons/filetypes/" + (/\.png$/i.test(icon) ? icon : icon + ".png");
    };

    FileManager.prototype.render = function (result) {
        var self = this, table = this.table;
        table.innerHTML = "";
        var header = table.appendChild(make("tr"));
        ["", "", "Name", "Size", "Type", "Date Modified"].forEach(function (title) { header.appendChild(make("th", null, title)); });

        function addRow(name, isFolder, icon, size, type, modified, permissions) {
            var row = table.appendChild(make("tr", isFolder ? "g-fm-item g-fm-folderitem" : "g-fm-item"));
            row.setAttribute("data-name", name);
            row.setAttribute("data-folder", isFolder ? "true" : "false");
            var check = row.appendChild(make("td")).appendChild(make("input", "g-fm-select"));
            check.type = "checkbox";
            check.addEventListener("change", function () { self.update(); });
            var image = row.appendChild(make("td")).appendChild(make("img"));
            image.src = self.iconUrl(icon);
            image.alt = "";
            var shownName = isFolder || self.showFileExtensions || name.lastIndexOf(".") <= 0 ? name : name.substring(0, name.lastIndexOf("."));
            var nameCell = row.appendChild(make("td", "g-fm-itemname"));
            if (isFolder) {
                var link = nameCell.appendChild(make("a", null, shownName));
                link.href = "#";
                link.addEventListener("click", function (e) {
                    e.preventDefault();
                    self.open(self.current.root, self.current.path ? self.current.path + "/" + name : name, permissions);
                });
            } else
                nameCell.textContent = shownName;
            row.appendChild(make("td", "g-fm-size", size));
            row.appendChild(make("td", null, type));
            row.appendChild(make("td", null, (modified || "").split("|")[1] || ""));
        }

        (result.Folders || []).forEach(function (folder) {
            addRow(folder[0], true, "Folder", "", folder[4], folder[5], parsePermissions(folder[1], self.current.permissions));
        });
        (result.Files || []).forEach(function (file) {
            addRow(file[1], false, file[0], formatSize(parseInt(file[2], 10)), file[3], file[4]);
        });
        this.update();
    };

    FileManager.prototype.selected = function () {
        return [].filter.call(this.table.querySelectorAll("tr.g-fm-item"), function (row) {
            return row.querySelector(".g-fm-select").checked;
        }).map(function (row) {
            return { name: row.getAttribute("data-name"), isFolder: row.getAttribute("data-folder") === "true" };
        });
    };

    // Enables the commands that the folder's permissions and the selection allow.
    FileManager.prototype.update = function () {
        var permissions = this.current ? this.current.permissions : 0, items = this.current ? this.selected() : [];
        var oneFile = items.length === 1 && !items[0].isFolder;
        var enabled = {
            refresh: !!this.current,
            newFolder: has(permissions, Permissions.Create),
            rename: items.length === 1 && has(permissions, Permissions.Rename),
            "delete": items.length > 0 && has(permissions, Permissions.Delete),
            copy: items.length > 0 && has(permissions, Permissions.Copy),
            cut: items.length > 0 && has(permissions, Permissions.Cut),
            paste: !!this.clipboard && has(permissions, Permissions.Paste),
            addToZip: items.length > 0 && has(permissions, Permissions.Compress),
            extract: oneFile && /\.zip$/i.test(items[0].name) && has(permissions, Permissions.Extract),
            open: oneFile && has(permissions, Permissions.Download),
            download: oneFile && has(permissions, Permissions.Download),
            downloadAsZip: items.length > 0 && has(permissions, Permissions.Download),
            upload: !!this.uploadUrl && has(permissions, Permissions.Upload)
        };
        for (var command in this.buttons)
            this.buttons[command].disabled = !enabled[command];
    };

    FileManager.prototype.run = function (command) {
        var self = this, items = this.selected(), itemNames = items.map(function (item) { return item.name; });
        var name = this.nameBox.value.trim();
        var done = function (message) { return function () { self.refresh(); self.showInfo(message); }; };

        switch (command) {
            case "refresh":
                this.refresh();
                break;
            case "newFolder":
                this.call("CreateFolder", this.args({ folderName: name || "New Folder" }), done("Folder created."));
                break;
            case "rename":
                if (!name)
                    return this.showError("Type the new name in the Name box.");
                this.call("Rename", this.args({ itemName: itemNames[0], itemNewName: name }), done("Renamed."));
                break;
            case "delete":
                this.call("Delete", this.args({ itemNames: itemNames }), done("Deleted."));
                break;
            case "copy":
            case "cut":
                this.clipboard = { command: command, root: this.current.root, path: this.current.path, itemNames: itemNames };
                this.showInfo(itemNames.length + " item(s) " + (command === "copy" ? "copied" : "cut") + "; open a folder and paste.");
                this.update();
                break;
            case "paste":
                var clipboard = this.clipboard;
                this.call(clipboard.command === "copy" ? "Copy" : "Move", {
                    instanceID: this.instanceID, rootFolderIndex: clipboard.root.index, path: clipboard.path,
                    targetRootFolderIndex: this.current.root.index, targetPath: this.current.path, itemNames: clipboard.itemNames
                }, function () {
                    if (clipboard.command === "cut")
                        self.clipboard = null;
                    done("Pasted.")();
                });
                break;
            case "addToZip":
                var zipFileName = name || (itemNames.length === 1 ? itemNames[0].replace(/\.[^.]*$/, "") : "Archive") + ".zip";
                this.call("AddToZip", this.args({ itemNames: itemNames, zipFileName: zipFileName }), done("Added to " + zipFileName + "."));
                break;
            case "extract":
                this.call("ExtractZip", this.args({ zipFileName: itemNames[0], folderName: name }), done("Extracted."));
                break;
            case "open":
            case "download":
                this.post("Download", this.args({ fileName: itemNames[0], openInBrowser: command === "open" }), command === "open" ? "_blank" : this.frameName);
                break;
            case "downloadAsZip":
                this.post("DownloadAsZip", this.args({ itemNames: itemNames, zipFileName: name || "Download.zip" }), this.frameName);
                break;
            case "upload":
                this.fileInput.value = "";
                this.fileInput.click();
                break;
        }
    };

    // Downloads go through a form post whose fields hold the JSON values of the arguments. The form
    // stays in the page (a removed form's submission is dropped) and is reused.
    FileManager.prototype.post = function (method, args, target) {
        var form = this.form || (this.form = this.element.appendChild(make("form")));
        form.innerHTML = "";
        form.method = "post";
        form.action = this.actionHandlerUrl + method;
        form.target = target;
        form.style.display = "none";
        for (var name in args) {
            var field = form.appendChild(make("input"));
            field.type = "hidden";
            field.name = name;
            field.value = JSON.stringify(args[name]);
        }
        form.submit();
    };

    // Each file is checked by ValidateUpload, then posted to the upload module; the files of one
    // selection form one queue.
    FileManager.prototype.upload = function (files) {
        var self = this, queueID = Math.random().toString(36).substring(2), location = this.current, count = 0;

        function next(index) {
            if (index >= files.length) {
                self.refresh();
                if (count === files.length)
                    self.showInfo(count + " file(s) uploaded.");
                return;
            }
            var file = files[index];
            self.call("ValidateUpload", self.args({ fileName: file.name, fileSize: file.size }), function () {
                var data = new FormData(), request = new XMLHttpRequest();
                data.append("file", file, file.name);
                request.open("POST", self.uploadUrl + "?UploadMethod=Browser&QueueID=" + queueID
                    + "&IsLastInQueue=" + (index === files.length - 1)
                    + "&instanceID=" + encodeURIComponent(self.instanceID) + "&rootFolderIndex=" + location.root.index
                    + "&path=" + encodeURIComponent(location.path));
                request.onload = function () {
                    var text = request.responseText.trim();
                    if (text.indexOf("UploadSaved:") === 0) {
                        count++;
                        next(index + 1);
                    } else {
                        self.showError(file.name + ": " + (text.indexOf("UploadFailed:") === 0 ? self.parseMessage(text.substring("UploadFailed:".length)) : "the upload failed (HTTP " + request.status + ")."));
                        next(files.length);
                    }
                };
                request.onerror = function () { self.showError("The server cannot be reached."); };
                request.send(data);
            });
        }

        next(0);
    };

    GleamTech.FileManager.Client = FileManager;

    function start() {
        [].forEach.call(document.querySelectorAll("div.GleamTech.FileManager"), function (element) {
            element.fileManager = new FileManager(element);
            var clientLoaded = element.getAttribute("data-clientloaded");
            if (clientLoaded && typeof window[clientLoaded] === "function")
                window[clientLoaded](element.fileManager);
        });
    }

    if (document.readyState === "loading")
        document.addEventListener("DOMContentLoaded", start);
    else
        start();
})();
