// The configuration wizard's database step: shows the settings of the chosen database type.
function setDisplay(id, visible) {
    var element = document.getElementById(id);
    if (element)
        element.style.display = visible ? "" : "none";
}

function radioButtonVistaDBClick() {
    setDisplay("VistaDBSettings", true);
    setDisplay("SqlServerSettings", false);
}

function radioButtonSqlServerClick() {
    setDisplay("VistaDBSettings", false);
    setDisplay("SqlServerSettings", true);
    clickCheckBoxSqlTrusted(document.getElementById("CheckBoxSqlTrusted"));
}

function clickCheckBoxSqlTrusted(checkBox) {
    setDisplay("SqlServerCredentials", checkBox && !checkBox.checked);
}

function chooseRadioButtonDbType() {
    var sqlServer = document.getElementById("RadioButtonSqlServer");
    if (sqlServer && sqlServer.checked)
        radioButtonSqlServerClick();
    else
        radioButtonVistaDBClick();
}
