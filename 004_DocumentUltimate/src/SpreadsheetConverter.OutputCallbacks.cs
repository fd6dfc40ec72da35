/*
 * Saves the whole loaded document in one call, to a path or a stream. When Save has prepared
 * options, those options decide the output. Otherwise GetSaveFormat maps the output context's
 * format.
 */
using System.IO;

internal partial class SpreadsheetConverter : EngineProviderBase {
    private sealed class SpreadsheetOutputCallbacks {
        public SpreadsheetConverter owner;

        public SpreadsheetSaveOptions saveOptions;

        public GleamTech.DocumentUltimate.OutputContext outputContext;

        public SpreadsheetOutputCallbacks() {
        }

        internal void SaveToFile(string path) {
            // saveOptions is set for HTML, TIFF, JPG, PNG and BMP. In the shown flow it reaches
            // these methods only for TIFF, because the others go through the page callbacks.
            if (saveOptions != null) {
                owner.document.Save(path, saveOptions);
            } else {
                owner.document.Save(path, SpreadsheetConverter.GetSaveFormat(outputContext));
            }
        }

        internal void SaveToStream(Stream stream) {
            if (saveOptions != null) {
                owner.document.Save(stream, saveOptions);
            } else {
                owner.document.Save(stream, SpreadsheetConverter.GetSaveFormat(outputContext));
            }
        }
    }
}
