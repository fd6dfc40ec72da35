// The user dialog: the password fields are used when the password is to be changed.
(function () {
    var byId = function (id) { return document.getElementById(id); };

    window.onChangePasswordClick = function () {
        var checked = byId("CheckBoxChangePassword").checked;
        enableElement("Password", checked);
        enableElement("PasswordConfirm", checked);
        byId("LabelPassword").className = checked ? "" : "disabled";
        byId("LabelPasswordConfirm").className = checked ? "" : "disabled";
        if (!checked) {
            byId("Password").value = "";
            byId("PasswordConfirm").value = "";
        }
    };

    window.addEventListener("load", function () {
        enableElement("CheckBox1", !byId("CheckBox3").checked);
        enableElement("CheckBox2", !byId("CheckBox3").checked);
        enableElement("CheckBox3", !(byId("CheckBox1").checked || byId("CheckBox2").checked));
    });
})();
