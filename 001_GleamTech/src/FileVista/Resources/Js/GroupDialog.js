// The group dialog's member list. ListBoxValues holds the members as "name:U<id>|<1 if manager>"
// joined by "/"; the list shows them, and saveMembers() writes them back before the postback.
(function () {
    var byId = function (id) { return document.getElementById(id); };
    var entry = function (key) { return GleamTech.Util.Language.getEntry(key); };

    var addOption = function (name, id, manager) {
        var option = new Option(name + (manager ? " (" + entry("FileVista.Administration.Manager") + ")" : ""), id);
        option.setAttribute("data-name", name);
        option.setAttribute("data-manager", manager ? "1" : "0");
        byId("Members").appendChild(option);
    };

    window.saveMembers = function () {
        var values = [];
        var options = byId("Members").options;
        for (var i = 0; i < options.length; i++)
            values.push(options[i].getAttribute("data-name") + ":U" + options[i].value + "|" + options[i].getAttribute("data-manager"));
        byId("ListBoxValues").value = values.join("/");
    };

    window.showMemberSearch = function (show) {
        byId("MemberSearch").style.display = show ? "" : "none";
        if (show) byId("SearchText").focus();
    };

    window.searchMembers = function () {
        GleamTech.Util.Json.post(byId("ActionBasePath").value + "SearchUsersAndGroups", { searchFor: 2, searchCriteria: byId("SearchText").value },
            function (result) {
                var list = byId("SearchResults");
                list.innerHTML = "";
                (result.UsersAndGroups || []).forEach(function (item) {
                    var option = new Option(item[2], item[1]);
                    list.appendChild(option);
                });
            }, function (message) { alert(message); });
    };

    window.addMembers = function () {
        var results = byId("SearchResults").options, members = byId("Members").options;
        for (var i = 0; i < results.length; i++) {
            if (!results[i].selected) continue;
            var exists = false;
            for (var j = 0; j < members.length; j++)
                exists = exists || members[j].value === results[i].value;
            if (!exists)
                addOption(results[i].text, results[i].value, false);
        }
        saveMembers();
    };

    window.removeMembers = function () {
        var list = byId("Members");
        for (var i = list.options.length - 1; i >= 0; i--)
            if (list.options[i].selected) list.remove(i);
        saveMembers();
    };

    window.setManagers = function (manager) {
        var options = byId("Members").options;
        for (var i = 0; i < options.length; i++)
            if (options[i].selected) {
                var name = options[i].getAttribute("data-name");
                options[i].setAttribute("data-manager", manager ? "1" : "0");
                options[i].text = name + (manager ? " (" + entry("FileVista.Administration.Manager") + ")" : "");
            }
        saveMembers();
    };

    window.addEventListener("load", function () {
        byId("ListBoxValues").value.split("/").forEach(function (value) {
            var match = /^(.*):U(\d+)\|([01])$/.exec(value);
            if (match) addOption(match[1], match[2], match[3] === "1");
        });
        var maxMembers = byId("TextBoxMaxMembers");
        byId("CheckBoxMaxMembers").checked = maxMembers.value !== "" && maxMembers.value !== "0";
        enableElement("TextBoxMaxMembers", byId("CheckBoxMaxMembers").checked);
    });
})();
