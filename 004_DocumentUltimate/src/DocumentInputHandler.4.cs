/// <summary>
/// Adapts an IDocumentHandler to the IInputHandler interface: the handler parameters captured at
/// construction go with every read, so callers supply only the input file and options.
/// </summary>
internal class DocumentInputHandler : GleamTech.DocumentUltimate.IInputHandler
{
	private readonly GleamTech.DocumentUltimate.AspNet.IDocumentHandler documentHandler;
	private readonly GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters handlerParameters;

	public DocumentInputHandler(GleamTech.DocumentUltimate.AspNet.IDocumentHandler documentHandler, GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters handlerParameters)
	{
		this.documentHandler = documentHandler;
		this.handlerParameters = handlerParameters;
	}


	public GleamTech.DocumentUltimate.StreamResult OpenRead(string inputFile, GleamTech.DocumentUltimate.InputOptions inputOptions)
	{
		// The handler's stream result is returned unchanged, with no caching or wrapping here.
		return documentHandler.OpenRead(inputFile, inputOptions, handlerParameters);
	}

}
