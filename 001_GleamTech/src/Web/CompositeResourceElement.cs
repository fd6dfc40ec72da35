using System;
using System.IO;

namespace GleamTech.Web
{
    /// <summary>
    /// One part of a CompositeResource: a file of a resource store (embedded, or overridden on disk),
    /// a file on disk, or a stream made on each request. A converter, when given, turns the part's raw
    /// stream into the stream that is served.
    /// </summary>
    public sealed class CompositeResourceElement
    {
        public CompositeResourceElement(ResourceStore resourceStore, string filePath, Func<Stream, Stream> converter = null)
        {
            ResourceStore = resourceStore;
            FilePath = filePath;
            Converter = converter;
            IsAssemblyResource = true;
        }

        public CompositeResourceElement(string diskFilePath, Func<Stream, Stream> converter = null)
        {
            FilePath = diskFilePath;
            Converter = converter;
        }

        public CompositeResourceElement(Func<Stream> getDynamicStream, Func<DateTime> getDynamicLastModifiedTimeUtc)
        {
            GetDynamicStream = getDynamicStream;
            GetDynamicLastModifiedTimeUtc = getDynamicLastModifiedTimeUtc;
            IsDynamicResource = true;
        }

        public bool IsAssemblyResource { get; private set; }
        public bool IsDynamicResource { get; private set; }
        public ResourceStore ResourceStore { get; private set; }
        public string FilePath { get; private set; }
        public Func<Stream, Stream> Converter { get; private set; }
        public Func<Stream> GetDynamicStream { get; private set; }
        public Func<DateTime> GetDynamicLastModifiedTimeUtc { get; private set; }
    }
}
