// The user's own settings: display and format languages, and the password. With ?ChangePasswordOnly=1
// (a forced change) only the password is asked for.
(function () {
    var byId = function (id) { return document.getElementById(id); };

    window.onChangePasswordClick = function () {
        var checked = byId("CheckBoxChangePassword").checked;
        enableElement("Password", checked);
        enableElement("PasswordConfirm", checked);
        byId("LabelPassword").className = checked ? "" : "disabled";
        byId("LabelPasswordConfirm").className = checked ? "" : "disabled";
        if (window.ValidatorEnable && byId("RequiredFieldValidator2"))
            ValidatorEnable(byId("RequiredFieldValidator2"), checked);
    };

    var commands = GleamTech.Dialog.commands;
    commands.ChangePasswordOnly = function () {
        byId("CultureFields").style.display = "none";
    };
    commands.PasswordChangeComplete = function () {
        GleamTech.Dialog.close(true);
    };
    commands.SettingsChangeComplete = function () {
        GleamTech.Dialog.close(true);
        window.top.location.reload();
    };
    commands.MessageLogout = function (message) {
        alert(message);
        var request = new XMLHttpRequest();
        request.open("POST", byId("CommandUrl").value + "Logout", true);
        request.onreadystatechange = function () {
            if (request.readyState === 4) window.top.location.href = "login.aspx";
        };
        request.send();
    };
})();
