/*
 * Returns the same caller-supplied stream for every read, ignoring file name and options; the base
 * Load disposes it afterwards.
 */
using System.IO;
using GleamTech.DocumentUltimate;

class StreamInputHandler : IInputHandler
{
    private readonly Stream _stream;

    public StreamInputHandler(Stream stream)
    {
        _stream = stream;
    }

    public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
    {
        return new StreamResult(_stream, true, false);
    }
}
