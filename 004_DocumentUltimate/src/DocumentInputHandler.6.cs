/*
 * Adapts a document handler to the input-handler interface by storing one set of handler
 * parameters at construction and passing them with every read request.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

internal class DocumentInputHandler : IInputHandler
{
    private readonly IDocumentHandler documentHandler;
    private readonly DocumentHandlerParameters  handlerParameters;

    public DocumentInputHandler(IDocumentHandler documentHandler, DocumentHandlerParameters handlerParameters) {
        this.documentHandler = documentHandler;
        this.handlerParameters = handlerParameters;
    }

    public StreamResult OpenRead(string inputFile, InputOptions inputOptions) {
        // Callers supply only the file and options, and the handler's stream result is returned
        // unchanged.
        return documentHandler.OpenRead(inputFile, inputOptions, handlerParameters);
    }
}
