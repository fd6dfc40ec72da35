namespace GleamTech.Security
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Security;
    using System.Security.Principal;
    using GleamTech.Interop;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Provides helper methods for using windows identities.
    /// </summary>
    public static class WindowsIdentityHelper
    {
        /// <summary>
        /// Runs the given action using the given windows identity impersonated.
        /// </summary>
        /// <param name="accessToken">Access token to use for impersonation.</param>
        /// <param name="action">Action to run.</param>
        public static void RunImpersonated(SafeAccessTokenHandle accessToken, Action action)
        {
            // The raw handle is not reference-counted, so accessToken must stay open until action
            // returns. Impersonation ends even if action throws.
            using (WindowsIdentity.Impersonate(accessToken.DangerousGetHandle()))
            {
                action();
            }
        }

        /// <summary>
        /// Runs the given function using the given windows identity impersonated.
        /// </summary>
        /// <param name="accessToken">Access token to use for impersonation.</param>
        /// <param name="function">Function to run.</param>
        /// <returns>Return value of the function.</returns>
        public static T RunImpersonated<T>(SafeAccessTokenHandle accessToken, Func<T> function)
        {
            // accessToken must stay open until function returns. Impersonation ends even if
            // function throws.
            using (WindowsIdentity.Impersonate(accessToken.DangerousGetHandle()))
            {
                return function();
            }
        }

        /// <summary>
        /// Returns access token of the windows identity.
        /// </summary>
        /// <param name="windowsIdentity">The current windows identity.</param>
        /// <returns>Access token of the windows identity.</returns>
        public static SafeAccessTokenHandle GetAccessToken(this WindowsIdentity windowsIdentity)
        {
            #pragma warning disable 618
            //pragma warning disable necessary when targetting .NET 4.0 and building with .NET 4.5
            return windowsIdentity.GetDuplicatedAccessToken();
            #pragma warning restore 618
        }

        /// <summary>
        /// Returns a memory safe duplicated copy of the access token of the windows identity.
        /// </summary>
        /// <param name="windowsIdentity">The current windows identity.</param>
        /// <returns>Duplicated access token of the windows identity.</returns>
        public static SafeAccessTokenHandle GetDuplicatedAccessToken(this WindowsIdentity windowsIdentity)
        {
            #pragma warning disable 618
            //pragma warning disable necessary when targetting .NET 4.0 and building with .NET 4.5
            IntPtr accessToken = windowsIdentity.Token;
            #pragma warning restore 618
            // The duplicate is owned by the returned handle and closed when that handle is
            // disposed, independent of windowsIdentity.
            IntPtr currentProcess = NativeMethods.GetCurrentProcess();
            IntPtr duplicatedHandle;
            if (!NativeMethods.DuplicateHandle(currentProcess, accessToken, currentProcess, out duplicatedHandle, 0, true, 2))
                throw new SecurityException(new Win32Exception().Message);

            return new SafeAccessTokenHandle(duplicatedHandle);
        }

        /// <summary>
        /// Returns a memory safe duplicated copy of the access token.
        /// </summary>
        /// <param name="accessToken">The access token to duplicate.</param>
        /// <returns>Duplicated access token.</returns>
        public static SafeAccessTokenHandle DuplicateAccessToken(SafeAccessTokenHandle accessToken)
        {
            IntPtr currentProcess = NativeMethods.GetCurrentProcess();
            IntPtr duplicatedHandle;
            // The caller still owns accessToken. The returned handle must be disposed separately.
            if (!NativeMethods.DuplicateHandle(currentProcess, accessToken.DangerousGetHandle(), currentProcess, out duplicatedHandle, 0, true, 2))
                throw new SecurityException(new Win32Exception().Message);

            return new SafeAccessTokenHandle(duplicatedHandle);
        }

        /// <summary>
        /// Ends the impersonation of the current thread.
        /// </summary>
        public static void RevertToSelf()
        {
            // Throws rather than continuing under an unknown identity.
            if (!NativeMethods.RevertToSelf())
                throw new SecurityException(new Win32Exception().Message);
        }

        /// <summary>
        /// Makes the current thread impersonate the user of the access token.
        /// </summary>
        /// <param name="accessToken">Access token to use for impersonation.</param>
        public static void ImpersonateLoggedOnUser(SafeAccessTokenHandle accessToken)
        {
            if (!NativeMethods.ImpersonateLoggedOnUser(accessToken))
                throw new SecurityException(new Win32Exception().Message);
        }

        /// <summary>
        /// Returns name of the windows identity with impersonation level if it's not anonymous.
        /// </summary>
        /// <param name="windowsIdentity">The current windows identity.</param>
        /// <returns>Name of the windows identity with impersonation level if it's not anonymous.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
        public static string GetNameWithImpersonationLevel(this WindowsIdentity windowsIdentity)
        {
            // For example, the result is "user (Impersonation)" when the level is set, and just
            // the name when the level is None.
            return (windowsIdentity.ImpersonationLevel == TokenImpersonationLevel.None ? windowsIdentity.Name : string.Format("{0} ({1})", windowsIdentity.Name, windowsIdentity.ImpersonationLevel));
        }
    }
}
