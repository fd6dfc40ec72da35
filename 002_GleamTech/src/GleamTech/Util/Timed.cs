/*
 * Two time-based helpers, each guarded by its own lock. Timed<T> caches a factory result until it
 * is older than the expiration, and TimedAction runs an action at most once per interval. Both
 * read the clock before locking, and treat an entry as stale only when strictly more than the
 * interval has passed.
 */
using System;

namespace GleamTech.Util
{
    /// <summary>
    /// Like Lazy but will expire
    /// </summary>
    /// <typeparam name="T">value type</typeparam>
    public class Timed<T>
    {
        private readonly Func<T> _valueFactory;
        private readonly TimeSpan _expiration;
        private readonly object _syncLock = new object();
        private T _value;
        private bool _hasValue;
        private DateTime _createdAt;

        public Timed(Func<T> valueFactory, TimeSpan expiration)
        {
            _valueFactory = valueFactory;
            _expiration = expiration;
        }

        public void Reset()
        {
            lock (_syncLock)
            {
                // Only clears the flag; the old value stays referenced until the next read
                // replaces it.
                _hasValue = false;
            }
        }

        public T Value
        {
            get
            {
                // The factory runs inside the lock, so concurrent readers wait and only one builds
                // the value. With a 5-minute expiration, a value created at 10:00 is kept at 10:05
                // and rebuilt at 10:05:01. If the factory throws, _hasValue stays false and the
                // next read retries.
                DateTime now = DateTime.UtcNow;
                lock (_syncLock)
                {
                    if (_hasValue && now - _createdAt > _expiration)
                    {
                        _hasValue = false;
                    }
                    if (!_hasValue)
                    {
                        _value = _valueFactory();
                        _hasValue = true;
                        _createdAt = now;
                    }
                    return _value;
                }
            }
        }
    }

    /// <summary>
    /// Runs an action once in a specific duration
    /// </summary>
    public class TimedAction
    {
        private readonly Action _action;
        private readonly TimeSpan _expiration;
        private readonly object _syncLock = new object();
        private bool _hasRun;
        private DateTime _lastRun;

        public TimedAction(Action action, TimeSpan expiration, bool hasRun = false)
        {
            _action = action;
            // Duration turns a negative interval positive.
            _expiration = expiration.Duration();
            _hasRun = hasRun;
        }

        public void Run()
        {
            DateTime now = DateTime.UtcNow;
            lock (_syncLock)
            {
                if (_hasRun && now - _lastRun > _expiration)
                {
                    _hasRun = false;
                }
                if (!_hasRun)
                {
                    // If the action throws, _hasRun stays false, so the next Run tries again.
                    _action();
                    _hasRun = true;
                    _lastRun = now;
                }
            }
        }
    }
}
