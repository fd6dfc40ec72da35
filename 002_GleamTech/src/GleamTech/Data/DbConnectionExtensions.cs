/*
 * Opens a connection and, if that fails on Windows, retries once outside any impersonation. Other
 * platforms rethrow the failure straight away.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace GleamTech.Data
{
    /// <summary>
    /// connection extension
    /// </summary>
    public static class DbConnectionExtensions
    {
        /// <summary>
        /// open connection without impersonation
        /// </summary>
        public static void OpenSafe(this DbConnection connection)
        {
            try
            {
                connection.Open();
            }
            catch (Exception)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    try
                    {
                        // InvalidHandle makes RunImpersonated run the delegate as the process
                        // identity instead of the impersonated user.
                        WindowsIdentity.RunImpersonated(SafeAccessTokenHandle.InvalidHandle, () =>
                        {
                            connection.Open();
                        });
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Rethrows the first Open failure, not the retry's, which is swallowed above.
                throw;
            }
        }
    }
}
