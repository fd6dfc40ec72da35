/*
 * Gives each distinct key string one shared monitor object, so NamedLock instances with the same
 * key block one another. A static dictionary maps the key to a counter that also serves as the
 * monitor. The constructor adds a reference, and Dispose releases the lock and then drops a
 * reference, removing the entry at zero. Every instance needs Dispose, even one that never
 * acquired the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace GleamTech.Util
{
    public class NamedLock : IDisposable
    {
        #region Static Area

        #region LockCounter Holder

        /// <summary>
        /// Ordinal comparison means keys differing only in case get separate locks.
        /// </summary>
        private static readonly ConcurrentDictionary<string, LockCounter> _lockReferences = 
            new ConcurrentDictionary<string, LockCounter>(StringComparer.Ordinal);

        private static readonly object _referencesSync = new object();

        private class LockCounter
        {
            private int _count;

            public int Increment()
            {
                return Interlocked.Increment(ref _count);
            }

            public int Decrement()
            {
                return Interlocked.Decrement(ref _count);
            }
        }

        private static object _GetReference(string key)
        {
            // Both the add-and-increment here and the decrement-and-remove in _Release run under
            // this lock, so a counter cannot be removed between another thread finding it and
            // incrementing it, which would give two holders of one key different monitors.
            lock (_referencesSync)
            {
                var lockReference = _lockReferences.GetOrAdd(key, _ => new LockCounter());

                lockReference.Increment();

                return lockReference;
            }
        }

        private static void _Release(string key)
        {
            LockCounter lockReference;

            lock (_referencesSync)
            {
                if (_lockReferences.TryGetValue(key, out lockReference) && lockReference.Decrement() <= 0)
                    _lockReferences.TryRemove(key, out lockReference);
            }
        }

        #endregion

        #endregion

        private string _key;
        private object _lock;
        private volatile bool _isLocked;

        public bool IsLocked { get { return _isLocked; } }

        public string Key { get { return _key; } }

        public object Lock { get { return _lock; } }

        public NamedLock(string key)
        {
            _key = key;
            _lock = _GetReference(_key);
        }

        public void Dispose()
        {
            Exit();

            _Release(_key);
        }

        public bool Enter()
        {
            if (!_isLocked)
                Monitor.Enter(_lock, ref _isLocked);

            return _isLocked;
        }

        public bool Enter(int waitTimeoutMilliseconds)
        {
            if (!_isLocked)
                Monitor.TryEnter(_lock, waitTimeoutMilliseconds, ref _isLocked);

            return _isLocked;
        }

        public bool Enter(TimeSpan waitTimeout)
        {
            return Enter((int)waitTimeout.TotalMilliseconds);
        }

        public bool Exit()
        {
            if (_isLocked)
            {
                _isLocked = false;
                Monitor.Exit(_lock);
            }

            return false;
        }

        public static NamedLock CreateAndEnter(string key)
        {
            var namedLock = new NamedLock(key);

            namedLock.Enter();

            return namedLock;
        }

        public static NamedLock CreateAndEnter(string key, int waitTimeoutMilliseconds)
        {
            var namedLock = new NamedLock(key);

            // The instance is returned even if the timeout expires without the lock being
            // acquired, so callers check IsLocked.
            namedLock.Enter(waitTimeoutMilliseconds);

            return namedLock;
        }

        public static NamedLock CreateAndEnter(string key, TimeSpan waitTimeout)
        {
            return CreateAndEnter(key, (int)waitTimeout.TotalMilliseconds);
        }
   }
}
