using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GleamTech.IO;
using GleamTech.Reflection;

namespace GleamTech.AspNet
{
    /// <summary>
    /// Several resources served as one file under a name (e.g. "viewer.js"), in the order they
    /// were added, each followed by a line break. A part is an embedded resource (optionally
    /// transformed) or content made from the URL's parameters.
    /// </summary>
    public class ResourceBundle
    {
        private readonly List<Tuple<Func<IDictionary<string, string>, Stream>, Func<IDictionary<string, string>, DateTime>>> _parts =
            new List<Tuple<Func<IDictionary<string, string>, Stream>, Func<IDictionary<string, string>, DateTime>>>();

        public ResourceBundle(ForwardSlashPath name)
        {
            Name = ((string)name ?? throw new ArgumentNullException(nameof(name))).TrimStart('/');
        }

        public string Name { get; }

        /// <summary>
        /// Adds an embedded resource; transform, when given, gets the resource's stream and returns
        /// the stream to serve (a seekable result is read from its start).
        /// </summary>
        public void Add(AssemblyResourceStore assemblyResourceStore, string relativeFilePath, Func<Stream, Stream> transform = null)
        {
            var item = assemblyResourceStore.Get(relativeFilePath);
            _parts.Add(Tuple.Create<Func<IDictionary<string, string>, Stream>, Func<IDictionary<string, string>, DateTime>>(
                parameters =>
                {
                    var stream = item.GetStream();
                    if (transform == null)
                        return stream;

                    var transformed = transform(stream);
                    if (transformed.CanSeek)
                        transformed.Position = 0;
                    return transformed;
                },
                parameters => ResourceManager.GetLastModifiedTimeUtc(assemblyResourceStore)));
        }

        /// <summary>
        /// Adds content made for the URL's parameters, with its last modified time (UTC).
        /// </summary>
        public void Add(Func<IDictionary<string, string>, Stream> content, Func<IDictionary<string, string>, DateTime> lastModifiedTimeUtc)
        {
            _parts.Add(Tuple.Create(content, lastModifiedTimeUtc));
        }

        internal DateTime GetLastModifiedTimeUtc(IDictionary<string, string> parameters)
        {
            return _parts.Count == 0 ? DateTime.MinValue : _parts.Max(p => p.Item2(parameters).ToUniversalTime());
        }

        internal System.IO.MemoryStream GetContent(IDictionary<string, string> parameters)
        {
            var content = new System.IO.MemoryStream();
            foreach (var part in _parts)
            {
                using (var stream = part.Item1(parameters))
                    stream.CopyTo(content);
                content.WriteByte((byte)'\n');
            }

            content.Position = 0;
            return content;
        }
    }
}
