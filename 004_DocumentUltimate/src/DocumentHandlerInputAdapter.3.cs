/*
 * Adapts an IDocumentHandler to IInputHandler, forwarding each OpenRead call with the parameters
 * captured at construction.
 */
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.AspNet;

internal class DocumentHandlerInputAdapter : IInputHandler
{
	private readonly IDocumentHandler documentHandler;
	private readonly DocumentHandlerParameters handlerParameters;

	public DocumentHandlerInputAdapter(IDocumentHandler documentHandler, DocumentHandlerParameters handlerParameters)
	{
		this.documentHandler = documentHandler;
		this.handlerParameters = handlerParameters;
	}

	public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
	{
		// The same stored parameters accompany every read, so one adapter serves one
		// handler-parameter set.
		return documentHandler.OpenRead(inputFile, inputOptions, handlerParameters);
	}
}
