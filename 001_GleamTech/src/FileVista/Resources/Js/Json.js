// JSON for the pages: the browser's JSON object, with the request helper the pages post their actions through.
var GleamTech = window.GleamTech || {};
GleamTech.Util = GleamTech.Util || {};
GleamTech.Util.Json = {
    // Posts the values as JSON to url; calls success(result) or failure(message) with the handler's reply.
    post: function (url, values, success, failure) {
        var request = new XMLHttpRequest();
        request.open("POST", url, true);
        request.setRequestHeader("Content-Type", "application/json; charset=utf-8");
        request.onreadystatechange = function () {
            if (request.readyState !== 4)
                return;
            var reply = null;
            try { reply = JSON.parse(request.responseText); } catch (e) { }
            if (request.status === 200)
                success(reply);
            else
                failure(reply && reply.message ? reply.message : "Request failed (" + request.status + ").");
        };
        request.send(JSON.stringify(values));
    }
};
