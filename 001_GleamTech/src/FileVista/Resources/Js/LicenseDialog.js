// The licence dialog: a key can be entered for a purchased licence; the trial needs none.
(function () {
    var byId = function (id) { return document.getElementById(id); };

    window.onRadioButtonLicenseModeClick = function () {
        var purchased = byId("RadioButtonPurchasedLicenseMode").checked;
        enableElement("CheckBoxApplyLicenseKey", purchased);
        if (!purchased)
            byId("CheckBoxApplyLicenseKey").checked = false;
        onCheckBoxApplyLicenseKeyClick();
    };

    window.onCheckBoxApplyLicenseKeyClick = function () {
        enableElement("LicenseKey", byId("CheckBoxApplyLicenseKey").checked);
    };

    // After the prompt (showdialog.aspx?dialog=License) the user goes on to the application.
    GleamTech.Dialog.commands.Redirect = function () {
        GleamTech.Dialog.close(true);
    };

    window.addEventListener("load", onRadioButtonLicenseModeClick);
})();
