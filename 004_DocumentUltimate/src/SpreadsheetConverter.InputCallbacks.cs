/*
 * Lets LoadFromContext open the document from either a path or a stream, storing it in the owner's
 * document field with options built from the input context.
 */
using System.IO;

internal partial class SpreadsheetConverter : EngineProviderBase {
    private sealed class SpreadsheetInputCallbacks {
        public SpreadsheetConverter owner;

        public GleamTech.DocumentUltimate.InputContext inputContext;

        public SpreadsheetInputCallbacks() {
        }

        internal void LoadFromPath(string path) {
            // Load options are created on every call and carry only the password.
            owner.document = new SpreadsheetDocument(path, SpreadsheetConverter.CreateLoadOptions(inputContext));
        }

        internal void LoadFromStream(Stream stream) {
            owner.document = new SpreadsheetDocument(stream, SpreadsheetConverter.CreateLoadOptions(inputContext));
        }
    }
}
