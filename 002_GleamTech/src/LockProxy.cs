using GleamTech.Diagnostics;
using GleamTech.DistributedLocking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// Represents a proxy to a named lock and its request queue.  Provides inner
/// management for handling access to the named lock and maintaining the lock
/// request queue.
/// </summary>
internal class LockProxy
{
    /// <summary>
    /// The amount of time to sleep between attempts to get the provider lock.
    /// </summary>
    private const int TurnPollInterval = 16;

    /// <summary>
    /// The amount of time to wait before trying to get the provider lock again
    /// after it was released in favor of a pending lock request.
    /// </summary>
    private const int RetryDelay = 48;

    /// <summary>
    /// The name of the lock.
    /// </summary>
    private readonly string lockName;

    /// <summary>
    /// The current lock that's active and the one that's being waited upon.
    /// </summary>
    private DistributedLock currentLock;

    /// <summary>
    /// The handle to the lock obtained from the provider.
    /// </summary>
    private IDisposable lockHandle;

    /// <summary>
    /// If a lock request handle exists, it'll be here.
    /// </summary>
    private IDisposable lockRequestHandle;

    /// <summary>
    /// Whether or not the proxy is disposed.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Whether or not to dispose the proxy when its request queue is empty.
    /// </summary>
    private bool releaseWhenUnused;

    /// <summary>
    /// Raised when the proxy is disposed and the object is ready be cleaned up.
    /// </summary>
    internal event EventHandler Disposed;

    internal bool TracingEnabled = true;

    /// <summary>
    /// The queue of locks associated with this proxy.
    /// </summary>
    private readonly Queue<DistributedLock> queue = new Queue<DistributedLock>();

    /// <summary>
    /// Used for locking in the methods of this class.
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    /// The earliest time when we may attempt to obtain the provider lock again.
    /// </summary>
    private DateTimeOffset nextAttemptTime = DateTimeOffset.MinValue;

    /// <summary>
    /// Initializes an instance of this class.
    /// </summary>
    internal LockProxy(string name)
    {
        lockName = name;
    }

    /// <summary>
    /// Disposes through the managed path under syncRoot. The disposed flag makes later calls do
    /// nothing, so Disposed is raised at most once.
    /// </summary>
    public void Dispose3()
    {
        DisposeCore(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Gets the name of the lock this proxy refers to.
    /// </summary>
    public string Name => lockName;

    /// <summary>
    /// Gets whether or not this instance is disposed.
    /// </summary>
    public bool IsDisposed => disposed;

    /// <summary>
    /// Returns -1 when no request holds the turn, so an idle proxy is told apart from an active
    /// turn with an empty queue (0).
    /// </summary>
    public int QueueLength => currentLock == null ? -1 : queue.Count;

    internal DistributedLock CurrentLock => currentLock;

    /// <summary>
    /// Gets the owner of the current lock request turn.  If this is
    /// null, that indicates that there is no current lock request turn.
    /// </summary>
    internal object CurrentOwner => currentLock?.Owner;

    internal System.Threading.Thread OwningThread => currentLock?.OwningThread;

    /// <summary>
    /// -1 means no request currently holds the turn.
    /// </summary>
    internal int OwningThreadId => currentLock?.OwningThread.ManagedThreadId ?? -1;

    /// <summary>
    /// When true, TryGetTurn disposes the proxy as soon as no live request is left to take the
    /// turn.
    /// </summary>
    internal bool ReleaseWhenUnused
    {
        get => releaseWhenUnused;
        set => releaseWhenUnused = value;
    }

    /// <summary>
    /// Gets the thread that owns the current lock request turn.  If the candidate lock is given and
    /// the current thread holds the current turn, the candidate lock is attached to the current lock.
    /// If the candidate lock is not owned by the current thread, an exception is thrown.
    /// </summary>
    internal System.Threading.Thread GetHolderThread(DistributedLock candidateLock)
    {
        // Ownership is checked before syncRoot is taken, so a call from the wrong thread fails
        // without touching shared state.
        if (candidateLock != null && candidateLock.OwningThread != System.Threading.Thread.CurrentThread)
            throw new InvalidOperationException("A lock request may only be waited on by the thread which created it.");

        lock (syncRoot)
        {
            System.Threading.Thread holder = currentLock?.OwningThread;

            if (holder != null)
            {
                // Only a candidate from the thread holding the turn is linked to the current lock.
                // The proxy is set on it only if its ActualLock then refers to the current lock.
                if (candidateLock != null && System.Threading.Thread.CurrentThread == holder)
                {
                    candidateLock._3r(currentLock);
                    if (candidateLock.ActualLock == currentLock)
                        candidateLock.OurLockProxy = this;
                }

                return holder;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Queues the given lock request onto the queue.  If the request is not owned by the same
    /// thread as the current thread, we throw an exception because that's an error.
    /// </summary>
    internal void Enqueue(DistributedLock lockRequest)
    {
        // Names match case-insensitively, so "Jobs" and "jobs" share one proxy and one queue.
        if (!string.Equals(lockRequest.Name, lockName, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("A lock request may not be queued to a proxy for a different full name.");
        if (lockRequest.OwningThread != System.Threading.Thread.CurrentThread)
            throw new InvalidOperationException("A lock request may only be queued by the thread which created it.");

        lock (syncRoot)
        {
            queue.Enqueue(lockRequest);
        }
    }

    /// <summary>
    /// Waits for the given lock request to get a turn in the request queue,
    /// and then takes a file system lock to do work.
    /// </summary>
    /// <returns>
    /// If it returns true, it means that the request succeeded in getting its turn in the
    /// queue (which could include determining that the named lock is currently free).
    /// The lock proxy will halt processing of the request queue until the request
    /// is complete.  This will return false if a turn was not gotten in the queue, which
    /// means that it timed out or could not wait, or if the proxy couldn't get a file
    /// system lock.
    /// </returns>
    internal bool Acquire(DistributedLock lockRequest, IDistributedLockProvider _provider)
    {
        if (lockRequest.IsExpired)
            throw new InvalidOperationException("Can't wait on an expired lock request.");

        if (!string.Equals(lockRequest.Name, lockName, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("A lock request may not be queued to a proxy for a different full name.");
        if (lockRequest.OwningThread != System.Threading.Thread.CurrentThread)
            throw new InvalidOperationException("A lock request may only be waited on by the thread which created it.");

        lockRequest.OurLockProxy = this;

        // TryGetTurn returns true only when this request has become the current lock.
        bool success = TryGetTurn(lockRequest);

        if (!success)
        {
            // A wait is tried only when the request allows waiting and its timeout is still in the
            // future. A past timeout fails at once.
            if (lockRequest.WaitForLock && lockRequest.WaitTimeout > DateTimeOffset.Now)
                success = lockRequest._DQ();

            if (!success)
            {
                if (!TracingEnabled)
                {
                    if (currentLock != null)
                    {
                        System.Threading.Thread holdingThread = currentLock.OwningThread;
                        int holdingThreadId = -1;
                        var holdingThreadName = "null";
                        if (holdingThread != null)
                        {
                            holdingThreadId = holdingThread.ManagedThreadId;
                            holdingThreadName = holdingThread.Name ?? string.Empty;
                        }

                        GleamTechTraceSource.Current.TraceEventSafe(
                            TraceEventType.Warning,
                            string.Format(
                                "{0}\r\n" + "A lock request gave up because it is still being held by another thread.\r\n" + "Lock file: {1}\r\n" + "Current holding thread: {2} ({3})",

                                lockRequest.WaitForLock ? "Lock request timed out" : "Lock request couldn't wait",
                                lockName,
                                holdingThreadId,
                                holdingThreadName
                            )
                        );
                    }
                    else
                    {
                        GleamTechTraceSource.Current.TraceEventSafe(
                            TraceEventType.Error,

                            "Lock request turn error\r\n" +
                            "A lock request failed to get its turn but the current lock turn is null.  This probably should not happen.\r\n" +
                            "Lock file: " + lockName + "\r\n"
                        );
                    }
                }

                // A request that misses its turn is disposed here, so callers must not reuse it
                // after a false return.
                lockRequest.Dispose();

                return false;
            }
        }

        // at this point, the lock request is the current request in the system so now we perform
        // the work it requires to get the real lock from the provider.

        bool success2;
        // A provider handle kept from an earlier turn is reused, so back-to-back requests skip
        // GetLock. OnLockRequestDisposed drops it when a pending provider request is reported.
        if (lockHandle != null)
            success2 = true;
        else
            success2 = AcquireProviderLock(lockRequest, _provider);

        if (success2)
            lockRequest._3r(lockRequest);
        else
        {
            if (!TracingEnabled)
            {
                GleamTechTraceSource.Current.TraceEventSafe(
                    TraceEventType.Warning,
                    string.Format(
                        "{0}\r\n" +
                        "A lock request gave up because it could not obtain the file lock.  It is most likely still held by another process.\r\n" +
                        "Lock file: {1}",

                        lockRequest.WaitForLock ? "Lock request timed out" : "Lock request couldn't wait",
                        lockName
                    )
                );
            }

            lockRequest.Dispose();
        }

        return success2;
    }

    /// <summary>
    /// Gets the lock from the provider, retrying until the request's wait timeout
    /// if the request is allowed to wait.
    /// </summary>
    private bool AcquireProviderLock(DistributedLock currentRequest, IDistributedLockProvider _provider)
    {
        // A non-waiting request makes one pass. That is a single GetLock if nextAttemptTime has
        // passed, and no attempt at all otherwise. A waiting request polls every 16 ms until
        // WaitTimeout; a 1 s timeout allows about 62 sleeps.
        bool wait = currentRequest.WaitForLock;
        DateTimeOffset expiration = currentRequest.WaitTimeout;

        bool result = false;
        while (!wait || DateTimeOffset.Now < expiration)
        {
            // Only attempt to get the lock after the retry delay has passed.
            if (DateTimeOffset.Now >= nextAttemptTime)
            {
                // A null handle means the lock is held elsewhere, and the loop tries again.
                lockHandle = _provider.GetLock(lockName);

                if (lockHandle != null)
                {
                    // the lock is obtained, so the pending lock request handle is no longer needed.
                    if (lockRequestHandle != null)
                    {
                        lockRequestHandle.Dispose();
                        lockRequestHandle = null;
                    }

                    result = true;
                }
            }

            // get the lock request handle before sleeping so that other holders
            // know that a request is waiting for the lock.
            if (!result && wait)
            {
                // The request handle is taken once and kept across polls. It is released when the
                // lock is obtained or the proxy goes idle.
                if (lockRequestHandle == null)
                    lockRequestHandle = _provider.GetLockRequest(lockName);

                Thread.Sleep(TurnPollInterval);
            }
            else
                break;
        }

        return result;
    }

    /// <summary>
    /// Checks the proxy's request queue to get the next lock request.
    /// </summary>
    private bool TryGetTurn(DistributedLock currentRequest)
    {
        lock (syncRoot)
        {
            // The dequeue and the turn check run under one syncRoot hold, so they cannot
            // interleave with OnLockRequestDisposed.
            int dequeuedCount = DequeueNext();

            if (currentLock != null)
            {
                // Called only when this pass promoted a new current request, not while an earlier
                // turn is still active.
                if (dequeuedCount > 0)
                    currentLock._zM();

                if (currentLock == currentRequest)
                    return true;
            }
            else
            {
                // No live request remains, so both provider handles are released and an idle proxy
                // holds nothing.
                if (lockRequestHandle != null)
                {
                    lockRequestHandle.Dispose();
                    lockRequestHandle = null;
                }

                if (lockHandle != null)
                {
                    lockHandle.Dispose();
                    lockHandle = null;
                }

                // Dispose3 runs while syncRoot is held. Monitor is re-entrant, so the lock in
                // DisposeCore does not deadlock.
                if (ReleaseWhenUnused)
                    Dispose3();
            }

            return false;
        }
    }

    /// <summary>
    /// Expired requests are disposed and skipped. The count includes them: a queue of [expired,
    /// expired, live] returns 3 and makes the live one current.
    /// </summary>
    private int DequeueNext()
    {
        lock (syncRoot)
        {
            int dequeuedCount = 0;

            // The loop sits in a finally block so a thread abort cannot land between Dequeue, the
            // assignment and the event subscription.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try { }
            finally
            {
                while (currentLock == null && queue.Count > 0)
                {
                    currentLock = queue.Dequeue();
                    ++dequeuedCount;
                    if (currentLock.IsExpired)
                    {
                        currentLock.Dispose();
                        currentLock = null;
                    }
                    else
                        currentLock.Disposed += new EventHandler(OnLockRequestDisposed);
                }
            }

            return dequeuedCount;
        }
    }

    /// <summary>
    /// While a request holds the turn, its handles are kept here. OnLockRequestDisposed releases
    /// them when that request is disposed after the proxy.
    /// </summary>
    private void DisposeCore(bool releaseManaged)
    {
        if (releaseManaged)
        {
            lock (syncRoot)
            {
                if (!disposed)
                {
                    disposed = true;

                    // Queued requests were never subscribed, so disposing them does not re-enter
                    // the queue logic.
                    while (queue.Count > 0)
                    {
                        DistributedLock item = queue.Dequeue();
                        item.Dispose();
                    }

                    if (currentLock == null)
                    {
                        // the handles are released here only when there is no current lock.
                        if (lockRequestHandle != null)
                        {
                            lockRequestHandle.Dispose();
                            lockRequestHandle = null;
                        }

                        if (lockHandle != null)
                        {
                            lockHandle.Dispose();
                            lockHandle = null;
                        }
                    }

                    OnDisposed();
                }
            }
        }
        else
        {
            // clean up any resources owned by the object unconditionally

            if (lockRequestHandle != null)
            {
                lockRequestHandle.Dispose();
                lockRequestHandle = null;
            }

            if (lockHandle != null)
            {
                lockHandle.Dispose();
                lockHandle = null;
            }
        }
    }

    private void OnDisposed()
    {
        // Copied to a local so an unsubscribe between the null check and the call cannot cause a
        // null invocation.
        var handler = Disposed;
        if (handler != null)
            handler(this, new EventArgs());
    }

    private void OnLockRequestDisposed(object sender, EventArgs e)
    {
        DistributedLock lockRequest = (DistributedLock)sender;

        // Unsubscribing first means a repeated Disposed from the same request is not handled
        // twice.
        lockRequest.Disposed -= new EventHandler(OnLockRequestDisposed);
        // Now the lock is completely free and we can go on to the next item.

        lock (syncRoot)
        {
            // make sure that we weren't finished with this request already.
            if (currentLock == null || currentLock != lockRequest)
                return;

            // Cleared before TryGetTurn so the next queued request can be promoted.
            currentLock = null;

            if (!disposed)
            {
                // When another party has a pending provider request, the handle is given up and
                // GetLock is held off for 48 ms. Released at time t, the next attempt comes no
                // earlier than t+48 ms, about three polls.
                if (lockHandle != null && lockRequest._dO.CheckLockRequest(lockName))
                {
                    nextAttemptTime = DateTimeOffset.Now.AddMilliseconds(RetryDelay);
                    lockHandle.Dispose();
                    lockHandle = null;
                }

                // With a null request this never returns true. It only promotes the next request,
                // or releases handles when idle.
                TryGetTurn(null);
            }
            else
            {
                if (lockRequestHandle != null)
                {
                    lockRequestHandle.Dispose();
                    lockRequestHandle = null;
                }

                if (lockHandle != null)
                {
                    lockHandle.Dispose();
                    lockHandle = null;
                }
            }
        }
    }
}
