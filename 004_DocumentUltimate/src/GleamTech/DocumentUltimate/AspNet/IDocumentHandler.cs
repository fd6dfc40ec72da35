/*
 * Contract for a handler that returns document info and opens a readable stream, both calls taking
 * handler parameters.
 */
namespace GleamTech.DocumentUltimate.AspNet
{
    public interface IDocumentHandler
    {
        DocumentInfo GetInfo(string inputFile, DocumentHandlerParameters handlerParameters);
        StreamResult OpenRead(string inputFile, InputOptions inputOptions, DocumentHandlerParameters handlerParameters);
    }
}
