/*
 * Keeps input and output documents as in-memory streams keyed by file name, acting as both input
 * and output handler. OpenWrite creates or replaces the stream for a name and OpenRead returns it,
 * so a name must be written before it is read. Dispose releases every stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GleamTech.DocumentUltimate
{
    public class MemoryInputOutputHandler : IDisposable, IInputHandler, IOutputHandler
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so names must match exactly.
        /// </summary>
        private readonly Dictionary<string, MemoryStream> _streams;

        public MemoryInputOutputHandler()
        {
            _streams = new Dictionary<string, MemoryStream>();
        }

        public StreamResult OpenRead(string inputFile, InputOptions inputOptions)
        {
            MemoryStream stream;
            if (_streams.TryGetValue(inputFile, out stream))
                return new StreamResult(stream, true, true);

            throw new Exception("No MemoryStream found for \"" + inputFile + "\".");
        }
        
        public StreamResult OpenWrite(string currentOutputFile, ConversionContext conversionContext)
        {
            MemoryStream stream;
            if (_streams.TryGetValue(currentOutputFile, out stream))
                stream.Dispose();

            stream = new MemoryStream();

            _streams[currentOutputFile] = stream;

            return new StreamResult(stream, true, true);
        }

        public void Dispose()
        {
            foreach (var pair in _streams)
                pair.Value.Dispose();

            _streams.Clear();
        }
    }
}
