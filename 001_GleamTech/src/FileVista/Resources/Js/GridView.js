// A list of rows in columns, sorted by a click on a column header and shown a page at a time.
// A row is an array (as the action handler sends it); a column {title, index, width, render} shows
// row[index]. A value "sortable|display" (dates) is shown as its display part and sorted by the other.
// Rows are selected by click (Ctrl/Shift for more); options.onOpen(row) on double click,
// options.onContextMenu(event) on right click, options.onSelectionChange(rows).
var GleamTech = window.GleamTech || {};
GleamTech.GridView = function (container, options) {
    this.container = container;
    this.options = options;
    this.pageSize = options.pageSize || 50;
    container.className += " gridview";
    this.setColumns(options.columns || []);
    this.setRows([]);
};

GleamTech.GridView.split = function (value) {
    if (typeof value === "string" && value.indexOf("|") > 0)
        return value.split("|");
    return [value, value];
};

GleamTech.GridView.prototype = {
    setColumns: function (columns) {
        this.columns = columns;
        this.sortColumn = -1;
        this.sortDescending = false;
    },

    setRows: function (rows) {
        this.rows = rows;
        this.selected = [];
        this.page = 0;
        this.sort();
    },

    sort: function () {
        var column = this.columns[this.sortColumn];
        if (column) {
            var index = column.index, sign = this.sortDescending ? -1 : 1;
            this.rows.sort(function (a, b) {
                var x = GleamTech.GridView.split(a[index])[0], y = GleamTech.GridView.split(b[index])[0];
                if (typeof x === "number" && typeof y === "number")
                    return (x - y) * sign;
                return String(x === null ? "" : x).localeCompare(String(y === null ? "" : y)) * sign;
            });
        }
        this.render();
    },

    pageCount: function () {
        return Math.max(1, Math.ceil(this.rows.length / this.pageSize));
    },

    render: function () {
        var self = this;
        var table = document.createElement("table");
        var head = table.createTHead().insertRow(-1);
        this.columns.forEach(function (column, i) {
            var cell = document.createElement("th");
            cell.textContent = column.title + (i === self.sortColumn ? (self.sortDescending ? " \u25BC" : " \u25B2") : "");
            if (column.width) cell.style.width = column.width;
            cell.onclick = function () {
                self.sortDescending = self.sortColumn === i ? !self.sortDescending : false;
                self.sortColumn = i;
                self.sort();
            };
            head.appendChild(cell);
        });
        var body = table.appendChild(document.createElement("tbody"));
        var start = this.page * this.pageSize;
        this.shown = [];
        this.rows.slice(start, start + this.pageSize).forEach(function (row) {
            var tr = body.insertRow(-1);
            self.shown.push([row, tr]);
            if (self.selected.indexOf(row) >= 0) tr.className = "selected";
            self.columns.forEach(function (column) {
                var cell = tr.insertCell(-1);
                var value = GleamTech.GridView.split(row[column.index])[1];
                if (column.render)
                    cell.appendChild(column.render(value, row));
                else
                    cell.textContent = value === null || value === undefined ? "" : value;
            });
            tr.onmousedown = function (e) {
                if (e.button === 2 && self.selected.indexOf(row) >= 0) return;
                self.select(row, e.ctrlKey || e.metaKey, e.shiftKey);
            };
            tr.ondblclick = function () { if (self.options.onOpen) self.options.onOpen(row); };
            tr.oncontextmenu = function (e) {
                if (!self.options.onContextMenu) return true;
                e.preventDefault();
                self.options.onContextMenu(e);
                return false;
            };
        });
        var pager = document.createElement("div");
        pager.className = "gridview-pager";
        var previous = pager.appendChild(document.createElement("button"));
        previous.type = "button";
        previous.textContent = "\u25C0";
        previous.disabled = this.page === 0;
        previous.onclick = function () { self.page--; self.render(); };
        pager.appendChild(document.createTextNode(" " + (this.page + 1) + " / " + this.pageCount() + " (" + this.rows.length + ") "));
        var next = pager.appendChild(document.createElement("button"));
        next.type = "button";
        next.textContent = "\u25B6";
        next.disabled = this.page >= this.pageCount() - 1;
        next.onclick = function () { self.page++; self.render(); };
        this.container.innerHTML = "";
        this.container.appendChild(table);
        this.container.appendChild(pager);
    },

    select: function (row, add, range) {
        if (range && this.selected.length) {
            var from = this.rows.indexOf(this.selected[this.selected.length - 1]), to = this.rows.indexOf(row);
            this.selected = this.rows.slice(Math.min(from, to), Math.max(from, to) + 1);
        } else if (add) {
            var i = this.selected.indexOf(row);
            if (i >= 0) this.selected.splice(i, 1); else this.selected.push(row);
        } else
            this.selected = [row];
        var selected = this.selected;
        this.shown.forEach(function (pair) { pair[1].className = selected.indexOf(pair[0]) >= 0 ? "selected" : ""; });
        if (this.options.onSelectionChange)
            this.options.onSelectionChange(this.selected);
    }
};
