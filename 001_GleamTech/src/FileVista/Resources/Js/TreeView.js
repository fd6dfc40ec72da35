// A tree of nodes: each node has a text, a value and, when it can have children, a loader
// loadChildren(node, done(children)) that is called the first time it is expanded. onSelect(node)
// is called when a node is clicked.
var GleamTech = window.GleamTech || {};
GleamTech.TreeView = function (container, onSelect, loadChildren) {
    this.container = container;
    this.onSelect = onSelect;
    this.loadChildren = loadChildren;
    this.selected = null;
    container.className += " treeview";
    this.list = document.createElement("ul");
    container.appendChild(this.list);
};

GleamTech.TreeView.prototype = {
    // Adds a node {text, value, hasChildren, icon} under parent (or at the top) and returns it.
    add: function (node, parent) {
        var self = this;
        var item = document.createElement("li");
        var toggle = document.createElement("span");
        toggle.className = "treeview-toggle";
        toggle.textContent = node.hasChildren ? "+" : "";
        var label = document.createElement("span");
        label.className = "treeview-label";
        label.textContent = node.text;
        item.appendChild(toggle);
        item.appendChild(label);
        node.element = item;
        node.label = label;
        node.parent = parent || null;
        node.children = [];
        node.toggle = toggle;
        toggle.onclick = function () { self.expand(node, !node.expanded); };
        label.onclick = function () { self.select(node); };
        label.ondblclick = function () { self.expand(node, !node.expanded); };
        var list = parent ? parent.list || (parent.list = parent.element.appendChild(document.createElement("ul"))) : this.list;
        list.appendChild(item);
        if (parent) {
            parent.children.push(node);
            parent.hasChildren = true;
            parent.toggle.textContent = parent.expanded ? "-" : "+";
        }
        return node;
    },

    clear: function () {
        this.list.innerHTML = "";
        this.selected = null;
    },

    select: function (node) {
        if (this.selected)
            this.selected.label.className = "treeview-label";
        this.selected = node;
        node.label.className = "treeview-label selected";
        if (this.onSelect)
            this.onSelect(node);
    },

    expand: function (node, expanded, done) {
        var self = this;
        if (!node.hasChildren)
            return done && done();
        node.expanded = expanded;
        node.toggle.textContent = expanded ? "-" : "+";
        if (node.list)
            node.list.style.display = expanded ? "" : "none";
        if (expanded && !node.loaded && this.loadChildren) {
            node.loaded = true;
            this.loadChildren(node, function (children) {
                for (var i = 0; i < children.length; i++)
                    self.add(children[i], node);
                if (!children.length) {
                    node.hasChildren = false;
                    node.toggle.textContent = "";
                }
                if (done) done();
            });
        } else if (done)
            done();
    }
};
