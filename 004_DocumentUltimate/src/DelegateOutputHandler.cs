/*
 * Adapts a callback to IOutputHandler: OpenWrite passes only the current output file name to the
 * callback and returns the StreamResult it produces.
 */
using System;
using GleamTech.DocumentUltimate;

class DelegateOutputHandler : IOutputHandler
{
    private readonly Func<string, StreamResult> outputStreamCallback;

    public DelegateOutputHandler(Func<string, StreamResult> outputStreamCallback)
    {
        this.outputStreamCallback = outputStreamCallback;
    }

    public StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext)
    {
        return outputStreamCallback(currentOutputFile);
    }
}
