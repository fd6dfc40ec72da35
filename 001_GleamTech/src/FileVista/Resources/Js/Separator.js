// A bar between two panes that resizes the left pane (its previous sibling) when dragged.
var GleamTech = window.GleamTech || {};
GleamTech.Separator = function (bar) {
    var pane = bar.previousElementSibling;
    bar.className += " separator";
    bar.onmousedown = function (e) {
        var startX = e.clientX, startWidth = pane.offsetWidth;
        document.onmousemove = function (m) {
            pane.style.width = Math.max(120, startWidth + m.clientX - startX) + "px";
        };
        document.onmouseup = function () { document.onmousemove = document.onmouseup = null; };
        return false;
    };
};
