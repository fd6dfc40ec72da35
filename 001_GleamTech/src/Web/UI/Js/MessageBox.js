// The file manager's message box in its plainest form: GleamTech.MessageBox.show(title, message) shows the
// message in a box over the page until OK is clicked. Line breaks the server writes as <br/> break the
// lines; the rest of the message is shown as text.
var GleamTech = window.GleamTech || {};
GleamTech.MessageBox = {
    show: function (title, message) {
        var overlay = document.createElement("div");
        overlay.className = "messageBoxOverlay";
        overlay.style.cssText = "position:fixed;left:0;top:0;right:0;bottom:0;background:rgba(0,0,0,.3);z-index:10000";
        var box = overlay.appendChild(document.createElement("div"));
        box.className = "messageBox";
        box.style.cssText = "position:absolute;left:50%;top:30%;transform:translate(-50%,-30%);min-width:300px;max-width:80%;"
            + "background:#fff;border:1px solid #888;padding:12px;font:13px Segoe UI,Arial,sans-serif";
        box.appendChild(document.createElement("b")).textContent = title || "";
        var text = box.appendChild(document.createElement("p"));
        String(message).split(/<br\s*\/?>/i).forEach(function (line, i) {
            if (i > 0) text.appendChild(document.createElement("br"));
            text.appendChild(document.createTextNode(line));
        });
        var button = box.appendChild(document.createElement("div")).appendChild(document.createElement("input"));
        button.type = "button";
        button.value = "OK";
        button.className = "messageBoxButton";
        button.onclick = function () { document.body.removeChild(overlay); };
        document.body.appendChild(overlay);
        button.focus();
    }
};
