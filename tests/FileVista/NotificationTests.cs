/*
 * Integration tests that drive a shared site's administrator client through its dialogs and
 * file-manager handler, checking that folder actions send e-mail notifications and write event-log
 * entries. Small helpers create folders, submit the settings dialog and poll until a result
 * appears. The first test sets up a subscriber and pickup-directory delivery and reads the mail
 * files, then starts a Python debugging SMTP server and switches delivery to it. The second test
 * produces logged events and inserts old rows straight into the database to check pruning. Because
 * xUnit shares one fixture instance across the class, settings saved by either test stay in effect
 * for the other.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Tests.Web;
using Xunit;

namespace Tests.FileVista
{
    public class NotificationTests : IClassFixture<SharingSite>
    {
        private readonly SharingSite _site;

        public NotificationTests(SharingSite site)
        {
            _site = site;
        }

        /// <summary>
        /// Sends key=value lines with quoted values to the CreateFolder handler and returns the raw
        /// response body; on success the tests expect the new folder's name in double quotes. An
        /// empty path targets the top of root folder index 0.
        /// </summary>
        private string CreateFolder(string folderName, string path = "")
        {
            var body = "instanceID=\"" + _site.StateId + "\"\nrootFolderIndex=0\npath=\"" + path + "\"\nfolderName=\"" + folderName + "\"";
            using (var response = _site.Admin.PostAsync("FileManager.ashx/CreateFolder", new StringContent(body, Encoding.UTF8, "application/json")).Result)
                return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the settings dialog with the given fields changed; returns the message it shows.</summary>
        private string PostSettings(Dictionary<string, string> fields, string button = "ButtonOK")
        {
            // The dialog is fetched first and its page handed to Post, so each submission starts
            // from the dialog's current form.
            var page = SharingSite.Get(_site.Admin, "SettingsDialog.aspx");
            // The fields are copied before the button is added, so the caller's dictionary stays
            // unchanged and can be posted again.
            page = SharingSite.Post(_site.Admin, "SettingsDialog.aspx", page, new Dictionary<string, string>(fields) { { button, "OK" } });
            return SharingSite.Field(page, "ClientMessage");
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms sleeps, about ten seconds in all, and returns the
        /// first non-null value. Because the sleep is in the loop increment, one more sleep follows
        /// the last miss before null is returned.
        /// </summary>
        private static string WaitFor(Func<string> read)
        {
            for (var attempt = 0; attempt < 100; attempt++, Thread.Sleep(100))
            {
                var value = read();
                if (value != null)
                    return value;
            }
            return null;
        }

        [Fact]
        public void FileManagerAction_IsMailedToTheSubscriberOfTheFolder_ThroughThePickupDirectory_AndAnSmtpServer()
        {
            // bob, with an e-mail address, may list the root folder and subscribes to its new folders.
            var page = SharingSite.Get(_site.Admin, "UserDialog.aspx");
            page = SharingSite.Post(_site.Admin, "UserDialog.aspx", page, new Dictionary<string, string>
            {
                { "Username", "bob" }, { "Fullname", "Bob" }, { "Email", "bob@example.com" }, { "Password", "bob123" }, { "PasswordConfirm", "bob123" }, { "Button1", "OK" }
            });
            Assert.Equal("RefreshClose", SharingSite.Field(page, "OnLoadCommand"));
            // Takes the leading number of the GetUsers entry whose third element is "bob".
            var bobId = Regex.Match(FileVistaSite.Action(_site.Admin, "GetUsers").Body, "\\[(\\d+),\"[^\"]*\",\"bob\"").Groups[1].Value;
            // Kept in a variable because the later subfolder post must resend the root folder's
            // list unchanged.
            var rootList = "\"/\":[false,{\"g1\":[true,1,null,null,null,null,null,null,1073774591,0,0,0],"
                + "\"u" + bobId + "\":[false," + bobId + ",null,null,null,null,null,null,3,0,4,0]}]";
            page = SharingSite.Get(_site.Admin, "RootFolderDialog.aspx?rootFolderId=1");
            page = SharingSite.Post(_site.Admin, "RootFolderDialog.aspx?rootFolderId=1", page, new Dictionary<string, string>
            {
                { "PostedAccessControlLists", "{" + rootList + "}" },
                { "SubmitButton", "OK" }
            });
            Assert.Equal("RefreshClose", SharingSite.Field(page, "OnLoadCommand"));

            // Matches the "~/App_Data/Email" location given in the settings. The folder is created
            // up front because Directory.GetFiles throws on a missing directory.
            var pickupFolder = Path.Combine(_site.AppDataFolder, "Email");
            Directory.CreateDirectory(pickupFolder);
            // An empty ClientMessage is taken as a successful save.
            Assert.Equal("", PostSettings(new Dictionary<string, string>
            {
                { "CheckBoxSendEmailNotifications", "on" }, { "TextboxFromEmailAddress", "filevista@example.com" },
                { "DropDownEmailDeliveryMethod", "SpecifiedPickupDirectory" }, { "TextboxPickupDirectoryLocation", "~/App_Data/Email" }
            }));
            Assert.Equal("\"Mailed by pickup\"", CreateFolder("Mailed by pickup"));
            var mail = WaitFor(() => Directory.GetFiles(pickupFolder).Select(File.ReadAllText).FirstOrDefault());
            Assert.Contains("To: \"Bob\" <bob@example.com>", mail);
            Assert.Contains("Subject: FileVista notification: Create", mail);
            // Carriage returns are removed so the check holds whatever line endings the mail uses.
            Assert.Contains("Created Folder: \n\tMailed by pickup", mail.Replace("\r", ""));
            // Braces in the folder's name are text, not places of the mail's format.
            Assert.Equal("\"Report {2024}\"", CreateFolder("Report {2024}"));
            // Filtered by content because the earlier mail is still in the pickup folder.
            Assert.NotNull(WaitFor(() => Directory.GetFiles(pickupFolder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("\tReport {2024}"))));
            // A subfolder's list that inherits and names only the administrator keeps bob, whom the root folder's list names.
            var adminId = Regex.Match(FileVistaSite.Action(_site.Admin, "GetUsers").Body, "\\[(\\d+),\"[^\"]*\",\"admin\"").Groups[1].Value;
            page = SharingSite.Post(_site.Admin, "RootFolderDialog.aspx?rootFolderId=1", SharingSite.Get(_site.Admin, "RootFolderDialog.aspx?rootFolderId=1"), new Dictionary<string, string>
            {
                { "PostedAccessControlLists", "{" + rootList + ",\"/Mailed by pickup\":[true,{\"u" + adminId + "\":[false," + adminId + ",null,null,null,null,null,null,1073774591,0,0,0]}]}" },
                { "SubmitButton", "OK" }
            });
            Assert.Equal("RefreshClose", SharingSite.Field(page, "OnLoadCommand"));
            Assert.Equal("\"Inherited\"", CreateFolder("Inherited", "Mailed by pickup"));
            Assert.NotNull(WaitFor(() => Directory.GetFiles(pickupFolder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("\tInherited"))));

            // The smtpd DebuggingServer prints each received message to standard output; -u keeps
            // that output unbuffered so lines arrive while the test waits.
            var port = HostFixture.FreePort();
            var received = new StringBuilder();
            using (var smtp = Process.Start(new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:" + port)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Output events arrive on another thread while the test reads the buffer, so both
                // sides lock it.
                smtp.OutputDataReceived += (s, e) => { lock (received) received.AppendLine(e.Data); };
                // Standard error is read and discarded so a full pipe cannot stall the server.
                smtp.ErrorDataReceived += (s, e) => { };
                smtp.BeginOutputReadLine();
                smtp.BeginErrorReadLine();
                try
                {
                    var smtpServer = new Dictionary<string, string>
                    {
                        { "DropDownEmailDeliveryMethod", "SmtpServer" }, { "TextboxSmtpServer", "127.0.0.1" }, { "TextboxSmtpServerPort", port.ToString() }
                    };
                    string test = null;
                    // Retries the test button for up to 50 attempts, about five seconds, while
                    // there is no reply or the reply reports failure, since the server may still
                    // be starting.
                    for (var attempt = 0; attempt < 50 && (test == null || test.Contains("failed")); attempt++, Thread.Sleep(100))
                        test = PostSettings(smtpServer, "ButtonTestSmtp");
                    Assert.Contains("Email test is successful", test);
                    // The test button is not relied on to save anything, so the SMTP settings are
                    // saved again with OK before the folder is created.
                    Assert.Equal("", PostSettings(smtpServer));
                    Assert.Equal("\"Mailed by SMTP\"", CreateFolder("Mailed by SMTP"));

                    var messages = WaitFor(() => { lock (received) return received.ToString().Contains("Mailed by SMTP") ? received.ToString() : null; });
                    // DebuggingServer prints each line as a Python bytes literal, which is why the
                    // expected text is wrapped in b'' and the tab appears escaped.
                    Assert.Contains("b'Subject: FileVista SMTP Test Message'", messages);
                    Assert.Contains("b'To: \"Bob\" <bob@example.com>'", messages);
                    Assert.Contains("b'\\tMailed by SMTP'", messages);
                }
                finally
                {
                    // Runs even when an assertion fails, so the server does not outlive the test.
                    smtp.Kill();
                }
            }
        }

        [Fact]
        public void EventLog_HoldsTheEvents_AndIsPrunedPastTheConfiguredSize()
        {
            using (var client = _site.NewClient())
            {
                // The wrong password comes first to record a failure event before the successful
                // login and logout.
                Assert.Contains("Invalid user name or password.", FileVistaSite.Login(client, "admin", "wrong").Body);
                Assert.Equal("true", FileVistaSite.Login(client, "admin", FileVistaSite.AdministratorPassword).Body);
                Assert.Equal("true", FileVistaSite.Action(client, "Logout").Body);
            }
            CreateFolder("Logged");
            // Fetching the link with a fresh client that has no login records the public-link
            // event.
            var link = _site.CreateLink("logged.txt");
            using (var client = new HttpClient())
                client.GetStringAsync(link.Url).Wait();

            var events = FileVistaSite.Action(_site.Admin, "GetEvents").Body;
            // Login, Logout, Failure, Create and PublicLink, by their EventTypes values.
            foreach (var type in new[] { 1, 2, 4, 16, 8192 })
                Assert.Matches("\\[\\d+," + type + ",", events);

            // 100 events older than a day; with a log of 100 events they go at the next event.
            var factory = DbProviderFactories.GetFactory(_site.ReadConfig("DbProvider"));
            using (var connection = factory.CreateConnection())
            {
                // The connection is opened outside the web application, so |DataDirectory| is
                // replaced with the App_Data path by hand.
                connection.ConnectionString = _site.ReadConfig("DbConnectionString").Replace("|DataDirectory|", _site.AppDataFolder + "/");
                connection.Open();
                // Builds a command with one @Old parameter, shared by the insert and the count.
                Func<string, object, DbCommand> command = (sql, old) =>
                {
                    var c = connection.CreateCommand();
                    c.CommandText = sql;
                    var p = c.CreateParameter();
                    p.ParameterName = "@Old";
                    p.Value = old;
                    c.Parameters.Add(p);
                    return c;
                };
                for (var i = 0; i < 100; i++)
                    command("INSERT INTO [Event] ([Type], [DateTime], [User], [Description]) VALUES (4, @Old, 'old', 'old')", DateTime.Now.AddDays(-2)).ExecuteNonQuery();
                // Counts rows older than one day, which are exactly the inserted ones, since the
                // site's own events are from today.
                Func<int> oldEvents = () => Convert.ToInt32(command("SELECT COUNT(*) FROM [Event] WHERE [DateTime] < @Old", DateTime.Now.AddDays(-1)).ExecuteScalar());
                Assert.Equal(100, oldEvents());

                // Keeps at most 100 events and clears those older than one day.
                Assert.Equal("", PostSettings(new Dictionary<string, string> { { "FieldLogSize", "100" }, { "FieldLogClearDays", "1" } }));
                // Saving the settings alone removes nothing.
                Assert.Equal(100, oldEvents());
                CreateFolder("After pruning");
                // A single new event is enough to drop all 100 old rows.
                Assert.Equal(0, oldEvents());
            }
            // The day's events stay.
            events = FileVistaSite.Action(_site.Admin, "GetEvents").Body;
            // Pruning removed only the aged rows, so each event type recorded today is still
            // listed.
            foreach (var type in new[] { 1, 2, 4, 16, 8192 })
                Assert.Matches("\\[\\d+," + type + ",", events);
        }
    }
}
