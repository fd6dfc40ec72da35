/*
 * Lets LoadFromContext open the presentation from either a path or a stream, storing the result in
 * the owner's document field.
 */
using System.IO;

internal partial class PresentationConverter : EngineProviderBase {
    private sealed class PresentationInputCallbacks {
        public PresentationConverter owner;

        public GleamTech.DocumentUltimate.InputContext inputContext;

        public PresentationInputCallbacks() {
        }

        internal void LoadFromPath(string path) {
            // Load options are built on every call from the input context, carrying the load
            // format and the password.
            owner.document = new PresentationDocument(path, PresentationConverter.CreateLoadOptions(inputContext));
        }

        internal void LoadFromStream(Stream stream) {
            owner.document = new PresentationDocument(stream, PresentationConverter.CreateLoadOptions(inputContext));
        }
    }
}
