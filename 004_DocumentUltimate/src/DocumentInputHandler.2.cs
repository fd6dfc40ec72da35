/*
 * Adapts a document handler to the input-handler interface, so that each read goes to that handler
 * with the parameters stored when this object is constructed.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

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
        // Passes both arguments through unchanged and adds the stored parameters, which are
        // readonly, so every read uses the same parameters.
        return _documentHandler.OpenRead(inputFile, inputOptions, _handlerParameters);
    }
}
