// The user importer (GleamTech.FileVista.UserImporter) in its plainest form: choose the directory (this
// machine, Active Directory, AD LDS), give its server, container, credentials and a name filter, list the
// users that action.ashx/GetUserPrincipals finds, tick some and import them with ImportUserPrincipals; the
// server's errors are shown in the file manager's message box (Js/MessageBox.js of the "fu" store, first in the bundle).
// The component's page script creates it through Ext.onReady/Ext.create; where no Ext library is on the
// page, the two are defined here.
var Ext = window.Ext || {
    onReady: function (fn) {
        if (document.readyState === "loading") document.addEventListener("DOMContentLoaded", fn); else fn();
    },
    create: function (className, config) {
        var type = window;
        className.split(".").forEach(function (part) { type = type[part]; });
        return new type(config);
    }
};

var GleamTech = window.GleamTech || {};
GleamTech.FileVista = GleamTech.FileVista || {};

GleamTech.FileVista.UserImporter = function (config) {
    var self = this;
    var element = document.getElementById(config.id) || document.body.appendChild(document.createElement("div"));
    element.id = config.id;
    element.className = "userImporter";
    element.innerHTML =
        '<table class="fields">' +
        '<tr><td><label for="ImportContextType">Import from:</label></td><td><select id="ImportContextType">' +
        '<option value="Machine">Local machine accounts</option><option value="Domain">Active Directory (LDAP)</option>' +
        '<option value="ApplicationDirectory">AD LDS (LDAP)</option></select></td></tr>' +
        '<tr><td><label for="ImportName">Server:</label></td><td><input type="text" id="ImportName" /></td></tr>' +
        '<tr><td><label for="ImportContainer">Container:</label></td><td><input type="text" id="ImportContainer" /></td></tr>' +
        '<tr><td><label for="ImportUser">User:</label></td><td><input type="text" id="ImportUser" /></td></tr>' +
        '<tr><td><label for="ImportPassword">Password:</label></td><td><input type="password" id="ImportPassword" /></td></tr>' +
        '<tr><td></td><td><label><input type="checkbox" id="ImportUseUpn" /> Use user principal names (user@domain)</label></td></tr>' +
        '<tr><td><label for="ImportNameStartsWith">Name starts with:</label></td><td><input type="text" id="ImportNameStartsWith" /></td></tr>' +
        '</table>' +
        '<div class="buttons"><input type="button" id="ImportSearch" value="Search" /></div>' +
        '<div id="ImportMessage"></div>' +
        '<table id="ImportUsers" class="grid"><thead><tr><th><input type="checkbox" id="ImportSelectAll" /></th>' +
        '<th>User name</th><th>Full name</th><th>E-mail</th><th>Description</th><th>Result</th></tr></thead><tbody></tbody></table>' +
        '<div class="buttons"><input type="button" id="ImportButton" value="Import selected users" disabled="disabled" /></div>';

    function byId(id) { return document.getElementById(id); }

    self.users = [];

    function post(method, parameters, success) {
        var request = new XMLHttpRequest();
        request.open("POST", config.handlerUrl + method);
        request.setRequestHeader("Content-Type", "application/json; charset=utf-8");
        request.onload = function () {
            var result;
            try { result = JSON.parse(request.responseText); } catch (e) { result = { message: request.statusText }; }
            if (request.status === 200) success(result);
            else showError(result && result.message || request.statusText);
        };
        request.onerror = function () { showError("The request failed."); };
        request.send(JSON.stringify(parameters));
    }

    function showMessage(text) {
        byId("ImportMessage").textContent = text;
    }

    // The server's error messages (line breaks written as <br/>) go to the message box.
    function showError(text) {
        showMessage("");
        GleamTech.MessageBox.show("Error", text);
    }

    function cell(row, content) {
        var td = row.insertCell(-1);
        if (typeof content === "string" || content == null) td.textContent = content || ""; else td.appendChild(content);
        return td;
    }

    function listUsers(users) {
        var body = byId("ImportUsers").tBodies[0];
        body.innerHTML = "";
        self.users = users;
        users.forEach(function (user, i) {
            var row = body.insertRow(-1);
            var checkBox = document.createElement("input");
            checkBox.type = "checkbox";
            checkBox.value = i;
            checkBox.disabled = user.importSuccess === true;
            cell(row, checkBox);
            cell(row, user.userName);
            cell(row, user.fullName);
            cell(row, user.email);
            cell(row, user.description);
            cell(row, user.importMessage).className = user.importSuccess === false ? "error" : "";
        });
        byId("ImportSelectAll").checked = false;
        byId("ImportButton").disabled = users.length === 0;
    }

    function onContextTypeChange() {
        var machine = byId("ImportContextType").value === "Machine";
        byId("ImportName").value = machine ? config.machineName : "";
        ["ImportContainer", "ImportUser", "ImportPassword", "ImportUseUpn"].forEach(function (id) { byId(id).disabled = machine; });
        byId("ImportUseUpn").checked = byId("ImportContextType").value === "ApplicationDirectory";
    }

    byId("ImportContextType").onchange = onContextTypeChange;
    onContextTypeChange();

    byId("ImportSelectAll").onclick = function () {
        var checked = this.checked;
        [].forEach.call(byId("ImportUsers").tBodies[0].querySelectorAll("input[type=checkbox]"), function (checkBox) {
            if (!checkBox.disabled) checkBox.checked = checked;
        });
    };

    byId("ImportSearch").onclick = function () {
        showMessage("Searching...");
        post("GetUserPrincipals", {
            contextType: byId("ImportContextType").value,
            name: byId("ImportName").value,
            container: byId("ImportContainer").value,
            user: byId("ImportUser").value,
            password: byId("ImportPassword").value,
            useUpn: byId("ImportUseUpn").checked,
            nameStartsWith: byId("ImportNameStartsWith").value
        }, function (users) {
            showMessage(users.length + " user(s) found.");
            listUsers(users);
        });
    };

    byId("ImportButton").onclick = function () {
        var selected = [].filter.call(byId("ImportUsers").tBodies[0].querySelectorAll("input[type=checkbox]"), function (checkBox) {
            return checkBox.checked && !checkBox.disabled;
        }).map(function (checkBox) { return self.users[checkBox.value]; });

        if (selected.length === 0) {
            showError("Select the users to import.");
            return;
        }

        post("ImportUserPrincipals", { users: selected }, function (results) {
            var imported = results.filter(function (user) { return user.importSuccess; }).length;
            showMessage(imported + " of " + results.length + " user(s) imported.");
            listUsers(self.users.map(function (user, i) {
                var index = selected.indexOf(user);
                return index < 0 ? user : results[index];
            }));
        });
    };
};
