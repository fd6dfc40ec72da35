using System;
using System.Globalization;
using Newtonsoft.Json;

namespace GleamTech.Caching
{
    /// <summary>
    /// The root key of a source document, a hash of what identifies its content: the provider's file
    /// and name, or the name with its size and modification date.
    /// </summary>
    public class FileCacheSourceKey : FileCacheKey
    {
        [JsonConstructor]
        private FileCacheSourceKey()
        {
        }

        /// <summary>
        /// The state object is kept for the key's owner; it is not part of the key.
        /// </summary>
        public FileCacheSourceKey(string file, string name, object state)
        {
            BaseName = Hash("file", file, name).Substring(0, 32);
            State = state;
        }

        public FileCacheSourceKey(string name, long size, DateTime dateModified, object state)
        {
            BaseName = Hash("info", name, size.ToString(CultureInfo.InvariantCulture), dateModified.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture)).Substring(0, 32);
            State = state;
        }

        public object State { get; }
    }
}
