// A row of buttons; each item {command, text} calls onCommand(command) when clicked.
var GleamTech = window.GleamTech || {};
GleamTech.ToolBar = function (container, onCommand) {
    this.container = container;
    this.onCommand = onCommand;
    this.buttons = {};
    container.className += " toolbar";
};

GleamTech.ToolBar.prototype = {
    setItems: function (items) {
        var self = this;
        this.container.innerHTML = "";
        this.buttons = {};
        items.forEach(function (item) {
            var button = document.createElement("button");
            button.type = "button";
            button.className = "toolbar-button";
            button.id = "ToolBar" + item.command;
            button.textContent = item.text;
            button.onclick = function () { self.onCommand(item.command); };
            self.buttons[item.command] = button;
            self.container.appendChild(button);
        });
    },

    enable: function (command, enabled) {
        if (this.buttons[command])
            this.buttons[command].disabled = !enabled;
    }
};
