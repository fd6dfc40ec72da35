/*
 * Routes input reads to a document handler: each OpenRead call is passed to the handler together
 * with the parameters captured when the adapter was built.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

internal class DocumentHandlerInputAdapter : IInputHandler
{
    private readonly IDocumentHandler _documentHandler;
    private readonly DocumentHandlerParameters _handlerParameters;

    public DocumentHandlerInputAdapter(IDocumentHandler documentHandler, DocumentHandlerParameters handlerParameters)
    {
        _documentHandler = documentHandler;
        _handlerParameters = handlerParameters;

    }

    public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
    {
        return _documentHandler.OpenRead(inputFile, inputOptions, _handlerParameters);
    }
}
