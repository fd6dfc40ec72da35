// Stand-in for the loader of the viewer's client rendering library (see README: Stand-ins): the
// client object of DocumentViewer. It asks the handler to prepare the document, downloads it
// (WebViewer.js), shows its pages and pages through them, and offers the download, PDF and print
// buttons that the permissions the control writes allow.
(function ($) {
    var Permissions = { Download: 1, DownloadAsPdf: 2, Print: 4, NavigatePages: 16, Zoom: 64 };

    function DocumentViewer(props) {
        this.props = props;
        this.element = $("#" + props.id);
        this.pageNumber = 1;
        this.pages = [];
        this.zoomLevel = props.zoomLevel || 100;

        var self = this;
        $.getJSON(props.languageUrl.replace("__lng__", encodeURIComponent(props.language)))
            .always(function (texts) {
                self.texts = texts && texts.loading ? texts : {};
                self.render();
            });
    }

    DocumentViewer.prototype = {
        text: function (key) {
            return this.texts[key] || key;
        },

        can: function (permission) {
            return (this.props.permissions & permission) === permission;
        },

        methodUrl: function (method, query) {
            return this.props.handlerUrl + "/" + method + "?" + $.param($.extend({ stateId: this.props.stateId }, query));
        },

        render: function () {
            var self = this, props = this.props;
            this.element.empty();

            if (window.GleamTechIsIE)
                return this.showError(this.text("notSupported"));

            var toolbar = $("<div class='dv-toolbar'></div>");
            if (props.showToolbar)
                this.element.append(toolbar);
            this.pagesElement = $("<div class='dv-pages'></div>").appendTo(this.element);
            if (props.toolbarAtBottom)
                toolbar.appendTo(this.element);

            var button = function (key, permission, action) {
                if (permission && !self.can(permission))
                    return;
                $("<button type='button'></button>").addClass("dv-" + key).text(self.text(key)).attr("title", self.text(key))
                    .on("click", action).appendTo(toolbar);
            };

            button("previousPage", Permissions.NavigatePages, function () { self.goToPage(self.pageNumber - 1); });
            this.pageLabel = $("<span class='dv-pageLabel'></span>").appendTo(toolbar);
            button("nextPage", Permissions.NavigatePages, function () { self.goToPage(self.pageNumber + 1); });
            button("zoomOut", Permissions.Zoom, function () { self.zoom(-25); });
            button("zoomIn", Permissions.Zoom, function () { self.zoom(25); });
            button("download", Permissions.Download, function () {
                window.location.href = props.downloadUrl || self.methodUrl("DownloadSource", { cacheInfoKey: props.cacheInfoKey, attachment: "" });
            });
            button("downloadAsPdf", Permissions.DownloadAsPdf, function () {
                window.location.href = self.methodUrl("DownloadAsPdf", { cacheInfoKey: props.cacheInfoKey, attachment: "" });
            });
            button("print", Permissions.Print, function () { window.print(); });

            if (props.exceptionResult)
                return this.showError(props.exceptionResult.message);

            this.showMessage(props.loadingMessage || this.text("loading"));
            this.load();
        },

        load: function () {
            var self = this, props = this.props;
            // The document is encrypted with the source key of the cache, the first part of the cache info key.
            var password = props.encryptionEnabled === false ? null : props.cacheInfoKey.split(/[._]/)[0];

            $.ajax({
                url: this.methodUrl("PrepareDocument"),
                type: "POST",
                contentType: "application/json",
                data: JSON.stringify({ cacheInfoKey: props.cacheInfoKey, attachment: null }),
                dataType: "json"
            }).then(function (result) {
                var url = self.methodUrl("DownloadDocument", { cacheInfoKey: props.cacheInfoKey, attachment: "", ticks: result.Ticks });
                return GleamTech.WebViewer.load(url, password).catch(function (error) {
                    return $.ajax({
                        url: self.methodUrl("GetLastError"), type: "POST", contentType: "application/json",
                        data: JSON.stringify({ stateId: props.stateId }), dataType: "json"
                    }).then(function (lastError) { throw new Error(lastError && lastError.Message || error.message); });
                });
            }).then(function (pages) {
                self.showPages(pages);
            }, function (error) {
                self.showError(error.responseJSON ? error.responseJSON.message : error.message || String(error));
            });
        },

        showPages: function (pages) {
            var self = this;
            this.pages = pages;
            this.pagesElement.empty().addClass("dv-fit" + this.props.fitMode);
            $.each(pages, function (index, url) {
                $("<div class='dv-page'></div>").append($("<img alt='' />").attr("src", url))
                    .toggle(self.props.layoutMode !== "Single" || index === 0).appendTo(self.pagesElement);
            });
            this.applyZoom();
            this.goToPage(1);
            this.element.addClass("dv-loaded");
        },

        goToPage: function (pageNumber) {
            if (pageNumber < 1 || pageNumber > this.pages.length)
                return;

            this.pageNumber = pageNumber;
            var page = this.pagesElement.children().eq(pageNumber - 1);
            if (this.props.layoutMode === "Single") {
                this.pagesElement.children().hide();
                page.show();
            } else
                this.pagesElement.scrollTop(this.pagesElement.scrollTop() + page.position().top);

            this.pageLabel.text(this.text("page") + " " + pageNumber + " " + this.text("of") + " " + this.pages.length);
        },

        zoom: function (delta) {
            this.zoomLevel = Math.max(25, Math.min(400, this.zoomLevel + delta));
            this.pagesElement.removeClass("dv-fitFitWidth dv-fitFitPage").addClass("dv-fitZoom");
            this.applyZoom();
        },

        applyZoom: function () {
            this.pagesElement.find("img").css("width", this.pagesElement.hasClass("dv-fitZoom") ? this.zoomLevel + "%" : "");
        },

        showMessage: function (message) {
            this.pagesElement.empty().append($("<div class='dv-message'></div>").text(message));
        },

        showError: function (message) {
            (this.pagesElement || this.element).empty().append($("<div class='dv-message dv-error'></div>").text(message));
        }
    };

    var ns = window;
    $.each("GleamTech.DocumentUltimate.AspNet.UI".split("."), function (i, name) { ns = ns[name] = ns[name] || {}; });
    ns.DocumentViewer = DocumentViewer;
})(jQuery);
