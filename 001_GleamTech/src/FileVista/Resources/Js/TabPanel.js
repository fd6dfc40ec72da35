// Tabs over the pages (the child elements with class "tab-page") of a container. The active page's
// index is kept in the hidden field activeField (if given), so a postback returns to it.
var GleamTech = window.GleamTech || {};
GleamTech.TabPanel = function (container, titles, activeField) {
    var pages = [], buttons = [];
    for (var i = 0; i < container.children.length; i++)
        if (/\btab-page\b/.test(container.children[i].className))
            pages.push(container.children[i]);
    var strip = document.createElement("div");
    strip.className = "tab-strip";
    container.insertBefore(strip, container.firstChild);
    this.show = function (index) {
        pages.forEach(function (page, j) {
            page.style.display = j === index ? "" : "none";
            buttons[j].className = j === index ? "tab active" : "tab";
        });
        if (activeField) activeField.value = index;
    };
    var self = this;
    pages.forEach(function (page, j) {
        var tab = document.createElement("span");
        tab.textContent = titles[j];
        tab.onclick = function () { self.show(j); };
        buttons.push(strip.appendChild(tab));
    });
    this.show(activeField ? parseInt(activeField.value, 10) || 0 : 0);
};
