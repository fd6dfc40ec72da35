/*
 * Gathers an ordered list of resource elements under one key and an optional content type, so they
 * can be served together as one response. Each element comes from a registered resource store, a
 * disk path, or a pair of callbacks that supply a stream and its last-modified time. Store and
 * disk elements can also take a stream converter that transforms the raw stream before it is
 * served.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GleamTech.Web
{
    public sealed class CompositeResource
    {
        private readonly List<CompositeResourceElement> elements;

        public CompositeResource(string key, string contentType = null)
        {
            Key = key;
            ContentType = contentType;
            elements = new List<CompositeResourceElement>();
        }

        public void AddResource(CompositeResourceElement element)
        {
            elements.Add(element);
        }

        public void AddResource(ResourceStore resourceStore, string resourceFilePath, Func<Stream, Stream> converter = null)
        {
            elements.Add(new CompositeResourceElement(resourceStore, resourceFilePath, converter));
        }

        public void AddResource(string diskResourceFilePath, Func<Stream, Stream> converter = null)
        {
            elements.Add(new CompositeResourceElement(diskResourceFilePath, converter));
        }

        public void AddResource(Func<Stream> getDynamicStream, Func<DateTime> getDynamicLastModifiedTimeUtc)
        {
            elements.Add(new CompositeResourceElement(getDynamicStream, getDynamicLastModifiedTimeUtc));
        }

        public string Key { get; private set; }
        public string ContentType { get; private set; }

        /// <summary>
        /// Returns the live list in insertion order, and ResourceHandler adds the element streams
        /// to its composite stream in this same order.
        /// </summary>
        public IEnumerable<CompositeResourceElement> Elements
        {
            get { return elements; }
        }
    }
}
