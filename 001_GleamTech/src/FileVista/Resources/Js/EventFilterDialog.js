// The event filter dialog: the chosen event types, user and dates go to the administration page, which
// lists the events with them (GetEvents). It opens with the filter in use there.
(function () {
    var byId = function (id) { return document.getElementById(id); };
    var page = function () {
        try { return window.parent.GleamTech.FileVista.AdministrationPage; } catch (e) { return null; }
    };

    window.applyFilter = function () {
        if (page())
            page().setEventFilter({
                types: parseInt(byId("SelectedEventTypes").value, 10),
                userName: byId("TextBoxUser").value,
                fromDate: byId("TextBoxFromDate").value,
                toDate: byId("TextBoxToDate").value
            });
        GleamTech.Dialog.close(false);
    };

    window.addEventListener("load", function () {
        var filter = page() ? page().getEventFilter() : {};
        if (filter.types !== undefined) {
            byId("SelectedEventTypes").value = filter.types;
            byId("TextBoxUser").value = filter.userName;
            byId("TextBoxFromDate").value = filter.fromDate;
            byId("TextBoxToDate").value = filter.toDate;
        }
        var options = window.EventFilterDialogOptions;
        new GleamTech.EventPanel(byId("EventPanel"), options.eventSets, options.events, options.eventSetNames, options.eventNames, byId("SelectedEventTypes"));
    });
})();
