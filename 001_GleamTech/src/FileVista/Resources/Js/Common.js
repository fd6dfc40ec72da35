// Helpers shared by the wizard pages.
function showClientMessage(confirmation) {
    var field = document.getElementById("ClientMessage");
    if (!field || field.value === "")
        return false;
    return confirmation ? window.confirm(field.value) : (window.alert(field.value), true);
}

// The dialog pages (framed by ModalDialog.js): after each postback their hidden fields OnLoadCommand
// and ClientMessage tell what to do; a dialog script can add or replace commands before the page loads.
var GleamTech = window.GleamTech || {};
GleamTech.Dialog = {
    host: function () {
        try { return window.parent !== window && window.parent.GleamTech ? window.parent.GleamTech.ModalDialog : null; } catch (e) { return null; }
    },

    close: function (refresh) {
        var host = this.host();
        if (host) host.close(refresh); else window.close();
    },

    commands: {
        Message: function (message) { if (message) alert(message); },
        Close: function (message) { if (message) alert(message); GleamTech.Dialog.close(false); },
        RefreshClose: function (message) { if (message) alert(message); GleamTech.Dialog.close(true); },
        Error: function (message) { if (message) alert(message); GleamTech.Dialog.close(false); },
        // The licence's user limit is reached: the licence dialog takes this dialog's place.
        License: function (message) {
            if (message) alert(message);
            var host = GleamTech.Dialog.host();
            GleamTech.Dialog.close(true);
            if (host) host.open("LicenseDialog.aspx", 540, 420);
        },
        Redirect: function () { window.top.location.href = "administration.aspx"; }
    }
};

window.addEventListener("load", function () {
    var command = document.getElementById("OnLoadCommand"), message = document.getElementById("ClientMessage");
    if (command && command.value && GleamTech.Dialog.commands[command.value])
        GleamTech.Dialog.commands[command.value](message ? message.value : "");
});

// Enables or disables the element with the given id (and the label of a check box).
function enableElement(id, enabled) {
    var element = document.getElementById(id);
    if (!element) return;
    element.disabled = !enabled;
    var label = element.id && document.querySelector("label[for='" + element.id + "']");
    if (label && element.type === "checkbox") label.className = enabled ? "" : "disabled";
}
