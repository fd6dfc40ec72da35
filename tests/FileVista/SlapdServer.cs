using System;
using System.Diagnostics;
using System.IO;
using Tests.Web;

namespace Tests.FileVista
{
    /// <summary>
    /// Debian's slapd (OpenLDAP) on a free loopback port, with its own configuration and database in a
    /// temporary folder: the suffix dc=example,dc=test, the administrator AdminDn/AdminPassword, and the
    /// users of ou=people given as LDIF, of objectClass user (Active Directory's account names
    /// sAMAccountName and userPrincipalName on top of inetOrgPerson). Stopped when disposed.
    /// </summary>
    public class SlapdServer : IDisposable
    {
        public const string AdminDn = "cn=admin,dc=example,dc=test";
        public const string AdminPassword = "secret";
        public const string People = "ou=people,dc=example,dc=test";

        private const string Schema = @"
attributetype ( 1.2.840.113556.1.4.221 NAME 'sAMAccountName' EQUALITY caseIgnoreMatch SUBSTR caseIgnoreSubstringsMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
attributetype ( 1.2.840.113556.1.4.656 NAME 'userPrincipalName' EQUALITY caseIgnoreMatch SUBSTR caseIgnoreSubstringsMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
objectclass ( 1.2.840.113556.1.5.9 NAME 'user' SUP inetOrgPerson STRUCTURAL MAY ( sAMAccountName $ userPrincipalName ) )
";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "slapd-" + Guid.NewGuid().ToString("N"));
        private readonly Process _slapd;

        public SlapdServer(string usersLdif)
        {
            Directory.CreateDirectory(Path.Combine(_folder, "db"));
            File.WriteAllText(Path.Combine(_folder, "ad.schema"), Schema);
            var config = Path.Combine(_folder, "slapd.conf");
            File.WriteAllText(config, string.Join("\n",
                "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema", "include /etc/ldap/schema/inetorgperson.schema",
                "include " + Path.Combine(_folder, "ad.schema"), "pidfile " + Path.Combine(_folder, "slapd.pid"),
                "modulepath /usr/lib/ldap", "moduleload back_mdb", "database mdb", "suffix \"dc=example,dc=test\"",
                "rootdn \"" + AdminDn + "\"", "rootpw " + AdminPassword, "directory " + Path.Combine(_folder, "db"), ""));
            File.WriteAllText(Path.Combine(_folder, "users.ldif"),
                "dn: dc=example,dc=test\nobjectClass: dcObject\nobjectClass: organization\no: example\ndc: example\n\n" +
                "dn: " + People + "\nobjectClass: organizationalUnit\nou: people\n\n" + usersLdif);

            using (var slapadd = Process.Start(new ProcessStartInfo("/usr/sbin/slapadd", "-f " + config + " -l " + Path.Combine(_folder, "users.ldif"))
                   { UseShellExecute = false, RedirectStandardError = true }))
            {
                var error = slapadd.StandardError.ReadToEnd();
                slapadd.WaitForExit();
                if (slapadd.ExitCode != 0)
                    throw new InvalidOperationException("slapadd failed (is slapd installed? run scripts/setup.sh): " + error);
            }

            Port = HostFixture.FreePort();

            _slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", "-f " + config + " -h ldap://127.0.0.1:" + Port + "/ -d 0")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            _slapd.OutputDataReceived += (s, e) => { };
            _slapd.ErrorDataReceived += (s, e) => { };
            _slapd.BeginOutputReadLine();
            _slapd.BeginErrorReadLine();

            HostFixture.WaitForListener(_slapd, Port, 100);
        }

        public int Port { get; }

        public void Dispose()
        {
            if (!_slapd.HasExited)
            {
                _slapd.Kill();
                _slapd.WaitForExit(10000);
            }
            Directory.Delete(_folder, true);
        }
    }
}
