/*
 * Lets code that reads input through IInputHandler open documents via an IDocumentHandler, with a
 * fixed parameter set.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

// Adapts a document handler and its parameters to an input handler
internal class InputHandlerAdapter : IInputHandler
{
    private readonly IDocumentHandler _documentHandler;
    private readonly DocumentHandlerParameters _handlerParameters;

    public InputHandlerAdapter(IDocumentHandler documentHandler, DocumentHandlerParameters handlerParameters)
    {
        _documentHandler = documentHandler;
        _handlerParameters = handlerParameters;
    }

    /// <summary>
    /// Forwards each read unchanged and adds the parameters stored at construction as the handler's
    /// third argument.
    /// </summary>
    public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
    {
        return _documentHandler.OpenRead(inputFile, inputOptions, _handlerParameters);
    }
}
