/*
 * Exposes in-memory content through StreamFileProvider, backed by a MemoryStream that is either
 * created empty, supplied by the caller, or built over a byte array. Supplied streams and byte
 * arrays are null-checked and then made growable, so writes can go past the initial buffer. Only
 * streams created inside this class are marked as owned by the provider.
 */
using System;
using System.IO;
using System.Reflection;
using GleamTech.Util;

namespace GleamTech.FileProviders
{
    /// <summary>
    /// A file provider backed by a MemoryStream. NOT recommended for very large files since all file contents are read to memory when constructed.
    /// </summary>
    public class MemoryFileProvider : StreamFileProvider
    {
        public MemoryFileProvider(string file, DateTime? dateModified = null)
            : base(file, new MemoryStream(), dateModified)
        {
            OwnsStream = true;
        }

        /// <summary>
        /// The caller's stream instance is reused rather than copied, and OwnsStream is not set
        /// here.
        /// </summary>
        public MemoryFileProvider(string file, MemoryStream memoryStream, DateTime? dateModified = null)
            : base(file, PrepareStream(memoryStream), dateModified)
        {
        }

        public MemoryFileProvider(string file, byte[] bytes, DateTime? dateModified = null)
            : base(file, PrepareStream(bytes), dateModified)
        {
            OwnsStream = true;
        }
        
        private static MemoryStream PrepareStream(MemoryStream memoryStream)
        {
            if (memoryStream == null)
                throw ExceptionUtil.ParameterNull("memoryStream");

            return MakeExpandable(memoryStream);
        }

        private static MemoryStream PrepareStream(byte[] bytes)
        {
            if (bytes == null)
                throw ExceptionUtil.ParameterNull("bytes");

            return MakeExpandable(new MemoryStream(bytes));
        }

        private static MemoryStream MakeExpandable(MemoryStream memoryStream)
        {
            // A MemoryStream built over a byte array has a fixed capacity and rejects writes past
            // it, so the private _expandable flag is set to let it grow. If the runtime has no
            // such field, GetField returns null and the stream stays fixed-size.
            typeof(MemoryStream)
                .GetField("_expandable", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.SetValue(memoryStream, true);
            
            return memoryStream;
        }
    }
}
