/*
 * Adapts a document handler to the input-handler interface: it stores handler parameters when
 * constructed and passes them along on each read request.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

internal class DocumentInputHandler : IInputHandler
{
    private readonly IDocumentHandler _documentHandler;
    private readonly DocumentHandlerParameters _handlerParameters;

    public DocumentInputHandler(IDocumentHandler documentHandler, DocumentHandlerParameters handlerParameters)
    {
        _documentHandler = documentHandler;
        _handlerParameters = handlerParameters;
    }

    public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
    {
        // Each call forwards the file and options unchanged, adding the parameters stored at
        // construction, so the handler sees the same parameters on every read.
        return _documentHandler.OpenRead(inputFile, inputOptions, _handlerParameters);
    }
}
