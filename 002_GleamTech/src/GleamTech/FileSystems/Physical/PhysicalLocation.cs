/*
 * Represents a folder on a local or network disk, with optional credentials for reaching it, and
 * lazily builds the impersonation info used to access it. Each credential setter marks the cached
 * info stale, and the ImpersonationInfo getter rebuilds it on its next read. It uses an
 * authenticated user first, then a user name with password, and otherwise null. Without an
 * explicit logon type, paths that IsUnc judges remote get NewCredentials and others get LogonUser.
 */
using System;
using GleamTech.Providers;
using GleamTech.IO;
using GleamTech.FileSystems;
using GleamTech.Security;
using System.Net;
using System.IO;
using System.Linq;

namespace GleamTech.FileSystems.Physical
{
    public class PhysicalLocation : Location
    {
        private AuthenticatedUser? _authenticatedUser;
        private string _userName;
        private string _password;
        private LogonType? _logonType;
        /// <summary>
        /// Starts false, so until some setter runs the getter returns the initial null cache
        /// without rebuilding.
        /// </summary>
        private bool _impersonationInfoDirty;
        private ImpersonationInfo _impersonationInfo;

        public AuthenticatedUser? AuthenticatedUser
        {
            get
            {
                return _authenticatedUser;
            }
            set
            {
                _authenticatedUser = value;
                _impersonationInfoDirty = true;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                _impersonationInfoDirty = true;
            }
        }

        [ProviderProperty(IsSecured = true)]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                _impersonationInfoDirty = true;
            }
        }

        public LogonType? LogonType
        {
            get
            {
                return _logonType;
            }
            set
            {
                _logonType = value;
                _impersonationInfoDirty = true;
            }
        }

        [ProviderProperty(IsExcluded = true)]
        public ImpersonationInfo ImpersonationInfo
        {
            get
            {
                if (!_impersonationInfoDirty)
                    return _impersonationInfo;

                // Only the user name is checked, so a null password still produces a credential.
                if (_authenticatedUser != null)
                {
                    _impersonationInfo = new ImpersonationInfo(_authenticatedUser.Value);
                }
                else if (_userName != null)
                {
                    _impersonationInfo = new ImpersonationInfo(
                        new LogonCredential(_userName, _password),
                        _logonType ?? (IsUnc(Path) ? GleamTech.Security.LogonType.NewCredentials : GleamTech.Security.LogonType.LogonUser)
                    );
                }
                else
                {
                    _impersonationInfo = null;
                }

                // Later reads reuse this same instance until another setter marks it stale.
                _impersonationInfoDirty = false;

                return _impersonationInfo;
            }
        }

        protected override FileSystem DoCreateFileSystem(string displayPath)
        {
            return new PhysicalFileSystem(this, displayPath);
        }

        /// <summary>
        /// Treats a path as remote when it is a \\ path to another host or sits on a mapped network
        /// drive.
        /// </summary>
        static bool IsUnc(string path)
        {
            var parsedPath = new BackSlashPath(path);

            if (parsedPath.Root == @"\\")
            {
                // In a path such as \\server\share, this first segment is taken as the host name.
                var server = parsedPath[0];

                return (!server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) &&
                    !server.Equals("localhost", StringComparison.OrdinalIgnoreCase) &&
                    !server.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) &&
                    !Dns.GetHostAddresses(Environment.MachineName).Any(ip => ip.ToString().Equals(server))
                );
            }
            else
            {
                // For a drive-letter root, a DriveInfo that cannot be built for it yields false
                // rather than an exception.
                try
                {
                    return (new DriveInfo(parsedPath.Root).DriveType == DriveType.Network);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
