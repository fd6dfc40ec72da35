// The public link dialog: name in the link, the folder path in it, expiry, hit limit and password of a
// link to a file or folder. The day and hit counts are typed in boxes inside the check boxes' labels and
// go back to the page in the hidden fields FieldExpirationDays and FieldHitLimit; Test opens the link,
// E-mail hands it to the user's mail program.
(function () {
    var byId = function (id) { return document.getElementById(id); };

    var enablePassword = function (enabled) {
        enableElement("Password", enabled);
        enableElement("PasswordConfirm", enabled);
        byId("LabelPassword").className = enabled ? "" : "disabled";
        byId("LabelPasswordConfirm").className = enabled ? "" : "disabled";
        // The password validators are off in the page and work in the browser only, while the password is
        // asked for; the client validation of ASP.NET reads a validator's "enabled", Mono's its "_enabled".
        ["RequiredFieldValidator2", "CompareValidator1"].forEach(function (id) {
            if (byId(id))
                byId(id).enabled = byId(id)._enabled = enabled;
        });
    };

    var link = function () { return byId("LabelPublicLink").textContent.trim(); };

    window.onCheckBoxIncludePathClick = function () {
        byId("PathInLink").style.display = byId("CheckBoxIncludePath").checked ? "" : "none";
    };
    window.onCheckBoxExpiresClick = function () {
        enableElement("TextBoxExpirationDays", byId("CheckBoxExpires").checked);
    };
    window.onCheckBoxLimitHitsClick = function () {
        enableElement("TextBoxHitLimit", byId("CheckBoxLimitHits").checked);
    };
    window.onCheckBoxPasswordProtectClick = function () {
        enablePassword(byId("CheckBoxPasswordProtect").checked);
    };

    window.onButtonTestClick = function () {
        if (link()) window.open(link(), "_blank");
    };
    window.onButtonEmailClick = function () {
        if (link()) location.href = "mailto:?subject=" + encodeURIComponent(byId("TextBoxName").value) + "&body=" + encodeURIComponent(link());
    };
    // Before a link exists there is nothing to save, so the dialog just closes.
    window.onButtonCloseClick = function () {
        if (byId("NewPublicLinkId").value || byId("ExistingPublicLink").value)
            return true;
        GleamTech.Dialog.close(false);
        return false;
    };

    window.addEventListener("load", function () {
        var bind = function (boxId, fieldId) {
            var box = byId(boxId), field = byId(fieldId);
            box.value = field.value;
            box.addEventListener("input", function () { field.value = box.value; });
        };
        bind("TextBoxPath", "FieldPath");
        bind("TextBoxExpirationDays", "FieldExpirationDays");
        bind("TextBoxHitLimit", "FieldHitLimit");
        byId("TextBoxPath").disabled = byId("CheckBoxIncludePath").disabled;
        onCheckBoxIncludePathClick();
        onCheckBoxExpiresClick();
        onCheckBoxLimitHitsClick();
        onCheckBoxPasswordProtectClick();
    });
})();
