/*
 * Adapters that let a conversion read from or write to streams or a callback supplied by the
 * caller, instead of opening files itself; each handler keeps a single source from its
 * constructor.
 */
using System;
using System.IO;
using GleamTech.DocumentUltimate;

internal class CallbackOutputHandler : IOutputHandler
{
    private readonly Func<string, StreamResult> _outputStreamCallback;

    public CallbackOutputHandler(Func<string, StreamResult> outputStreamCallback)
    {
        _outputStreamCallback = outputStreamCallback;
    }

    public StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext)
    {
        // Only the output file name reaches the callback; the conversion context is ignored.
        return _outputStreamCallback(currentOutputFile);
    }
}

internal class StreamInputHandler : IInputHandler
{
    private readonly Stream _stream;

    public StreamInputHandler(Stream stream)
    {
        _stream = stream;
    }

    public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
    {
        // Every call returns the same stream, whatever input file or options are passed.
        return new StreamResult(_stream, true, false);
    }
}

internal class StreamOutputHandler : IOutputHandler, ISingleOutputHandler
{
    private readonly Stream _stream;

    public StreamOutputHandler(Stream stream)
    {
        _stream = stream;
    }

    public StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext)
    {
        // Every call wraps the same stream, whatever output file is named.
        return new StreamResult(_stream, true, false);
    }
}
