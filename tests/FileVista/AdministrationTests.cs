/*
 * Drives the administration console over HTTP against one already configured VistaDB site, which
 * is shared by every test in the class. Requests are signed in as the administrator or as users
 * the tests create. Dialog pages are fetched, their hidden inputs are scraped with regular
 * expressions, and the pages are posted back with chosen field values. The outcome is read from
 * the hidden OnLoadCommand and ClientMessage inputs. List actions go through FileVistaSite.Action
 * and return JSON rows, which Row searches by column. Because the site's database is shared, tests
 * that add users delete them at the end, so the user count that the trial test reads stays right.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.FileVista
{
    /// <summary>
    /// The administration console over HTTP, signed in as the administrator (or as a group manager
    /// or plain user it made): the dialogs' postbacks and the action handler's list methods.
    /// </summary>
    public class AdministrationTests : IClassFixture<ConfiguredVistaDbSite>
    {
        /// <summary>
        /// One fixture instance serves the whole class, so users, groups and settings made by one
        /// test are visible to the others.
        /// </summary>
        private readonly ConfiguredVistaDbSite _site;

        public AdministrationTests(ConfiguredVistaDbSite site)
        {
            _site = site;
        }

        /// <summary>
        /// Each call uses a new cookie container and so starts a separate session. Login must
        /// answer "true", or the test fails here. Pass redirects false to read Location headers
        /// instead of following them.
        /// </summary>
        private HttpClient SignIn(string userName = "admin", string password = FileVistaSite.AdministratorPassword, bool redirects = true)
        {
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = redirects }) { BaseAddress = new Uri(_site.BaseUrl) };
            Assert.Equal("true", FileVistaSite.Login(client, userName, password).Body);
            return client;
        }

        /// <summary>
        /// Blocks on the task and returns the body whatever the status code is.
        /// </summary>
        private static string Get(HttpClient client, string url)
        {
            using (var response = client.GetAsync(url).Result)
                return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Posts the dialog page back as its form does: its hidden fields, then the given values (a
        /// button's name and text make its click).
        /// </summary>
        private static string Postback(HttpClient client, string url, string page, params (string Name, string Value)[] values)
        {
            // Every hidden input's name and HTML-decoded value goes into the form, and inputs
            // without a name are dropped. ToDictionary throws if two hidden inputs share a name.
            // The given values then overwrite or add fields, so ("Button1", "OK") posts the page's
            // hidden state plus the click.
            var form = Regex.Matches(page, "<input[^>]*type=\"hidden\"[^>]*>").Cast<Match>()
                .Select(m => (Name: Attribute(m.Value, "name"), Value: Attribute(m.Value, "value")))
                .Where(f => f.Name != "").ToDictionary(f => f.Name, f => f.Value);
            foreach (var value in values)
                form[value.Name] = value.Value;
            using (var response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result)
                return response.Content.ReadAsStringAsync().Result;
        }

        private static string Attribute(string tag, string name)
        {
            // Matches only a double-quoted attribute with whitespace before its name; any other
            // form yields "". The name is put into the pattern as it is.
            var match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : "";
        }

        private static string Field(string page, string id)
        {
            // Returns null when no input has this id, and "" when the input has no value
            // attribute.
            var tag = Regex.Match(page, "<input[^>]*\\sid=\"" + id + "\"[^>]*>");
            return tag.Success ? Attribute(tag.Value, "value") : null;
        }

        private static JArray List(HttpClient client, string method, string name, string json = "{}")
        {
            // A non-200 answer fails the test and shows the body as the message. A missing
            // property gives an empty array.
            var result = FileVistaSite.Action(client, method, json);
            Assert.True(result.Status == HttpStatusCode.OK, result.Body);
            return (JArray)JObject.Parse(result.Body)[name] ?? new JArray();
        }

        private static JArray Row(JArray list, int index, string value)
        {
            // Picks the first row whose column at the index equals the value exactly (a
            // case-sensitive string comparison), or null. In the lists used here, column 0 holds
            // the id and column 2 the name.
            return (JArray)list.FirstOrDefault(r => (string)r[index] == value);
        }

        /// <summary>
        /// A user whose password never expires; forceChange sets "must change password at next login".
        /// </summary>
        private static string CreateUser(HttpClient client, string name, bool forceChange = false)
        {
            // The tuples use the server control names. Button1 with "OK" makes the dialog save.
            // Callers read OnLoadCommand from the returned page.
            var values = new[] { ("Username", name), ("Password", "pw"), ("PasswordConfirm", "pw"), ("CheckBox1", "on"), ("Button1", "OK") }.ToList();
            if (forceChange)
                values.Add(("CheckBox3", "on"));
            return Postback(client, "UserDialog.aspx", Get(client, "UserDialog.aspx"), values.ToArray());
        }

        private static void DeleteUsers(HttpClient client, params string[] names)
        {
            // Names are mapped to ids through GetUsers (name in column 2, id in column 0). Names
            // that are not found are skipped, and if none match an empty id array is still posted
            // and must answer "true".
            var ids = List(client, "GetUsers", "Users").Where(r => names.Contains((string)r[2])).Select(r => (int)r[0]);
            Assert.Equal("true", FileVistaSite.Action(client, "DeleteUsers", "{\"userIds\":[" + string.Join(",", ids) + "]}").Body);
        }

        [Fact]
        public void AdministrationPage_GivesTheAdministratorEverySection_AndItsScriptHoldsTheToolBarAndMenus()
        {
            // Redirects are off so the first visit shows the redirect to the licence dialog
            // instead of following it.
            var client = SignIn(redirects: false);
            using (var response = client.GetAsync("administration.aspx").Result)
                Assert.Equal("/showdialog.aspx?dialog=License", response.Headers.Location.OriginalString);
            Assert.Contains("RadioButtonTrialLicenseMode", Get(client, "showdialog.aspx?dialog=License") + Get(client, "LicenseDialog.aspx?prompt=1"));

            // Once the licence pages have been fetched in this session, the same URL returns the
            // page itself. With redirects off, a redirect would give an empty body and fail the
            // next assertion.
            var page = Get(client, "administration.aspx");
            // Sections are pairs of label and id. The administrator's list includes Groups with id
            // 2, which the group manager's list does not.
            Assert.Contains("sections: [[\"Users\", \"1\"], [\"Groups\", \"2\"], [\"Root Folders\", \"3\"], [\"Event Log\", \"4\"], [\"Public Links\", \"6\"]]", page);
            // The script URL comes from the src attribute and is HTML-decoded, because entities
            // such as &amp; in its query would otherwise be requested literally.
            var script = Get(client, WebUtility.HtmlDecode(Regex.Match(page, "src=\"([^\"]*administration-combined\\.js[^\"]*)\"").Groups[1].Value));
            Assert.Contains("GleamTech.FileVista.AdministrationPageToolBarData = {\"ToolBar\":{\"Section\":[{", script);
            Assert.Contains("GleamTech.FileVista.AdministrationPageContextMenusData = {\"ContextMenus\":", script);
            Assert.Contains("GleamTech.FileVista.AdministrationPage = (function", script);
        }

        [Fact]
        public void UserDialog_CreatesAUser_RefusesADuplicateAndAnEmptyName_AndTheUserIsEditedRenamedAndDeleted()
        {
            var client = SignIn();
            var created = CreateUser(client, "alice");
            Assert.Equal("RefreshClose", Field(created, "OnLoadCommand"));
            var users = List(client, "GetUsers", "Users");
            var alice = Row(users, 2, "alice");
            Assert.NotNull(alice);

            // "Alice" differs from the existing user only in case and is still refused, so the
            // duplicate check ignores case.
            var duplicate = CreateUser(client, "Alice");
            Assert.Equal(("Message", "A user or group with this name already exists."), (Field(duplicate, "OnLoadCommand"), Field(duplicate, "ClientMessage")));
            var empty = CreateUser(client, "");
            Assert.Contains("Please enter a user name.", empty);
            // Neither refused attempt added a row.
            Assert.Equal(users.Count, List(client, "GetUsers", "Users").Count);

            var url = "UserDialog.aspx?userId=" + alice[0];
            var edit = Get(client, url);
            Assert.Equal("alice", Field(edit, "Username"));
            Assert.Equal("RefreshClose", Field(Postback(client, url, edit, ("Fullname", "Alice Smith"), ("Button1", "OK")), "OnLoadCommand"));
            // Column 3 of a user row holds the full name just saved.
            Assert.Equal("Alice Smith", (string)Row(List(client, "GetUsers", "Users"), 2, "alice")[3]);

            Assert.Equal("true", FileVistaSite.Action(client, "RenameUser", "{\"userId\":" + alice[0] + ",\"newUserName\":\"alice2\"}").Body);
            // Renaming onto the existing "admin" is refused, with the same message the dialog
            // gives.
            Assert.Contains("A user or group with this name already exists.", FileVistaSite.Action(client, "RenameUser", "{\"userId\":" + alice[0] + ",\"newUserName\":\"admin\"}").Body);
            Assert.Equal("true", FileVistaSite.Action(client, "DeleteUsers", "{\"userIds\":[" + alice[0] + "]}").Body);
            // After the delete, the renamed user is gone from the list.
            Assert.Null(Row(List(client, "GetUsers", "Users"), 2, "alice2"));
        }

        [Fact]
        public void RememberedLogin_SignsInOnANewSession_UntilTheUsersPasswordIsChanged()
        {
            var admin = SignIn();
            CreateUser(admin, "remy");
            var remy = Row(List(admin, "GetUsers", "Users"), 2, "remy");
            var cookies = new CookieContainer();
            // NewClient takes the container, so the cookies set by the login stay readable after
            // the client is disposed.
            using (var client = _site.NewClient(cookies))
                Assert.Equal("true", FileVistaSite.Login(client, "remy", "pw", remember: true).Body);
            var remembered = cookies.GetCookies(new Uri(_site.BaseUrl))["FileVista.RememberedUser"];
            // Each call starts a new session that carries only the remembered-user cookie and asks
            // for the site root without redirects. OK means the cookie signed the user in; any
            // other status means it did not.
            Func<HttpStatusCode> mainPage = () =>
            {
                var newSession = new CookieContainer();
                newSession.Add(new Uri(_site.BaseUrl), new Cookie(remembered.Name, remembered.Value, "/"));
                using (var client = new HttpClient(new HttpClientHandler { CookieContainer = newSession, AllowAutoRedirect = false }) { BaseAddress = new Uri(_site.BaseUrl) })
                using (var response = client.GetAsync("").Result)
                    return response.StatusCode;
            };
            Assert.Equal(HttpStatusCode.OK, mainPage());

            var url = "UserDialog.aspx?userId=" + remy[0];
            // The password is replaced only when CheckBoxChangePassword is posted as on, together
            // with the new password and its confirmation.
            Assert.Equal("RefreshClose", Field(Postback(admin, url, Get(admin, url),
                ("CheckBoxChangePassword", "on"), ("Password", "pw2"), ("PasswordConfirm", "pw2"), ("Button1", "OK")), "OnLoadCommand"));
            // The same cookie no longer signs in once the password has changed.
            Assert.NotEqual(HttpStatusCode.OK, mainPage());
            DeleteUsers(admin, "remy");
        }

        [Fact]
        public void UserDialog_RefusesAUserBeyondTheTrialsFive_AndOffersTheLicenceDialog()
        {
            var client = SignIn();
            // The count includes admin. Five minus existing plus one names are tried, one more
            // than the room left. Example: with only admin, five names are tried; four answer
            // RefreshClose and the fifth answers License.
            var existing = List(client, "GetUsers", "Users").Count;
            var names = Enumerable.Range(1, 5 - existing + 1).Select(i => "trial" + i).ToArray();
            var commands = names.Select(name => Field(CreateUser(client, name), "OnLoadCommand")).ToArray();
            // Deleting before the assertion means a failure here does not leave extra users to
            // upset other tests.
            DeleteUsers(client, names);
            Assert.Equal(Enumerable.Repeat("RefreshClose", 5 - existing).Concat(new[] { "License" }), commands);
        }

        [Fact]
        public void GroupDialog_CreatesAGroupWithAMember_WhichReadsBack_AndTheGroupIsRenamedAndDeleted()
        {
            var client = SignIn();
            CreateUser(client, "bob");
            var bob = Row(List(client, "GetUsers", "Users"), 2, "bob");

            var page = Get(client, "GroupDialog.aspx");
            // A member is posted as name, ":U" and the user id, then "|1". Reopening the dialog
            // gives back the same string.
            var created = Postback(client, "GroupDialog.aspx", page, ("GroupName", "Team"), ("Description", "The team"), ("ListBoxValues", "bob:U" + bob[0] + "|1"), ("Button1", "OK"));
            Assert.Equal("RefreshClose", Field(created, "OnLoadCommand"));
            var team = Row(List(client, "GetGroups", "Groups"), 2, "Team");
            // Column 3 of the group row reads 1 after one member was added.
            Assert.Equal(1, (int)team[3]);
            Assert.Equal("bob:U" + bob[0] + "|1", Field(Get(client, "GroupDialog.aspx?groupId=" + team[0]), "ListBoxValues"));

            Assert.Equal("true", FileVistaSite.Action(client, "RenameGroup", "{\"groupId\":" + team[0] + ",\"newGroupName\":\"Team2\"}").Body);
            Assert.Equal("true", FileVistaSite.Action(client, "DeleteGroup", "{\"groupId\":" + team[0] + "}").Body);
            Assert.Null(Row(List(client, "GetGroups", "Groups"), 2, "Team2"));
            // Group id 1 is refused deletion. The ACL in the root folder test gives Administrators
            // the id 1.
            Assert.Contains("can not be deleted", FileVistaSite.Action(client, "DeleteGroup", "{\"groupId\":1}").Body);
            DeleteUsers(client, "bob");
        }

        [Fact]
        public void RootFolderDialog_SavesEntriesOfUsersAndGroupsPerPath_AndTheLocationWithItsSecret_WhichReadBackInTheDialogAndTheList()
        {
            var client = SignIn();
            CreateUser(client, "carol");
            var carol = Row(List(client, "GetUsers", "Users"), 2, "carol");
            // ACL JSON is keyed by path. Each path maps to an array whose second item is an object
            // of principals. Each principal's array carries its user or group id at position 1.
            // The other numbers are only checked as a round trip.
            var acl = "{\"/\":[false,{\"carol\":[false," + carol[0] + ",null,null,null,null,null,null,24707,0,0,0],\"Administrators\":[true,1,null,null,null,null,null,null,1073774591,0,0,0]}]," +
                      "\"/sub\":[false,{\"carol\":[false," + carol[0] + ",true,5,2,null,null,null,0,0,0,0]}]}";

            var page = Get(client, "RootFolderDialog.aspx");
            // The location carries a password. The list shows it as eight asterisks, while the
            // dialog shows it in full.
            var location = "Type=Physical;UserName=u;Password=secret;Path=~/App_Data/Docs";
            var created = Postback(client, "RootFolderDialog.aspx", page, ("RFName", "Docs"), ("Location", location), ("CensoredLocation", location),
                ("PostedAccessControlLists", acl), ("SubmitButton", "OK"));
            Assert.Equal("RefreshClose", Field(created, "OnLoadCommand"));
            var docs = Row(List(client, "GetRootFolders", "RootFolders"), 2, "Docs");
            Assert.Equal(location.Replace("secret", "********"), (string)docs[3]);

            // Opened and saved twice, the dialog keeps the same location and entries.
            for (var save = 0; save < 3; save++)
            {
                var dialog = Get(client, "RootFolderDialog.aspx?rootFolderId=" + docs[0]);
                // The ACL script literal runs up to the comma at the end of its line. DeepEquals
                // ignores key order and whitespace.
                var read = JObject.Parse(Regex.Match(dialog, "accessControlLists: (.*),\\r?\\n").Groups[1].Value);
                Assert.True(JToken.DeepEquals(JObject.Parse(acl), read), read.ToString());
                Assert.Equal(location, Field(dialog, "Location"));
                // The third pass only reads, which checks what the second save wrote.
                if (save < 2)
                    Assert.Equal("RefreshClose", Field(Postback(client, "RootFolderDialog.aspx?rootFolderId=" + docs[0], dialog, ("PostedAccessControlLists", acl), ("SubmitButton", "OK")), "OnLoadCommand"));
            }

            Assert.Equal("true", FileVistaSite.Action(client, "RenameRootFolder", "{\"rootFolderId\":" + docs[0] + ",\"newRootFolderName\":\"Docs2\"}").Body);
            Assert.Equal("true", FileVistaSite.Action(client, "DeleteRootFolder", "{\"rootFolderId\":" + docs[0] + "}").Body);
            Assert.Null(Row(List(client, "GetRootFolders", "RootFolders"), 2, "Docs2"));
            DeleteUsers(client, "carol");
        }

        [Fact]
        public void SettingsDialog_SavesValuesThatTheNextLoadReads()
        {
            // The temporary files location posted below points at this folder, so it is created
            // first.
            Directory.CreateDirectory(Path.Combine(_site.AppDataFolder, "Temporary"));
            var client = SignIn();
            var page = Get(client, "SettingsDialog.aspx");
            // The default upload method order is Ajax then Browser. The order posted below is
            // reversed to prove it is stored.
            Assert.Equal("Ajax,Browser", Field(page, "UploadMethods"));
            var saved = Postback(client, "SettingsDialog.aspx", page, ("ApplicationTitleTextBox", "Our Files"), ("TextboxTemporaryFilesLocation", "~/App_Data/Temporary"),
                ("UploadMethods", "Browser,Ajax"), ("FieldLogSize", "500"), ("TextboxSmtpServerPort", "25"), ("DropDownViewLayout", "Details"),
                ("DropDownEmailDeliveryMethod", "SmtpServer"), ("DropDownSmtpAuthentication", "Anonymous"), ("DisplayLanguagesDropDownList", "en"),
                ("FormatLanguagesDropDownList", "en-US"), ("ButtonOK", "OK"));
            // This dialog signals success with Close and an empty ClientMessage, where the other
            // dialogs answer RefreshClose.
            Assert.Equal(("Close", ""), (Field(saved, "OnLoadCommand"), Field(saved, "ClientMessage")));

            page = Get(client, "SettingsDialog.aspx");
            Assert.Equal(("Our Files", "Browser,Ajax", "500"), (Field(page, "ApplicationTitleTextBox"), Field(page, "UploadMethods"), Field(page, "FieldLogSize")));
            // The licence dialog is fetched first, as in the other tests. The saved title then
            // prefixes the administration page title.
            Get(client, "LicenseDialog.aspx");
            Assert.Contains("Our Files - Administration", Get(client, "administration.aspx"));
        }

        [Fact]
        public void GroupManager_SeesOnlyTheirSectionsAndGroup_AndAPlainUserIsSentAway()
        {
            var admin = SignIn();
            CreateUser(admin, "gm");
            CreateUser(admin, "dave");
            CreateUser(admin, "frank", forceChange: true);
            var gm = Row(List(admin, "GetUsers", "Users"), 2, "gm");
            // gm joins Staff with the same "|1" suffix. Signing in as gm then shows Staff among
            // the groups gm manages.
            Postback(admin, "GroupDialog.aspx", Get(admin, "GroupDialog.aspx"), ("GroupName", "Staff"), ("ListBoxValues", "gm:U" + gm[0] + "|1"), ("Button1", "OK"));
            var staff = Row(List(admin, "GetGroups", "Groups"), 2, "Staff");

            var manager = SignIn("gm", "pw");
            Get(manager, "LicenseDialog.aspx");
            var page = Get(manager, "administration.aspx");
            // A manager's sections leave out Groups.
            Assert.Contains("sections: [[\"Users\", \"1\"], [\"Root Folders\", \"3\"], [\"Event Log\", \"4\"], [\"Public Links\", \"6\"]]", page);
            Assert.Contains("managedGroups: [[\"Staff\", \"" + staff[0] + "\"]]", page);
            Assert.Contains("Only administrator can execute this action.", FileVistaSite.Action(manager, "GetGroups").Body);
            // Group 1 is not among gm's managed groups, so listing it is refused, while the Staff
            // listing returns only gm.
            Assert.Contains("Only administrator or group manager", FileVistaSite.Action(manager, "GetUsers", "{\"managedGroupId\":1}").Body);
            Assert.Equal(new[] { "gm" }, List(manager, "GetUsers", "Users", "{\"managedGroupId\":" + staff[0] + "}").Select(r => (string)r[2]));
            Assert.Contains("You do not have permission", Get(manager, "GroupDialog.aspx"));

            // A plain user is sent to the site root. frank, who must change password at next
            // login, is sent to the change password dialog instead.
            foreach (var (user, target) in new[] { ("dave", "/"), ("frank", "/showdialog.aspx?dialog=ChangePassword") })
            {
                var client = SignIn(user, "pw", redirects: false);
                Get(client, "LicenseDialog.aspx");
                using (var response = client.GetAsync("administration.aspx").Result)
                    Assert.Equal(target, response.Headers.Location.OriginalString);
            }
            DeleteUsers(admin, "gm", "dave", "frank");
        }

        [Fact]
        public void EventFilter_ListsOnlyTheChosenTypes()
        {
            // A failed login from an anonymous session makes sure at least one event of the
            // failure type exists.
            using (var anonymous = _site.NewClient())
                FileVistaSite.Login(anonymous, "nobody", "wrong");
            var client = SignIn();
            // Event types are bit flags, and the event row's type is in column 1. 32767 & ~4
            // clears only bit 4 (32763), which lists everything except failures.
            const int failure = 4;
            var failures = List(client, "GetEvents", "Events", "{\"types\":" + failure + "}");
            Assert.NotEmpty(failures);
            Assert.All(failures, e => Assert.Equal(failure, (int)e[1]));
            Assert.All(List(client, "GetEvents", "Events", "{\"types\":" + (32767 & ~failure) + "}"), e => Assert.NotEqual(failure, (int)e[1]));

            // Column 0 of an event row is its id, used to open the event's dialog.
            var dialog = Get(client, "EventDialog.aspx?eventId=" + failures[0][0]);
            Assert.Contains("Failed login attempt.", dialog);
        }
    }
}
