/*
 * Adapts an IDocumentHandler to IInputHandler by binding one DocumentHandlerParameters instance at
 * construction and supplying it with every read request.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

internal class DocumentHandlerInputAdapter : IInputHandler
{
	private readonly IDocumentHandler _documentHandler;
	private readonly DocumentHandlerParameters _handlerParameters;
	public DocumentHandlerInputAdapter(IDocumentHandler documentHandler, DocumentHandlerParameters handlerParameters)
	{
		this._documentHandler = documentHandler;
		this._handlerParameters = handlerParameters;
	}
	public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
	{
		// The handler's result, and any exception it throws, reach the caller unchanged.
		return this._documentHandler.OpenRead(inputFile, inputOptions, this._handlerParameters);
	}
}
