/*
 * Sends all output to one fixed stream; implementing ISingleOutputHandler makes SaveOutputPages
 * produce only the first page.
 */
using System.IO;
using GleamTech.DocumentUltimate;

class StreamOutputHandler : IOutputHandler, ISingleOutputHandler
{
    private readonly Stream stream;

    public StreamOutputHandler(Stream stream)
    {
        this.stream = stream;
    }

    public StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext)
    {
        return new StreamResult(stream, true, false);
    }
}
