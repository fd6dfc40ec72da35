// Helpers of the pages; GleamTech.Util.Language is filled by the language bundle (language.js).
var GleamTech = window.GleamTech || {};
GleamTech.Util = GleamTech.Util || {};
GleamTech.Util.Language = {
    name: "en",
    entries: {},
    getEntry: function (key) {
        var entry = this.entries[key];
        if (entry === undefined)
            return key;
        for (var i = 1; i < arguments.length; i++)
            entry = entry.replace("{" + (i - 1) + "}", arguments[i]);
        return entry;
    }
};
GleamTech.Util.byId = function (id) { return document.getElementById(id); };
