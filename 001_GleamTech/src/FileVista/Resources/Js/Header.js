// The page header's links; each item {command, text} calls onCommand(command).
var GleamTech = window.GleamTech || {};
GleamTech.Header = function (container, items, onCommand) {
    items.forEach(function (item) {
        var link = document.createElement("a");
        link.href = "#";
        link.id = "Header" + item.command;
        link.textContent = item.text;
        link.onclick = function () { onCommand(item.command); return false; };
        container.appendChild(link);
    });
};
