// The login form: posts the user name, password, language and remember choice to the Login action
// (action.ashx/Login) and goes to the application on success; shows the action's message otherwise.
(function () {
    var byId = GleamTech.Util.byId;

    window.login = function () {
        var message = byId("LoginMessage");
        var userName = byId("UserName").value;

        message.textContent = "";
        if (userName.replace(/\s+/g, "") === "") {
            message.textContent = GleamTech.Util.Language.getEntry("ValidationMessage.FieldIsRequired");
            byId("UserName").focus();
            return false;
        }

        byId("LoginButton").disabled = true;
        GleamTech.Util.Json.post(byId("LoginAction").value, {
            userName: userName,
            password: byId("Password").value,
            languageName: byId("DropDownListLanguages").value,
            remember: byId("Remember").checked
        }, function () {
            var returnUrl = /[?&]ReturnUrl=([^&]*)/i.exec(location.search);
            location.href = returnUrl ? decodeURIComponent(returnUrl[1]) : "./";
        }, function (errorMessage) {
            byId("LoginButton").disabled = false;
            message.textContent = errorMessage;
            byId("Password").value = "";
            byId("Password").focus();
        });
        return false;
    };
})();
