// Helpers shared by the wizard pages.
function showClientMessage(confirmation) {
    var field = document.getElementById("ClientMessage");
    if (!field || field.value === "")
        return false;
    return confirmation ? window.confirm(field.value) : (window.alert(field.value), true);
}
