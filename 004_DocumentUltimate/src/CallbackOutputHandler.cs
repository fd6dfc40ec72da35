/*
 * Adapts a delegate to IOutputHandler: OpenWrite passes only the output file name to the callback,
 * ignores the context, and returns the callback's StreamResult.
 */
using System;
using GleamTech.DocumentUltimate;

class CallbackOutputHandler : IOutputHandler
{
    private readonly Func<string, StreamResult> _outputStreamCallback;

    public CallbackOutputHandler(Func<string, StreamResult> outputStreamCallback)
    {
        _outputStreamCallback = outputStreamCallback;
    }

    public StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext)
    {
        return _outputStreamCallback(currentOutputFile);
    }
}
