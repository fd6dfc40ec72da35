/*
 * Supplies one fixed stream as input: OpenRead ignores the file name and options and wraps that
 * same stream each time.
 */
using System.IO;
using GleamTech.DocumentUltimate;

class StreamInputHandler : IInputHandler
{

    private readonly Stream stream;

    public StreamInputHandler(Stream stream)
    {
        this.stream = stream;
    }

    public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
    {
        return new StreamResult(stream, true, false);
    }
}
