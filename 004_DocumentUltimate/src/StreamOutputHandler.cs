/*
 * Returns the same caller-supplied stream for every write; being an ISingleOutputHandler makes
 * SavePages write only the first page.
 */
using System.IO;
using GleamTech.DocumentUltimate;

class StreamOutputHandler : IOutputHandler, ISingleOutputHandler
{
    private readonly Stream _stream;

    public StreamOutputHandler(Stream stream)
    {
        _stream = stream;
    }

    public StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext)
    {
        return new StreamResult(_stream, true, false);
    }
}
