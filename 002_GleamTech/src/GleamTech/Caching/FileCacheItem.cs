/*
 * Holds the item's date and size as they were when it was found or written. OpenRead opens
 * whatever file the key names at that moment, which a later write may already have replaced.
 */
using System;
using System.IO;

namespace GleamTech.Caching
{
    /// <summary>
    /// A file in a FileCache as it was when found.
    /// </summary>
    public class FileCacheItem
    {
        private readonly FileCache _cache;

        internal FileCacheItem(FileCache cache, FileCacheKey key, DateTime dateModified, long size)
        {
            _cache = cache;
            Key = key;
            DateModified = dateModified;
            Size = size;
        }

        public FileCacheKey Key { get; }

        public DateTime DateModified { get; }

        public long Size { get; }

        public Stream OpenRead()
        {
            return _cache.OpenRead(Key);
        }
    }
}
