// A modal dialog: a page framed over the page that opens it. The framed dialog page reaches its host
// through window.parent.GleamTech.ModalDialog (Common.js), and closes it with or without a refresh.
var GleamTech = window.GleamTech || {};
GleamTech.ModalDialog = {
    stack: [],

    // Opens url in a dialog of the given size; onClose(refresh) is called when it closes.
    open: function (url, width, height, onClose, title) {
        var overlay = document.createElement("div");
        overlay.className = "modal-overlay";
        var box = document.createElement("div");
        box.className = "modal-dialog";
        box.style.width = (width || 500) + "px";
        box.style.height = ((height || 400) + 28) + "px";
        box.style.marginLeft = -Math.round((width || 500) / 2) + "px";
        var titleBar = document.createElement("div");
        titleBar.className = "modal-title";
        titleBar.appendChild(document.createTextNode(title || ""));
        var closeButton = document.createElement("span");
        closeButton.className = "modal-close";
        closeButton.innerHTML = "&#215;";
        closeButton.onclick = function () { GleamTech.ModalDialog.close(false); };
        titleBar.appendChild(closeButton);
        var frame = document.createElement("iframe");
        frame.className = "modal-frame";
        frame.setAttribute("frameborder", "0");
        frame.style.height = (height || 400) + "px";
        frame.onload = function () {
            try { if (!title) titleBar.firstChild.nodeValue = frame.contentWindow.document.title; } catch (e) { }
        };
        frame.src = url;
        box.appendChild(titleBar);
        box.appendChild(frame);
        overlay.appendChild(box);
        document.body.appendChild(overlay);
        this.stack.push({ overlay: overlay, frame: frame, onClose: onClose });
        return frame;
    },

    // Closes the topmost dialog; refresh tells its opener to reload what the dialog changed.
    close: function (refresh) {
        var dialog = this.stack.pop();
        if (!dialog)
            return;
        document.body.removeChild(dialog.overlay);
        if (dialog.onClose)
            dialog.onClose(!!refresh);
    },

    // The window of the topmost dialog's page.
    current: function () {
        var dialog = this.stack[this.stack.length - 1];
        return dialog ? dialog.frame.contentWindow : null;
    }
};
