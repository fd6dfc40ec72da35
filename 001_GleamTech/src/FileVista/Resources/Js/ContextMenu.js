// A menu shown at the mouse; each item {command, text} calls onCommand(command). Any click closes it.
var GleamTech = window.GleamTech || {};
GleamTech.ContextMenu = {
    element: null,

    show: function (x, y, items, onCommand) {
        this.hide();
        if (!items.length)
            return;
        var menu = document.createElement("ul");
        menu.className = "contextmenu";
        items.forEach(function (item) {
            var entry = document.createElement("li");
            entry.textContent = item.text;
            entry.id = "ContextMenu" + item.command;
            entry.onmousedown = function (e) { e.stopPropagation(); };
            entry.onclick = function () {
                GleamTech.ContextMenu.hide();
                onCommand(item.command);
            };
            menu.appendChild(entry);
        });
        menu.style.left = x + "px";
        menu.style.top = y + "px";
        document.body.appendChild(menu);
        this.element = menu;
    },

    hide: function () {
        if (this.element && this.element.parentNode)
            this.element.parentNode.removeChild(this.element);
        this.element = null;
    }
};
document.addEventListener("mousedown", function () { GleamTech.ContextMenu.hide(); });
