/*
 * Runs end-to-end tests against FileVista sites. ConfiguredVistaDbSite records where a fresh site
 * first sends a visitor, then runs the configuration wizard with the VistaDB option.
 * FileVistaTests share one such site and cover the wizard refusing to rerun, login and logout,
 * remembered and external-user cookies, lockout, recovery mode, and a half-written config file.
 * Tests that edit the config file restore it and sleep, so the site has reloaded it before later
 * requests. FileVistaSqlServerTests builds its own site, disposed at the end, and runs the wizard
 * with the SQL Server option.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.FileVista
{
    /// <summary>
    /// A FileVista site that was fresh when the fixture started: it first sent the user to the wizard,
    /// then the wizard ran with the VistaDB option.
    /// </summary>
    public class ConfiguredVistaDbSite : FileVistaSite
    {
        public ConfiguredVistaDbSite()
        {
            // The path of the final request after redirects is recorded. The first test expects it
            // to be the wizard page.
            using (var response = Client.GetAsync("login.aspx").Result)
                FirstPageUrl = response.RequestMessage.RequestUri.AbsolutePath;
            // false picks the VistaDB option, and the SQL Server test passes true.
            Wizard = RunWizard(Client, false);
        }

        public string FirstPageUrl { get; }

        public (string Page, string ClientMessage) Wizard { get; }
    }

    public class FileVistaTests : IClassFixture<ConfiguredVistaDbSite>
    {
        private readonly ConfiguredVistaDbSite _site;

        public FileVistaTests(ConfiguredVistaDbSite site)
        {
            _site = site;
        }

        [Fact]
        public void FreshSite_GoesToTheWizard_WhichCreatesTheDatabaseAndTheConfiguration_AndThenRefusesToRunAgain()
        {
            Assert.Equal("/configuration.aspx", _site.FirstPageUrl);
            Assert.Contains("successully completed", _site.Wizard.Page);
            Assert.True(File.Exists(Path.Combine(_site.AppDataFolder, "FileVista.vdb6")));
            Assert.Equal("System.Data.VistaDB", _site.ReadConfig("DbProvider"));
            Assert.Equal("9.0.0", _site.ReadConfig("DbSchemaVersion"));
            Assert.True(Directory.Exists(Path.Combine(_site.AppDataFolder, "TestRootFolder")));

            // Once the site is configured, the wizard page refuses to run.
            Assert.Contains("Can not run FileVista Configuration Wizard", _site.GetString("configuration.aspx"));
        }

        [Fact]
        public void WizardRunAgainOnTheSameDatabase_RefusesItBecauseItIsNotEmpty()
        {
            // With the config moved aside, the site no longer has its configuration and the wizard
            // runs again. The existing database file stays and is not empty, so the wizard
            // refuses.
            var savedConfig = _site.ConfigFilePath + ".saved";
            File.Move(_site.ConfigFilePath, savedConfig);
            try
            {
                using (var client = _site.NewClient())
                {
                    var wizard = FileVistaSite.RunWizard(client, false);
                    Assert.Contains("Specified VistaDB database already exists and is not empty!", wizard.ClientMessage);
                }
            }
            finally
            {
                // The restore is in finally, so later tests get the configured site back. The
                // sleep gives the site time to load the config again.
                File.Move(savedConfig, _site.ConfigFilePath);
                Thread.Sleep(1000);
            }
        }

        [Fact]
        public void Login_SignsTheAdministratorIn_WrongOrEmptyNamesAreRefused_AndLogoutEndsTheSession()
        {
            using (var client = _site.NewClient())
            {
                var wrong = FileVistaSite.Login(client, "admin", "wrong");
                // A wrong password answers 500 with the message in the body.
                Assert.Equal(HttpStatusCode.InternalServerError, wrong.Status);
                Assert.Contains("Invalid user name or password.", wrong.Body);
                Assert.Contains("Invalid user name or password.", FileVistaSite.Login(client, "", "").Body);
                // Without a signed-in session, the action answers SessionExpiredOrUserNotFound.
                Assert.Contains("SessionExpiredOrUserNotFound", FileVistaSite.Action(client, "GetUsers").Body);

                Assert.Equal((HttpStatusCode.OK, "true"), FileVistaSite.Login(client, "admin", FileVistaSite.AdministratorPassword));
                Assert.Contains("\"admin\"", FileVistaSite.Action(client, "GetUsers").Body);

                Assert.Equal("true", FileVistaSite.Action(client, "Logout").Body);
                Assert.Contains("SessionExpiredOrUserNotFound", FileVistaSite.Action(client, "GetUsers").Body);
            }
        }

        [Fact]
        public void RememberedAndTrustedExternalUserCookies_SignTheUserInOnANewSession()
        {
            var cookies = new CookieContainer();
            using (var client = _site.NewClient(cookies))
                Assert.Equal("true", FileVistaSite.Login(client, "admin", FileVistaSite.AdministratorPassword, remember: true).Body);

            var remembered = cookies.GetCookies(new Uri(_site.BaseUrl))["FileVista.RememberedUser"];
            var newSession = new CookieContainer();
            // Only the remembered cookie is copied into a new container, so the new session
            // carries nothing else.
            newSession.Add(new Uri(_site.BaseUrl), new Cookie(remembered.Name, remembered.Value, "/"));
            using (var client = _site.NewClient(newSession))
                Assert.Contains("\"admin\"", FileVistaSite.Action(client, "GetUsers").Body);

            string hash;
            // The expected hash is the lowercase hex MD5, without dashes, of UTF-8 "admin"
            // followed by the AuthenticationKey from the config.
            using (var md5 = MD5.Create())
                hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes("admin" + _site.ReadConfig("AuthenticationKey")))).Replace("-", "").ToLowerInvariant();
            // The second case changes only the first hex digit ('0' becomes '1', anything else
            // becomes '0'). The hash then always differs, and that cookie must not sign in.
            foreach (var (cookieHash, signedIn) in new[] { (hash, true), ((hash[0] == '0' ? "1" : "0") + hash.Substring(1), false) })
            {
                var external = new CookieContainer();
                external.Add(new Uri(_site.BaseUrl), new Cookie("FileVista.ExternalUser", "name=admin&hash=" + cookieHash, "/"));
                using (var client = _site.NewClient(external))
                    Assert.Equal(signedIn, FileVistaSite.Action(client, "GetUsers").Body.Contains("\"admin\""));
            }
        }

        [Fact]
        public void WrongPasswords_LockTheAccountOut_AndRecoveryModeLetsTheAdministratorInOnceWithoutPassword()
        {
            using (var client = _site.NewClient())
            {
                // Attempts one to four report an invalid password. The fifth locks the account,
                // and after that even the right password is refused.
                for (var attempt = 1; attempt < 5; attempt++)
                    Assert.Contains("Invalid user name or password.", FileVistaSite.Login(client, "admin", "wrong").Body);
                Assert.Contains("locked out", FileVistaSite.Login(client, "admin", "wrong").Body);
                Assert.Contains("locked out", FileVistaSite.Login(client, "admin", FileVistaSite.AdministratorPassword).Body);
            }

            // The replace only works if the file holds this exact element text. The sleep lets the
            // site reload the edited config.
            File.WriteAllText(_site.ConfigFilePath, File.ReadAllText(_site.ConfigFilePath)
                .Replace("<RecoveryModeEnabled>false</RecoveryModeEnabled>", "<RecoveryModeEnabled>true</RecoveryModeEnabled>"));
            Thread.Sleep(1500);

            using (var client = _site.NewClient())
                Assert.Equal("true", FileVistaSite.Login(client, "admin", "anything").Body);
            Assert.Equal("false", _site.ReadConfig("RecoveryModeEnabled"));
            // Saving the config makes the site reload it: wait, as above, so later requests don't meet the reload.
            Thread.Sleep(1500);

            using (var client = _site.NewClient())
            {
                // With recovery off, "anything" is refused again, and the real password works, so
                // the lockout no longer applies.
                Assert.Contains("Invalid user name or password.", FileVistaSite.Login(client, "admin", "anything").Body);
                Assert.Equal("true", FileVistaSite.Login(client, "admin", FileVistaSite.AdministratorPassword).Body);
            }
        }

        [Fact]
        public void ConfigFileReadWhileHalfWritten_LeavesTheLoadedValuesInPlace()
        {
            var config = File.ReadAllText(_site.ConfigFilePath);
            // Cutting the config to half its length leaves invalid XML. Logging in still works
            // with the values loaded before.
            File.WriteAllText(_site.ConfigFilePath, config.Substring(0, config.Length / 2));
            Thread.Sleep(1500);
            try
            {
                using (var client = _site.NewClient())
                {
                    Assert.Equal("true", FileVistaSite.Login(client, "admin", FileVistaSite.AdministratorPassword).Body);
                    Assert.Contains("\"admin\"", FileVistaSite.Action(client, "GetUsers").Body);
                }
            }
            finally
            {
                // Writing the full text back in finally, then sleeping, lets the site load the
                // complete config before other tests run.
                File.WriteAllText(_site.ConfigFilePath, config);
                Thread.Sleep(1500);
            }
        }
    }

    public class FileVistaSqlServerTests
    {
        [Fact]
        public void Wizard_WithTheSqlServerOption_CreatesTheTablesInTheDatabase_AndTheAdministratorCanLogIn()
        {
            using (var site = new FileVistaSite())
            {
                var wizard = FileVistaSite.RunWizard(site.Client, true);
                Assert.Contains("successully completed", wizard.Page);
                Assert.Equal("System.Data.SqlClient", site.ReadConfig("DbProvider"));
                // With the SQL Server option the database is still a file under App_Data, named
                // FileVista.sqlite.
                Assert.True(File.Exists(Path.Combine(site.AppDataFolder, "FileVista.sqlite")));

                using (var client = site.NewClient())
                    Assert.Equal("true", FileVistaSite.Login(client, "admin", FileVistaSite.AdministratorPassword).Body);
            }
        }
    }
}
