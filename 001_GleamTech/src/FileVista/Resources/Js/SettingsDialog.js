// The settings dialog: its tabs, the event types to log, the number fields (kept in hidden fields),
// the order of the upload methods, and the e-mail fields that the chosen delivery method uses.
(function () {
    var byId = function (id) { return document.getElementById(id); };

    window.checkBoxBaseUrlClick = function (checked) {
        enableElement("DropDownBaseUrl", checked);
        enableElement("TextBoxBaseUrl", checked);
    };

    window.onSmtpAuthenticationChange = function (select) {
        enableElement("TextboxSmtpUserName", select.value === "Custom");
        enableElement("TextboxSmtpPassword", select.value === "Custom");
    };

    window.onEmailDeliveryChange = function (select) {
        byId("SmtpFields").style.display = select.value === "SmtpServer" ? "" : "none";
        byId("PickupFields").style.display = select.value === "SpecifiedPickupDirectory" ? "" : "none";
    };

    window.onListBoxUploadMethodChange = function (list) {
        enableElement("UploadMethodUp", list.selectedIndex > 0);
        enableElement("UploadMethodDown", list.selectedIndex >= 0 && list.selectedIndex < list.options.length - 1);
    };

    window.moveUploadMethod = function (step) {
        var list = byId("ListBoxUploadMethod"), index = list.selectedIndex;
        if (index < 0 || index + step < 0 || index + step >= list.options.length) return;
        var option = list.options[index];
        list.remove(index);
        list.add(option, index + step);
        list.selectedIndex = index + step;
        var names = [];
        for (var i = 0; i < list.options.length; i++) names.push(list.options[i].value);
        byId("UploadMethods").value = names.join(",");
        onListBoxUploadMethodChange(list);
    };

    window.addEventListener("load", function () {
        var options = window.SettingsDialogOptions;
        new GleamTech.TabPanel(byId("Tabs"), [byId("TextGeneral").value, byId("TextFolderBrowsing").value, byId("TextLogging").value, byId("TextEmail").value], byId("ActiveTab"));
        new GleamTech.EventPanel(byId("EventPanel"), options.eventSets, options.events, options.eventSetNames, options.eventNames, byId("SelectedEventTypes"));
        var numbers = document.querySelectorAll("input[data-field]");
        for (var i = 0; i < numbers.length; i++)
            numbers[i].onchange = function () { byId(this.getAttribute("data-field")).value = this.value; };
        checkBoxBaseUrlClick(byId("CheckBoxBaseUrl").checked);
        onSmtpAuthenticationChange(byId("DropDownSmtpAuthentication"));
        onEmailDeliveryChange(byId("DropDownEmailDeliveryMethod"));
        onListBoxUploadMethodChange(byId("ListBoxUploadMethod"));
        // A selected upload method is posted with the form; none is, so the reordered list posts nothing to validate.
        byId("form1").addEventListener("submit", function () { byId("ListBoxUploadMethod").selectedIndex = -1; });
    });
})();
