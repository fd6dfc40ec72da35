/*
 * Keeps each item as a file named by its key, with an optional "{key}.expected" file holding the
 * key's expected hash. A write goes to a uniquely named ".partial" file that replaces the item
 * only after the callback has finished. GetOrAdd and AddOrUpdate hold a named lock on the location
 * and key around Get and Write, and Get on its own takes no lock. Expiry is measured from the last
 * access, which each successful Get refreshes. Reading goes through FileCacheItem.OpenRead, which
 * opens its own file system for the life of the stream.
 */
using System;
using System.IO;
using System.Linq;
using GleamTech.FileSystems;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.Caching
{
    /// <summary>
    /// Files kept under a Location by key. An item not read for MaxAge is expired: it is no longer
    /// returned and is deleted by the trim that runs at most once per AutoTrimInterval when items
    /// are added. Writers of the same key wait for each other (up to WaitTimeout), and a file
    /// becomes visible only when it is complete.
    /// </summary>
    public class FileCache
    {
        private const string ExpectedSuffix = ".expected";
        private const string PartialSuffix = ".partial";
        /// <summary>
        /// Starts at construction, so the first automatic trim comes only after AutoTrimInterval
        /// has passed since then.
        /// </summary>
        private DateTime _lastTrimUtc = DateTime.UtcNow;

        public FileCache(Location location)
        {
            Location = location ?? throw new ArgumentNullException(nameof(location));
        }

        public static TimeSpan DefaultMaxAge { get; set; } = TimeSpan.FromDays(30);

        public static TimeSpan DefaultWaitTimeout { get; set; } = TimeSpan.FromMinutes(5);

        public static TimeSpan DefaultAutoTrimInterval { get; set; } = TimeSpan.FromMinutes(20);

        public Location Location { get; }

        public TimeSpan MaxAge { get; set; } = DefaultMaxAge;

        public TimeSpan WaitTimeout { get; set; } = DefaultWaitTimeout;

        public TimeSpan AutoTrimInterval { get; set; } = DefaultAutoTrimInterval;

        /// <summary>
        /// Null when the item is missing, expired or made for other expected variation keys.
        /// </summary>
        public FileCacheItem Get(FileCacheKey key)
        {
            using (var fileSystem = OpenFileSystem())
            {
                var file = fileSystem.GetFile(key.Value, false);
                if (file == null || IsExpired(file) || !ExpectedMatches(fileSystem, key))
                    return null;

                // Refreshing the access time keeps an item that is still being read from expiring,
                // because IsExpired measures from DateAccessed.
                file.DateAccessed = DateTime.Now;
                return new FileCacheItem(this, key, file.DateModified, file.Size);
            }
        }

        public FileCacheItem GetOrAdd(FileCacheKey key, Action<Stream> addCallback)
        {
            // Get runs inside the lock, so of two callers for a missing key only the first runs
            // the callback; the second then finds the finished item.
            using (EnterLock(key))
                return Get(key) ?? Write(key, addCallback);
        }

        public FileCacheItem AddOrUpdate(FileCacheKey key, Action<Stream> addOrUpdateCallback)
        {
            using (EnterLock(key))
                return Write(key, addOrUpdateCallback);
        }

        /// <summary>
        /// Deletes the expired items and the leftovers of interrupted writes.
        /// </summary>
        public void Trim()
        {
            // Set before the work, so a trim that fails is not repeated on every write until the
            // interval has passed again.
            _lastTrimUtc = DateTime.UtcNow;
            using (var fileSystem = OpenFileSystem())
            {
                // A snapshot is taken because files are deleted inside the loop.
                foreach (var file in fileSystem.GetFiles().ToList())
                {
                    // Expected files are never judged on their own; each is deleted together with
                    // its item.
                    if (file.Name.EndsWith(ExpectedSuffix, StringComparison.Ordinal))
                        continue;

                    if (IsExpired(file) || file.Name.EndsWith(PartialSuffix, StringComparison.Ordinal))
                    {
                        fileSystem.DeleteFile(file.Name);
                        if (fileSystem.FileExists(file.Name + ExpectedSuffix))
                            fileSystem.DeleteFile(file.Name + ExpectedSuffix);
                    }
                }
            }
        }

        internal Stream OpenRead(FileCacheKey key)
        {
            var fileSystem = OpenFileSystem();
            // The file system stays open while the stream is read and is disposed through the
            // stream's callback when the stream is disposed.
            return new DisposeCallbackStream(fileSystem.OpenFile(key.Value, FileAccessOption.Read), null, fileSystem.Dispose);
        }

        private FileCacheItem Write(FileCacheKey key, Action<Stream> writeCallback)
        {
            // Trimming happens only on writes, never on reads.
            if (DateTime.UtcNow - _lastTrimUtc > AutoTrimInterval)
                Trim();

            using (var fileSystem = OpenFileSystem())
            {
                // The name has the form "{key}.{guid}.partial", so concurrent or interrupted
                // writes never collide, and Trim deletes any leftover.
                var partialName = key.Value + "." + Guid.NewGuid().ToString("N") + PartialSuffix;
                try
                {
                    using (var stream = fileSystem.CreateFile(partialName))
                        writeCallback(stream);

                    // The old item is removed only after the callback has succeeded, so a failing
                    // callback leaves the previous item in place.
                    if (fileSystem.FileExists(key.Value))
                        fileSystem.DeleteFile(key.Value);
                    fileSystem.RenameFile(partialName, key.Value);
                }
                finally
                {
                    // After a successful rename the partial name is gone; after a failure the
                    // partial file is deleted and the exception still propagates.
                    if (fileSystem.FileExists(partialName))
                        fileSystem.DeleteFile(partialName);
                }

                var expectedName = key.Value + ExpectedSuffix;
                // Without an expected hash, a stale expected file is deleted, so a later Get that
                // asks for a hash misses instead of matching old data.
                if (key.ExpectedHash != null)
                    using (var writer = new StreamWriter(fileSystem.CreateFile(expectedName)))
                        writer.Write(key.ExpectedHash);
                else if (fileSystem.FileExists(expectedName))
                    fileSystem.DeleteFile(expectedName);

                var file = fileSystem.GetFile(key.Value);
                return new FileCacheItem(this, key, file.DateModified, file.Size);
            }
        }

        private bool IsExpired(IFile file)
        {
            // Uses local time, like Get. With a MaxAge of 30 days, an item last read 31 days ago
            // is expired; if there is no access time, the modified time counts.
            return DateTime.Now - (file.DateAccessed ?? file.DateModified) > MaxAge;
        }

        private static bool ExpectedMatches(FileSystem fileSystem, FileCacheKey key)
        {
            // A key with no expected hash matches any item; one with a hash needs an expected file
            // whose whole text equals it.
            if (key.ExpectedHash == null)
                return true;

            var expectedName = key.Value + ExpectedSuffix;
            if (!fileSystem.FileExists(expectedName))
                return false;

            using (var reader = new StreamReader(fileSystem.OpenFile(expectedName, FileAccessOption.Read)))
                return reader.ReadToEnd() == key.ExpectedHash;
        }

        private NamedLock EnterLock(FileCacheKey key)
        {
            var namedLock = NamedLock.CreateAndEnter("FileCache:" + Location + ":" + key.Value, WaitTimeout);
            // If the lock is not taken within WaitTimeout, it is released and an exception is
            // thrown, so no write runs without the lock.
            if (!namedLock.IsLocked)
            {
                namedLock.Dispose();
                throw new TimeoutException("Timed out waiting for another writer of the cache item \"" + key.Value + "\".");
            }

            return namedLock;
        }

        private FileSystem OpenFileSystem()
        {
            // Create is called on every open, before any file is touched.
            var fileSystem = Location.GetFileSystem();
            fileSystem.Create();
            return fileSystem;
        }
    }
}
