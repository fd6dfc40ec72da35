// Check boxes for the event types (EventTypes flags) and their named sets (EventSetTypes); the
// checked types' sum is kept in field.value. events/eventSets map a name to its value; eventNames and
// eventSetNames map a name to its text.
var GleamTech = window.GleamTech || {};
GleamTech.EventPanel = function (container, eventSets, events, eventSetNames, eventNames, field) {
    var boxes = [];
    var update = function () {
        var value = 0;
        boxes.forEach(function (box) { if (box.checked) value |= box.value; });
        field.value = value;
    };
    var addBox = function (text, onClick) {
        var label = document.createElement("label");
        var box = document.createElement("input");
        box.type = "checkbox";
        box.onclick = onClick;
        label.appendChild(box);
        label.appendChild(document.createTextNode(" " + text));
        container.appendChild(label);
        return box;
    };
    var selected = parseInt(field.value, 10) || 0;
    for (var setName in eventSets)
        (function (setValue) {
            addBox(eventSetNames[setName], function () {
                boxes.forEach(function (box) { box.checked = (setValue & box.value) !== 0; });
                update();
                this.checked = false;
            }).className = "event-set";
        })(eventSets[setName]);
    for (var name in events) {
        if (!events[name]) continue;
        var box = addBox(eventNames[name], update);
        box.value = events[name];
        box.id = "Event" + name;
        box.checked = (selected & events[name]) !== 0;
        boxes.push(box);
    }
    update();
};
