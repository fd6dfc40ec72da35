// The location dialog: shows the fields of the chosen location type and of the chosen identity to
// connect as; when the location is made (SetAndClose) it goes to the root folder dialog that opened it.
(function () {
    var byId = function (id) { return document.getElementById(id); };

    window.onConnectAsDropDownListChange = function (select) {
        var rows = document.querySelectorAll("tr.connect-as");
        for (var i = 0; i < rows.length; i++)
            rows[i].style.display = rows[i].getAttribute("data-index") === String(select.selectedIndex) ? "" : "none";
    };

    GleamTech.Dialog.commands.SetAndClose = function () {
        window.parent.setLocation(byId("SerializedLocation").value, byId("SerializedCensoredLocation").value);
        GleamTech.Dialog.close(true);
    };

    window.addEventListener("load", function () {
        var type = byId("TypeDropDownList").value;
        var groups = document.querySelectorAll("tbody.location-fields");
        for (var i = 0; i < groups.length; i++)
            groups[i].style.display = groups[i].getAttribute("data-type") === type ? "" : "none";
        onConnectAsDropDownListChange(byId("ConnectAsDropDownList"));
    });
})();
