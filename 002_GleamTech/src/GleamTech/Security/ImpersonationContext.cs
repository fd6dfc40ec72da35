/*
 * Impersonates a Windows access token for the lifetime of an instance, and lets every live
 * instance be temporarily reverted and reapplied. The impersonated token is also kept in a static
 * AsyncLocal. Its change callback re-impersonates the flowing token, or reverts to self, whenever
 * the execution context moves to another thread. Each instance remembers the impersonation that
 * was active before it, so Undo can restore it. A shared dictionary gives each live instance a
 * rising index, so UndoAll reverts the newest instance first and RedoAll reapplies the oldest
 * first.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using GleamTech.Diagnostics;

namespace GleamTech.Security
{
    public sealed class ImpersonationContext : IDisposable
    {
        private static readonly AsyncLocal<SafeAccessTokenHandle> _currentImpersonatedToken = 
            new AsyncLocal<SafeAccessTokenHandle>(CurrentImpersonatedTokenChanged);

        private static readonly ConcurrentDictionary<ImpersonationContext, int> _activeImpersonationAsyncLocalsIndex =
            new ConcurrentDictionary<ImpersonationContext, int>();
        
        private readonly SafeAccessTokenHandle _impersonatedToken;
        private SafeAccessTokenHandle _currentImpersonationToken;

        private bool _isDisposed;
        
        private static int _nextImpersonationAsyncLocalIndex;
        
        public ImpersonationContext(SafeAccessTokenHandle accessToken)
        {
            _impersonatedToken = accessToken;

            DoImpersonate(accessToken);

            // The index wraps to 0 instead of overflowing. After a wrap, newer instances sort
            // before older ones in UndoAll and RedoAll.
            if (_nextImpersonationAsyncLocalIndex == int.MaxValue)
                _nextImpersonationAsyncLocalIndex = 0;
            var impersonationAsyncLocalIndex = _nextImpersonationAsyncLocalIndex++;
            _activeImpersonationAsyncLocalsIndex.TryAdd(this, impersonationAsyncLocalIndex);
        }

        public void Undo()
        {
            if (_isDisposed)
                return;

            // Restores the earlier impersonation, or the process identity when there was none. A
            // duplicate of that token is then stored so that threads picking up this context
            // impersonate the same user.
            UndoImpersonate(_currentImpersonationToken);
            _currentImpersonatedToken.Value = _currentImpersonationToken == null
                ? null
                : WindowsIdentityHelper.DuplicateAccessToken(_currentImpersonationToken);
        }

        public void Redo()
        {
            if (_isDisposed)
                return;

            DoImpersonate(_impersonatedToken);
        }

        public static void UndoAll()
        {
            // Descending index order unwinds nested impersonations from the innermost outward.
            foreach (var kvp in _activeImpersonationAsyncLocalsIndex.OrderByDescending(kvp => kvp.Value))
            {
                kvp.Key.Undo();
            }
        }

        public static void RedoAll()
        {
            foreach (var kvp in _activeImpersonationAsyncLocalsIndex.OrderBy(kvp => kvp.Value))
            {
                kvp.Key.Redo();
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // The instance is removed first, so UndoAll and RedoAll no longer reach it once it is
            // disposed.
            _activeImpersonationAsyncLocalsIndex.TryRemove(this, out _);
            Undo();
            _impersonatedToken.Dispose();
            _currentImpersonationToken?.Dispose();
            _isDisposed = true;
        }

        private void DoImpersonate(SafeAccessTokenHandle token)
        {
            // Works on a duplicate, so the instance's own handle stays separate from the token
            // stored in the AsyncLocal.
            token = WindowsIdentityHelper.DuplicateAccessToken(token);
            var processIdentity = WindowsIdentity.GetCurrent();
            // Records the thread's current impersonation token only if the thread is already
            // impersonating. Otherwise Undo reverts to self.
            if (processIdentity.ImpersonationLevel == TokenImpersonationLevel.Impersonation ||
                processIdentity.ImpersonationLevel == TokenImpersonationLevel.Delegation)
            {
                _currentImpersonationToken = processIdentity.AccessToken;
            }
            else
            {
                _currentImpersonationToken = null;
                processIdentity.Dispose();
            }

            WindowsIdentityHelper.RevertToSelf();
            _currentImpersonatedToken.Value = null;
            // An invalid or closed duplicate leaves the thread reverted to self, but it is still
            // stored.
            if (!token.IsInvalid && !token.IsClosed)
                WindowsIdentityHelper.ImpersonateLoggedOnUser(token);
            _currentImpersonatedToken.Value = token;
        }

        private static void UndoImpersonate(SafeAccessTokenHandle token)
        {
            WindowsIdentityHelper.RevertToSelf();
            if (token != null && !token.IsInvalid && !token.IsClosed)
                WindowsIdentityHelper.ImpersonateLoggedOnUser(token);
        }

        private static void CurrentImpersonatedTokenChanged(AsyncLocalValueChangedArgs<SafeAccessTokenHandle> args)
        {
            // Direct assignments also raise this callback. Only thread-context switches reapply
            // the token here.
            if (!args.ThreadContextChanged)
                return;
            
            try
            {
                UndoImpersonate(args.CurrentValue);
            }
            catch (Exception exception)
            {
                // Failures are traced as warnings and not rethrown.
                GleamTechTraceSource.Current.TraceEventSafe(TraceEventType.Warning, 
                    $"{nameof(ImpersonationContext)} -> Exception in AsyncLocal<T> notification callback " +
                    $"{nameof(CurrentImpersonatedTokenChanged)}." + $"\nError:\n{exception}");
            }
        }
    }
}
