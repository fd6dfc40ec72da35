// Shows the text of an element's data-tooltip attribute in a box beside it while the mouse is on it.
document.addEventListener("mouseover", function (e) {
    var text = e.target.getAttribute && e.target.getAttribute("data-tooltip");
    if (!text) return;
    var tip = document.createElement("div");
    tip.className = "tooltip";
    tip.textContent = text;
    var r = e.target.getBoundingClientRect();
    tip.style.cssText = "position:absolute;z-index:950;max-width:320px;padding:6px;background:#ffffe1;border:1px solid #999;white-space:pre-line;left:" +
        (r.left + window.pageXOffset) + "px;top:" + (r.bottom + window.pageYOffset + 4) + "px";
    document.body.appendChild(tip);
    e.target.addEventListener("mouseout", function out() {
        e.target.removeEventListener("mouseout", out);
        if (tip.parentNode) tip.parentNode.removeChild(tip);
    });
});
