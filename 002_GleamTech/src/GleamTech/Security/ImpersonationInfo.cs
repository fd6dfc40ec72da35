using System;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;

namespace GleamTech.Security
{
    /// <summary>
    /// Whom to impersonate: the user authenticated by the web server (or the UPN in their claims),
    /// or an account logged on with a credential.
    /// </summary>
    public class ImpersonationInfo
    {
        public ImpersonationInfo(AuthenticatedUser authenticatedUser)
        {
            AuthenticatedUser = authenticatedUser;
        }

        public ImpersonationInfo(LogonCredential logonCredential, LogonType logonType)
        {
            LogonCredential = logonCredential;
            LogonType = logonType;
        }

        public AuthenticatedUser? AuthenticatedUser { get; }

        public LogonCredential LogonCredential { get; }

        public LogonType LogonType { get; }

        /// <summary>
        /// The name of the identity the application runs as.
        /// </summary>
        public static string GetApplicationPoolIdentityName()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return identity.Name;
        }

        /// <summary>
        /// The name of the Windows user the web server authenticated for the request, or null.
        /// </summary>
        public static string GetAuthenticatedWindowsIdentityName()
        {
            return (HttpContext.Current?.User?.Identity as WindowsIdentity)?.Name;
        }

        /// <summary>
        /// The name of the claims user authenticated for the request, or null.
        /// </summary>
        public static string GetAuthenticatedClaimsIdentityName()
        {
            var identity = HttpContext.Current?.User?.Identity as ClaimsIdentity;
            return identity != null && identity.IsAuthenticated ? identity.Name : null;
        }

        public ImpersonationContext Impersonate()
        {
            if (AuthenticatedUser == null)
                return new ImpersonationContext(LogonCredential.Logon(LogonType));

            var user = HttpContext.Current?.User ?? throw new InvalidOperationException("There is no authenticated user to impersonate.");

            if (AuthenticatedUser == Security.AuthenticatedUser.WebServer)
            {
                var windowsIdentity = user.Identity as WindowsIdentity ?? throw new InvalidOperationException("The authenticated user is not a Windows user.");
                return new ImpersonationContext(windowsIdentity.GetDuplicatedAccessToken());
            }

            var upn = (user as ClaimsPrincipal)?.FindFirst(ClaimTypes.Upn)?.Value ?? throw new InvalidOperationException("The authenticated user has no UPN claim.");
            return new ImpersonationContext(new WindowsIdentity(upn).AccessToken);
        }
    }
}
