// Stand-in (stubs/AccountManagement) for System.DirectoryServices.AccountManagement's PrincipalContext: the
// store whose user accounts a PrincipalSearcher lists.
// - Machine: this machine's local accounts, read from /etc/passwd: the account name, and the full name from
//   the first part of the comment (GECOS) field. Local accounts have no UPN, e-mail or description. Only this
//   machine can be read: another machine's name (other than "localhost" or ".") cannot be reached.
// - Domain and ApplicationDirectory: the LDAP server "host[:port]" given as name (port 389 when none is
//   given), searched through Mono's System.DirectoryServices for entries of objectClass user under container
//   (none: the server's default naming context, read from its root entry), binding (simple bind) with
//   userName/password, anonymously without a userName. sAMAccountName, userPrincipalName, displayName, mail
//   and description give the account's names, e-mail address and description.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext : IDisposable
    {
        private static readonly string[] LdapAttributes = { "sAMAccountName", "userPrincipalName", "displayName", "mail", "description" };

        private readonly ContextType _contextType;
        private readonly string _name;
        private readonly string _container;
        private readonly string _userName;
        private readonly string _password;

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            if (contextType != ContextType.Machine && string.IsNullOrEmpty(name))
                throw new ArgumentException("The LDAP server (host[:port]) must be given as the context's name.", nameof(name));

            _contextType = contextType;
            _name = name;
            _container = container;
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// The user accounts whose account name and UPN match the given patterns (null: any; "*" stands for any
        /// characters, letters match in either case).
        /// </summary>
        internal List<UserPrincipal> FindUsers(string samAccountName, string userPrincipalName)
        {
            return _contextType == ContextType.Machine
                ? FindMachineUsers(samAccountName, userPrincipalName)
                : FindLdapUsers(samAccountName, userPrincipalName);
        }

        private List<UserPrincipal> FindMachineUsers(string samAccountName, string userPrincipalName)
        {
            if (_name != null && _name != "." && !_name.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                && !_name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The machine '" + _name + "' cannot be reached: only this machine's accounts can be listed.");

            var pattern = samAccountName == null ? null
                : new Regex("^" + string.Join(".*", samAccountName.Split('*').Select(Regex.Escape)) + "$", RegexOptions.IgnoreCase);

            var result = new List<UserPrincipal>();
            if (userPrincipalName != null)
                return result;

            foreach (var line in File.ReadAllLines("/etc/passwd"))
            {
                var fields = line.Split(':');
                if (fields.Length < 5 || fields[0].Length == 0 || (pattern != null && !pattern.IsMatch(fields[0])))
                    continue;

                var fullName = fields[4].Split(',')[0];
                result.Add(new UserPrincipal(this)
                {
                    SamAccountName = fields[0],
                    DisplayName = fullName.Length == 0 ? null : fullName
                });
            }

            return result;
        }

        private List<UserPrincipal> FindLdapUsers(string samAccountName, string userPrincipalName)
        {
            var filter = "(&(objectClass=user)"
                + (samAccountName == null ? "" : "(sAMAccountName=" + EscapeFilterValue(samAccountName) + ")")
                + (userPrincipalName == null ? "" : "(userPrincipalName=" + EscapeFilterValue(userPrincipalName) + ")")
                + ")";

            var result = new List<UserPrincipal>();
            using (var entry = new DirectoryEntry("LDAP://" + _name + "/" + (_container ?? GetDefaultNamingContext()), _userName, _password, AuthenticationTypes.None))
            using (var searcher = new DirectorySearcher(entry, filter, LdapAttributes, SearchScope.Subtree))
            {
                foreach (SearchResult searchResult in searcher.FindAll())
                {
                    result.Add(new UserPrincipal(this)
                    {
                        SamAccountName = GetValue(searchResult, "sAMAccountName"),
                        UserPrincipalName = GetValue(searchResult, "userPrincipalName"),
                        DisplayName = GetValue(searchResult, "displayName"),
                        EmailAddress = GetValue(searchResult, "mail"),
                        Description = GetValue(searchResult, "description")
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// The server's defaultNamingContext (Active Directory), else its first namingContexts value.
        /// </summary>
        private string GetDefaultNamingContext()
        {
            using (var rootEntry = new DirectoryEntry("LDAP://" + _name, _userName, _password, AuthenticationTypes.None))
            using (var searcher = new DirectorySearcher(rootEntry, "(objectClass=*)", new[] { "defaultNamingContext", "namingContexts" }, SearchScope.Base))
            {
                var root = searcher.FindOne();
                var namingContext = root == null ? null : GetValue(root, "defaultNamingContext") ?? GetValue(root, "namingContexts");
                return namingContext ?? throw new InvalidOperationException("The LDAP server '" + _name + "' names no naming context: give a container.");
            }
        }

        private static string GetValue(SearchResult searchResult, string attribute)
        {
            var values = searchResult.Properties[attribute];
            return values == null || values.Count == 0 ? null : values[0].ToString();
        }

        /// <summary>
        /// Escapes a value for an LDAP filter (RFC 4515), keeping "*" as the wildcard.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value.Replace("\\", "\\5c").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        public void Dispose()
        {
        }
    }
}
