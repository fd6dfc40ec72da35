/*
 * Adapts a document handler to the input-handler interface by keeping it with fixed parameters and
 * forwarding every read request to it.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

internal class DocumentInputAdapter : IInputHandler
{
	private readonly IDocumentHandler _documentHandler;

	private readonly DocumentHandlerParameters _handlerParameters;

	public DocumentInputAdapter(IDocumentHandler documentHandler, DocumentHandlerParameters handlerParameters)
	{
		_documentHandler = documentHandler;
		_handlerParameters = handlerParameters;
	}

	public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
	{
		// Each read passes along the same stored parameters.
		return _documentHandler.OpenRead(inputFile, inputOptions, _handlerParameters);
	}
}
