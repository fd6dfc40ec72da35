/*
 * Exports the document one page at a time for HTML or image output, reusing one options object per
 * kind. Before each save, the options' page list is cleared and set to the single requested page,
 * so each call writes exactly that page. Because the list is shared, calls have to run one after
 * another. The document is reached through the parent output callbacks' owner.
 */
using System.IO;

internal partial class SpreadsheetConverter : EngineProviderBase {
    private sealed class SpreadsheetPageCallbacks {
        public HtmlSaveOptions htmlPageOptions;

        public ImageSaveOptions2 imagePageOptions;

        public SpreadsheetConverter.SpreadsheetOutputCallbacks parentCallbacks;

        public SpreadsheetPageCallbacks() {
        }

        internal void ExportHtmlPageToFile(int pageNumber, string path) {
            // Clearing first matters: without it, page numbers would pile up and each save would
            // include every earlier page as well.
            htmlPageOptions.Pages.Clear();
            htmlPageOptions.Pages.Add(pageNumber);
            parentCallbacks.owner.document.Save(path, (SpreadsheetSaveOptions)htmlPageOptions);
        }

        internal void ExportHtmlPageToStream(int pageNumber, Stream stream) {
            htmlPageOptions.Pages.Clear();
            htmlPageOptions.Pages.Add(pageNumber);
            parentCallbacks.owner.document.Save(stream, (SpreadsheetSaveOptions)htmlPageOptions);
        }

        internal void ExportImagePageToFile(int pageNumber, string path) {
            // The same single-page reset applies to images, e.g. the call for page 3 leaves the
            // list holding only 3.
            imagePageOptions.Pages.Clear();
            imagePageOptions.Pages.Add(pageNumber);
            parentCallbacks.owner.document.Save(path, (SpreadsheetSaveOptions)imagePageOptions);
        }

        internal void ExportImagePageToStream(int pageNumber, Stream stream) {
            imagePageOptions.Pages.Clear();
            imagePageOptions.Pages.Add(pageNumber);
            parentCallbacks.owner.document.Save(stream, (SpreadsheetSaveOptions)imagePageOptions);
        }
    }
}
