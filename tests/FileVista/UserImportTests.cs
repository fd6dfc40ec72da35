/*
 * Runs end-to-end tests of the site's user import against a real local system account and a real
 * LDAP directory. UserImportFixture builds everything once for the test class: it creates a
 * throwaway account with useradd and chpasswd, starts an LDAP server seeded with two users, starts
 * a configured site and signs in an administrator client, and Dispose tears these down in reverse
 * order. The tests list principals through GetUserPrincipals, send them back through Import or
 * ImportAccepted, and then read the stored rows straight from the site's database file with
 * QueryDatabase. All tests share one fixture instance, so rows imported by one test stay in the
 * database for the others.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.FileVista
{
    /// <summary>
    /// A configured FileVista site (trial licence, the administrator only), an administrator signed in,
    /// a local account made for the tests (useradd) and an LDAP server (slapd) with two users.
    /// </summary>
    public class UserImportFixture : IDisposable
    {
        public UserImportFixture()
        {
            // A random six-digit suffix (Next's upper bound is exclusive, so 100000 to 999999)
            // keeps the name from clashing with existing accounts; the name is always 11
            // characters, e.g. fvimp482913, which the underscore sign-in check relies on.
            AccountName = "fvimp" + new Random().Next(100000, 999999);
            // -M skips the home directory and -N the per-user group; the machine-context test
            // expects this comment field "Import Tester,Room 1" to come back as just "Import
            // Tester", the part before the comma.
            RunAsRoot("useradd", "-M -N -c \"Import Tester,Room 1\" " + AccountName);
            // chpasswd reads "name:password" lines from standard input, so the arguments are empty
            // and the pair goes in as input.
            RunAsRoot("chpasswd", "", AccountName + ":" + AccountPassword);
            // Two LDIF entries separated by a blank line, both under SlapdServer.People; only John
            // Doe carries a description, which the LDAP test expects back as "Sales".
            Ldap = new SlapdServer(
                "dn: cn=John Doe," + SlapdServer.People + "\nobjectClass: user\ncn: John Doe\nsn: Doe\nsAMAccountName: jdoe\n" +
                "userPrincipalName: jdoe@example.test\ndisplayName: John Doe\nmail: jdoe@example.test\ndescription: Sales\n\n" +
                "dn: cn=Jane Roe," + SlapdServer.People + "\nobjectClass: user\ncn: Jane Roe\nsn: Roe\nsAMAccountName: jroe\n" +
                "userPrincipalName: jroe@example.test\ndisplayName: Jane Roe\nmail: jroe@example.test\n");
            Site = new ConfiguredVistaDbSite();
            // The wizard's config file is reloaded 200 ms after it is written (cleared, then read): let that pass.
            Thread.Sleep(1000);
            Admin = Site.NewClient();
            FileVistaSite.Login(Admin, "admin", FileVistaSite.AdministratorPassword);
        }

        public string AccountName { get; }

        /// <summary>
        /// Set by chpasswd during setup and used by the sign-in test against the imported account.
        /// </summary>
        public const string AccountPassword = "Import-Pa55";

        public SlapdServer Ldap { get; }

        public ConfiguredVistaDbSite Site { get; }

        public HttpClient Admin { get; }

        /// <summary>
        /// The LDAP administrator's bind DN and password are sent for every context type, Machine
        /// included. A non-200 reply fails the test with the body as message; otherwise the body is
        /// parsed as the JSON array of principals.
        /// </summary>
        public JArray GetUserPrincipals(string contextType, string name, string container = null, bool useUpn = false, string nameStartsWith = null)
        {
            var reply = FileVistaSite.Action(Admin, "GetUserPrincipals", new JObject
            {
                ["contextType"] = contextType, ["name"] = name, ["container"] = container, ["user"] = SlapdServer.AdminDn,
                ["password"] = SlapdServer.AdminPassword, ["useUpn"] = useUpn, ["nameStartsWith"] = nameStartsWith
            }.ToString());
            Assert.True(reply.Status == HttpStatusCode.OK, reply.Body);
            return JArray.Parse(reply.Body);
        }

        /// <summary>
        /// Returns the raw status and body without asserting, so a test can inspect a refused
        /// batch; each token becomes one element of the users array.
        /// </summary>
        public (HttpStatusCode Status, string Body) Import(params JToken[] users)
        {
            return FileVistaSite.Action(Admin, "ImportUserPrincipals", new JObject { ["users"] = new JArray(users) }.ToString());
        }

        /// <summary>
        /// For batches that must be accepted as a whole; individual users may still fail, which
        /// shows in each element's importSuccess and importMessage.
        /// </summary>
        public JArray ImportAccepted(params JToken[] users)
        {
            var reply = Import(users);
            Assert.True(reply.Status == HttpStatusCode.OK, reply.Body);
            return JArray.Parse(reply.Body);
        }

        /// <summary>
        /// The first value of the query on the site's database (the VistaDB stand-in's file).
        /// </summary>
        public object QueryDatabase(string sql, string name = null)
        {
            var factory = DbProviderFactories.GetFactory("System.Data.VistaDB");
            using (var connection = factory.CreateConnection())
            {
                // Opens its own connection to the site's database file in Site.AppDataFolder, next
                // to the site's own.
                connection.ConnectionString = "Data Source=" + Path.Combine(Site.AppDataFolder, "FileVista.vdb6");
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // The @Name parameter is added to every command, even SQL that does not use it
                    // such as COUNT(*); a null name is sent as DBNull.Value.
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@Name";
                    parameter.Value = (object)name ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                    // ExecuteScalar gives the first column of the first row, or null when no row
                    // matches.
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Runs the command directly when the test process is root, otherwise as "sudo fileName
        /// arguments". Input, when given, is written as one line and stdin is closed so the command
        /// sees end of input; any nonzero exit code throws with the command line in the message.
        /// </summary>
        private static void RunAsRoot(string fileName, string arguments, string input = null)
        {
            var asRoot = Environment.UserName == "root";
            using (var process = Process.Start(new ProcessStartInfo(asRoot ? fileName : "sudo", asRoot ? arguments : fileName + " " + arguments) { UseShellExecute = false, RedirectStandardInput = input != null }))
            {
                if (input != null)
                {
                    process.StandardInput.WriteLine(input);
                    process.StandardInput.Close();
                }
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(fileName + " " + arguments + " failed with exit code " + process.ExitCode);
            }
        }

        /// <summary>
        /// Releases in reverse order of creation; userdel has no -r because useradd -M made no home
        /// directory.
        /// </summary>
        public void Dispose()
        {
            Admin.Dispose();
            ((IDisposable)Site).Dispose();
            Ldap.Dispose();
            RunAsRoot("userdel", AccountName);
        }
    }

    /// <summary>
    /// Runs alone, after the other tests: its site, slapd and useradd load the machine that the other
    /// FileVista tests time their configuration reloads on.
    /// </summary>
    [CollectionDefinition(nameof(UserImportTests), DisableParallelization = true)]
    public class UserImportCollection
    {
    }

    /// <summary>
    /// IClassFixture makes xUnit create one UserImportFixture for all tests of this class and
    /// dispose it after the last one.
    /// </summary>
    [Collection(nameof(UserImportTests))]
    public class UserImportTests : IClassFixture<UserImportFixture>
    {
        private readonly UserImportFixture _fixture;

        public UserImportTests(UserImportFixture fixture)
        {
            _fixture = fixture;
        }

        private string LdapServer => "127.0.0.1:" + _fixture.Ldap.Port;

        [Fact]
        public void Dialog_HostsTheImporterComponent_AndServesItsScripts()
        {
            // The dialog page embeds the importer component with the machine name in its JSON
            // options.
            var page = _fixture.Admin.GetStringAsync("UserImportDialog.aspx").Result;
            Assert.Contains("Ext.create(\"GleamTech.FileVista.UserImporter\"", page);
            Assert.Contains("\"machineName\":\"" + Environment.MachineName + "\"", page);

            // The bundle's src attribute is HTML-encoded in the page, so it is decoded before it
            // is requested.
            var bundleUrl = Regex.Match(page, "src=\"([^\"]*userimport-combined\\.js[^\"]*)\"").Groups[1].Value;
            var bundle = _fixture.Admin.GetStringAsync(WebUtility.HtmlDecode(bundleUrl)).Result;
            Assert.Contains("GleamTech.MessageBox = {", bundle);
            Assert.Contains("GleamTech.FileVista.UserImporter = function", bundle);
        }

        [Fact]
        public void MachineContext_ListsTheLocalAccountWithItsFullName_AndImportsItAsAMachineUser()
        {
            // nameStartsWith narrows the listing to the fixture's random account, so other machine
            // accounts cannot break Assert.Single.
            var found = _fixture.GetUserPrincipals("Machine", Environment.MachineName, nameStartsWith: _fixture.AccountName);

            var user = Assert.Single(found);
            Assert.Equal(Environment.MachineName + "\\" + _fixture.AccountName, (string)user["userName"]);
            Assert.Equal("Import Tester", (string)user["fullName"]);

            // Imports the principal exactly as listed; the test expects the stored row to have
            // Type 3 and the full name from the listing.
            var imported = _fixture.ImportAccepted(user).Single();
            Assert.Equal("Import successful.", (string)imported["importMessage"]);
            Assert.Equal(3L, Convert.ToInt64(_fixture.QueryDatabase("SELECT [Type] FROM [User] WHERE [Name] = @Name", (string)user["userName"])));
            Assert.Equal("Import Tester", _fixture.QueryDatabase("SELECT [FullName] FROM [User] WHERE [Name] = @Name", (string)user["userName"]));
        }

        [Fact]
        public void ImportedLocalAccount_SignsInWithItsPassword_AndIsRefusedAWrongOne()
        {
            // The machine context test may have imported the account already.
            var name = Environment.MachineName + "\\" + _fixture.AccountName;
            // The reply is ignored: a first import succeeds and a repeat reports that the user
            // already exists, and either way the account is present.
            _fixture.Import(new JObject { ["userName"] = name, ["type"] = 3 });

            using (var client = _fixture.Site.NewClient())
            {
                Assert.Contains("Logon failure", FileVistaSite.Login(client, name, "wrong").Body);
                // A successful sign-in answers with the body "true"; the page at ./ then shows the
                // signed-in name.
                Assert.Equal("true", FileVistaSite.Login(client, name, UserImportFixture.AccountPassword).Body);
                Assert.Contains(name, client.GetStringAsync("./").Result);
            }

            // By its short name too; a _ typed in a name stands for itself, not for any character.
            using (var client = _fixture.Site.NewClient())
                Assert.Equal("true", FileVistaSite.Login(client, _fixture.AccountName, UserImportFixture.AccountPassword).Body);
            // Substring(6) drops "fvimp" and the first digit, so fvimp482913 becomes fvimp_82913:
            // same length with one character replaced by _, which would match if _ were a
            // wildcard.
            using (var client = _fixture.Site.NewClient())
                Assert.NotEqual("true", FileVistaSite.Login(client, "fvimp_" + _fixture.AccountName.Substring(6), UserImportFixture.AccountPassword).Body);
        }

        [Fact]
        public void LdapContexts_ListTheDirectoryUsersByAccountNameOrUpn_AndImportThemWithTheirType()
        {
            // Domain listings search inside SlapdServer.People and name users by sAMAccountName
            // prefixed with the server.
            var domain = _fixture.GetUserPrincipals("Domain", LdapServer, SlapdServer.People, nameStartsWith: "j");
            Assert.Equal(new[] { LdapServer + "\\jdoe", LdapServer + "\\jroe" }, domain.Select(u => (string)u["userName"]).OrderBy(n => n));
            var jdoe = domain.Single(u => (string)u["userName"] == LdapServer + "\\jdoe");
            Assert.Equal(("John Doe", "jdoe@example.test", "Sales"), ((string)jdoe["fullName"], (string)jdoe["email"], (string)jdoe["description"]));
            // "JD" finds jdoe alone, so the prefix match ignores case.
            Assert.Single(_fixture.GetUserPrincipals("Domain", LdapServer, SlapdServer.People, nameStartsWith: "JD"));

            // AD LDS names users by UPN; without a container the server's naming context is searched.
            var jroe = Assert.Single(_fixture.GetUserPrincipals("ApplicationDirectory", LdapServer, nameStartsWith: "jr"));
            Assert.Equal("jroe@example.test", (string)jroe["userName"]);

            // Both users go in one batch; the Domain user is expected under its prefixed name with
            // Type 1, the UPN-named user with Type 2.
            var imported = _fixture.ImportAccepted(jdoe, jroe);
            Assert.All(imported, u => Assert.True((bool)u["importSuccess"]));
            Assert.Equal(1L, Convert.ToInt64(_fixture.QueryDatabase("SELECT [Type] FROM [User] WHERE [Name] = @Name", LdapServer + "\\jdoe")));
            Assert.Equal(2L, Convert.ToInt64(_fixture.QueryDatabase("SELECT [Type] FROM [User] WHERE [Name] = @Name", "jroe@example.test")));
            Assert.Equal("Jane Roe", _fixture.QueryDatabase("SELECT [FullName] FROM [User] WHERE [Name] = @Name", "jroe@example.test"));
        }

        [Fact]
        public void Import_ReportsANameAlreadyPresent_AndRefusesABatchPastTheTrialsFiveUsers()
        {
            // admin already exists on the configured site, so this per-user failure comes back
            // inside a 200 reply rather than as an error status.
            var existing = _fixture.ImportAccepted(new JObject { ["userName"] = "admin", ["type"] = 3 }).Single();
            Assert.False((bool)existing["importSuccess"]);
            Assert.Equal("Import failed: User already exists.", (string)existing["importMessage"]);

            var count = Convert.ToInt32(_fixture.QueryDatabase("SELECT COUNT(*) FROM [User]"));
            // Sizes the batch so the total would reach six, one past the limit: with only admin
            // present count is 1 and five users are sent; if earlier tests left four users, two
            // are sent.
            var batch = Enumerable.Range(0, 6 - count).Select(i => (JToken)new JObject { ["userName"] = "over" + i, ["type"] = 3 }).ToArray();
            var refused = _fixture.Import(batch);
            Assert.Equal(HttpStatusCode.InternalServerError, refused.Status);
            Assert.Contains("exceeds your license limit", refused.Body);
            Assert.Contains("Maximum user count: 5", refused.Body);
            // The count is unchanged, so a refused batch adds none of its users.
            Assert.Equal(count, Convert.ToInt32(_fixture.QueryDatabase("SELECT COUNT(*) FROM [User]")));
        }
    }
}
