/// <summary>
/// Adapts an ASP.NET document handler to the library's input-handler interface, forwarding each
/// read request to that handler along with parameters fixed at construction.
/// </summary>
internal class DocumentInputHandler : GleamTech.DocumentUltimate.IInputHandler {
    private readonly GleamTech.DocumentUltimate.AspNet.IDocumentHandler documentHandler;
    /// <summary>
    /// Stored once and passed unchanged on every OpenRead call.
    /// </summary>
    private readonly GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters handlerParameters;
    public DocumentInputHandler(GleamTech.DocumentUltimate.AspNet.IDocumentHandler documentHandler, GleamTech.DocumentUltimate.AspNet.DocumentHandlerParameters handlerParameters) {
        this.documentHandler = documentHandler;
        this.handlerParameters = handlerParameters;
    }
    public GleamTech.DocumentUltimate.StreamResult OpenRead(string inputFile, GleamTech.DocumentUltimate.InputOptions inputOptions) {
        // Returns the handler's stream result as is.
        return documentHandler.OpenRead(inputFile, inputOptions, handlerParameters);
    }
}
