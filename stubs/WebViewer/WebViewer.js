// Stand-in for the viewer's client rendering library (see README: Stand-ins). It reads a document
// in the XPZ format that the engine stand-ins write: a zip of the page images 1.png, 2.png, ...;
// an encrypted one is "XPZE", a 16-byte IV and the zip in AES-256-CBC under the SHA-256 hash of
// the password. load(url, password) downloads it and gives the object URLs of the page images.
(function () {
    var GleamTech = window.GleamTech = window.GleamTech || {};

    function decrypt(buffer, password) {
        var bytes = new Uint8Array(buffer);
        if (String.fromCharCode(bytes[0], bytes[1], bytes[2], bytes[3]) !== "XPZE")
            return Promise.resolve(buffer);
        if (!password)
            return Promise.reject(new Error("The document is encrypted."));

        return crypto.subtle.digest("SHA-256", new TextEncoder().encode(password))
            .then(function (hash) { return crypto.subtle.importKey("raw", hash, { name: "AES-CBC" }, false, ["decrypt"]); })
            .then(function (key) { return crypto.subtle.decrypt({ name: "AES-CBC", iv: bytes.slice(4, 20) }, key, bytes.slice(20)); });
    }

    // The entries of a zip from its central directory.
    function unzip(buffer) {
        var view = new DataView(buffer), bytes = new Uint8Array(buffer), end = -1;
        for (var i = bytes.length - 22; i >= Math.max(0, bytes.length - 65557); i--)
            if (view.getUint32(i, true) === 0x06054b50) { end = i; break; }
        if (end < 0)
            throw new Error("The document is not in XPZ format.");

        var entries = [], offset = view.getUint32(end + 16, true);
        for (var n = view.getUint16(end + 10, true); n > 0; n--) {
            var nameLength = view.getUint16(offset + 28, true), local = view.getUint32(offset + 42, true);
            var start = local + 30 + view.getUint16(local + 26, true) + view.getUint16(local + 28, true);
            entries.push({
                name: new TextDecoder().decode(bytes.subarray(offset + 46, offset + 46 + nameLength)),
                method: view.getUint16(offset + 10, true),
                data: bytes.subarray(start, start + view.getUint32(offset + 20, true))
            });
            offset += 46 + nameLength + view.getUint16(offset + 30, true) + view.getUint16(offset + 32, true);
        }
        return entries;
    }

    function inflate(entry) {
        if (entry.method === 0)
            return Promise.resolve(entry.data);
        if (entry.method === 8)
            return new Response(new Blob([entry.data]).stream().pipeThrough(new DecompressionStream("deflate-raw"))).arrayBuffer();
        return Promise.reject(new Error("Unknown compression of " + entry.name));
    }

    GleamTech.WebViewer = {
        load: function (url, password) {
            return fetch(url, { credentials: "same-origin" })
                .then(function (response) {
                    if (!response.ok)
                        throw new Error("The document could not be downloaded (" + response.status + ").");
                    return response.arrayBuffer();
                })
                .then(function (buffer) { return decrypt(buffer, password); })
                .then(function (buffer) {
                    var pages = unzip(buffer).filter(function (e) { return /^\d+\.png$/.test(e.name); })
                        .sort(function (a, b) { return parseInt(a.name, 10) - parseInt(b.name, 10); });
                    return Promise.all(pages.map(function (page) {
                        return inflate(page).then(function (data) { return URL.createObjectURL(new Blob([data], { type: "image/png" })); });
                    }));
                });
        }
    };
})();
