/*
 * Adapts an IDocumentHandler to IInputHandler. Parameters fixed at construction are forwarded with
 * each OpenRead call's file name and options, and the handler's StreamResult is returned
 * unchanged.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

internal class DocumentInputHandler : IInputHandler
{
    private readonly IDocumentHandler _documentHandler;
    /// <summary>
    /// The same object is reused for every read made through this instance.
    /// </summary>
    private readonly DocumentHandlerParameters _handlerParameters;

    public DocumentInputHandler(IDocumentHandler documentHandler,
        DocumentHandlerParameters handlerParameters)
    {
        _documentHandler = documentHandler;
        _handlerParameters = handlerParameters;
    }

    public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
    {
        return _documentHandler.OpenRead(inputFile, inputOptions,
            _handlerParameters);
    }
}
