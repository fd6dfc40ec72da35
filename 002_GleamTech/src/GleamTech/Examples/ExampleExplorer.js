// The client of ExampleExplorer: a menu of the examples, the page of the chosen one in a frame,
// and its source files, read from the explorer's handler (GetFileContents).
(function () {
    function element(tag, className, text) {
        var e = document.createElement(tag);
        if (className) e.className = className;
        if (text != null) e.textContent = text;
        return e;
    }

    function call(props, method, args) {
        return fetch(props.handlerUrl + "/" + method + "?stateId=" + encodeURIComponent(props.stateId), {
            method: "POST", credentials: "same-origin",
            headers: { "Content-Type": "application/json" }, body: JSON.stringify(args || {})
        }).then(function (response) {
            return response.json().then(function (result) {
                if (!response.ok) throw new Error(result.message);
                return result;
            });
        });
    }

    function ExampleExplorer(props) {
        var root = document.getElementById(props.id);
        root.className = "ee-explorer";

        var navigation = root.appendChild(element("div", "ee-navigation"));
        navigation.appendChild(element("div", "ee-title", props.navigationTitle));
        if (props.versionTitle) navigation.appendChild(element("div", "ee-version", props.versionTitle));
        if (props.projects && props.projects.length) {
            var select = navigation.appendChild(element("select", "ee-projects"));
            props.projects.forEach(function (project) {
                var option = select.appendChild(element("option", null, project.name));
                option.value = project.url;
                option.selected = project.name === props.projectName;
            });
            select.onchange = function () { window.location.href = select.value; };
        }
        var menu = navigation.appendChild(element("ul", "ee-menu"));
        var info = navigation.appendChild(element("a", "ee-info", "System info"));
        info.href = "#";

        var main = root.appendChild(element("div", "ee-main"));
        var tabs = main.appendChild(element("div", "ee-tabs"));
        var frame = main.appendChild(element("iframe", "ee-frame"));
        var source = main.appendChild(element("pre", "ee-source"));

        function show(content) {
            frame.style.display = content === frame ? "" : "none";
            source.style.display = content === source ? "" : "none";
        }

        function showText(promise) {
            source.textContent = "...";
            show(source);
            promise.then(function (text) { source.textContent = text; }, function (error) { source.textContent = error.message; });
        }

        function select(example, item) {
            Array.prototype.forEach.call(menu.children, function (li) { li.classList.toggle("ee-selected", li === item); });
            tabs.innerHTML = "";
            var run = tabs.appendChild(element("button", null, "Example"));
            run.onclick = function () { show(frame); };
            (example.files || []).forEach(function (file) {
                var button = tabs.appendChild(element("button", null, file.split("/").pop()));
                button.onclick = function () { showText(call(props, "GetFileContents", { file: file })); };
            });
            frame.src = example.url;
            show(frame);
        }

        info.onclick = function () {
            showText(call(props, "GetSystemInfo").then(function (values) {
                return Object.keys(values).map(function (key) { return key + ": " + values[key]; }).join("\n");
            }));
            return false;
        };

        props.examples.forEach(function (example, index) {
            var item = menu.appendChild(element("li", null, example.title));
            item.onclick = function () { select(example, item); };
            if (index === 0) select(example, item);
        });
    }

    window.GleamTech = window.GleamTech || {};
    GleamTech.Examples = GleamTech.Examples || {};
    GleamTech.Examples.ExampleExplorer = ExampleExplorer;
})();
