/*
 * Adapts a document handler to the IInputHandler interface: each OpenRead call is forwarded along
 * with handler parameters captured once at construction.
 */
using GleamTech.DocumentUltimate.AspNet;
using GleamTech.DocumentUltimate;

class DocumentInputHandler : IInputHandler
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
        // The stored parameters are reused for every call; the returned StreamResult comes
        // straight from the wrapped handler.
        return _documentHandler.OpenRead(inputFile, inputOptions, _handlerParameters);
    }
}
