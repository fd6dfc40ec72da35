// showdialog.aspx?dialog=License|ChangePassword: shows the licence dialog or the forced password change
// alone on a page. When it is done (Redirect, PasswordChangeComplete) or closed, the user goes on to the
// administration page, which lets through whoever may stay there.
window.addEventListener("load", function () {
    var pages = {
        License: ["LicenseDialog.aspx?prompt=1", 540, 420],
        ChangePassword: ["UserSettingsDialog.aspx?ChangePasswordOnly=1", 480, 300]
    };
    var dialog = pages[document.getElementById("ShowDialog").getAttribute("data-dialog")];
    if (!dialog)
        return;
    GleamTech.ModalDialog.open(dialog[0], dialog[1], dialog[2], function () {
        location.href = "administration.aspx";
    });
});
