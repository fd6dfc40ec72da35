/*
 * Adapts an IDocumentHandler to the IInputHandler interface by pairing it with handler parameters
 * captured at construction, so each OpenRead call forwards the file name and options together with
 * those same parameters.
 */
using System.Web;
using GleamTech.IO;
using GleamTech.Util;

internal class DocumentInputHandler: GleamTech.DocumentUltimate.IInputHandler
{
	private readonly GleamTech.DocumentUltimate.AspNet.IDocumentHandler _documentHandler;
	/// <summary>
	/// Passed unchanged to the handler on every read.
	/// </summary>
	private readonly GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters _handlerParameters;

	public DocumentInputHandler(
		GleamTech.DocumentUltimate.AspNet.IDocumentHandler documentHandler,
		GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters handlerParameters)
	{
		_documentHandler = documentHandler;
		_handlerParameters = handlerParameters;
	}

	public GleamTech.DocumentUltimate.StreamResult OpenRead(string inputFile, GleamTech.DocumentUltimate.InputOptions inputOptions)
	{
		return _documentHandler.OpenRead(inputFile, inputOptions, _handlerParameters);
	}
}
