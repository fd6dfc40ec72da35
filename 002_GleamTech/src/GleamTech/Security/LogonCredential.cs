using System.ComponentModel;
using System.Runtime.InteropServices;
using GleamTech.Interop;
using Microsoft.Win32.SafeHandles;

namespace GleamTech.Security
{
    /// <summary>
    /// A Windows account's user name (<c>user</c>, <c>DOMAIN\user</c> or <c>user@domain</c>) and password.
    /// </summary>
    public class LogonCredential
    {
        public LogonCredential(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public string Password { get; }

        /// <summary>
        /// Logs the account on and returns its access token; throws when Windows refuses the logon.
        /// </summary>
        public SafeAccessTokenHandle Logon(LogonType logonType)
        {
            string user = UserName, domain = null;
            var slashIndex = user.IndexOf('\\');
            if (slashIndex > -1)
            {
                domain = user.Substring(0, slashIndex);
                user = user.Substring(slashIndex + 1);
            }

            // NewCredentials is honoured only by the WinNT50 logon provider.
            var logonProvider = logonType == LogonType.NewCredentials ? LogonProvider.WinNt50 : LogonProvider.Default;

            if (!NativeMethods.LogonUser(user, domain, Password, (int)logonType, (int)logonProvider, out var token))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return token;
        }

        /// <summary>
        /// Ends a logon made by <see cref="Logon"/>: its access token is closed.
        /// </summary>
        public void Logoff(SafeAccessTokenHandle token)
        {
            token.Dispose();
        }
    }
}
