/*
 * Exercises the file manager's HTTP handlers through a configured site. FileManagerSite creates
 * the users and root folders once per test class, FileManagerPage signs a user in and sends
 * requests shaped like the browser script's, and FileManagerTests checks both the effect on disk
 * and the event logged for each action. The fixture is not reset between tests, so each test works
 * under the shared Work folder with its own file names. Refused actions are expected as status 500
 * together with a Failure event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using GleamTech.FileVista;
using GleamTech.FileVista.Models;
using Newtonsoft.Json;
using Xunit;

namespace Tests.FileVista
{
    /// <summary>
    /// A configured site with two users and a root folder each, on temporary folders: alice's "Work"
    /// grants every permission; bob's "Limited" grants every permission but Delete, has a 2 KB quota
    /// and denies *.exe; carol's "Cloud" is on Amazon S3, not on this server. Users and root folders
    /// are written through FileVista's DataContext (setup only); the event log is read through it.
    /// </summary>
    public class FileManagerSite : ConfiguredVistaDbSite
    {
        /// <summary>
        /// ReadConfig and AppDataFolder are used here, so the configuration file must already exist
        /// when this constructor runs.
        /// </summary>
        public FileManagerSite()
        {
            // Inside the site's copy, which the fixture deletes.
            TempFolder = Directory.CreateDirectory(Path.Combine(AppDataFolder, "FileManagerTests")).FullName;
            WorkFolder = Directory.CreateDirectory(Path.Combine(TempFolder, "work")).FullName;
            LimitedFolder = Directory.CreateDirectory(Path.Combine(TempFolder, "limited")).FullName;

            // The connection string's |DataDirectory| placeholder is replaced by the App_Data
            // folder plus a slash, so this DataContext opens the same database the site uses.
            DataContext = new DataContext(ReadConfig("DbProvider"), ReadConfig("DbConnectionString").Replace("|DataDirectory|", AppDataFolder + "/"), ReadConfig("AuthenticationKey"));
            // Each root folder gets a single access list on "/" that does not inherit and holds
            // one entry for one new user; the tests address each user's folder as rootFolderIndex
            // 0.
            CreateRootFolder("Work", WorkFolder, new AccessControlEntryModel
            {
                UserId = DataContext.CreateUser("alice", "Alice", "", "", "alice1", true, false, false, false),
                AllowedPermissions = (int)PermissionSetType.Full
            });
            // Full permissions minus Delete, a 2 KB disk quota and a ban on *.exe files, which the
            // Limited tests each probe.
            CreateRootFolder("Limited", LimitedFolder, new AccessControlEntryModel
            {
                UserId = DataContext.CreateUser("bob", "Bob", "", "", "bob1", true, false, false, false),
                AllowedPermissions = (int)PermissionSetType.Full,
                DeniedPermissions = (int)GleamTech.Web.UI.FileManagerPermissions.Delete,
                LimitDiskUsage = true, QuotaSize = 2, QuotaUnit = (int)GleamTech.IO.ByteSizeUnit.KB,
                RestrictFileTypes = true, DeniedFileTypes = "*.exe"
            });
            // The path is a location string rather than a disk path, which the cloud test expects
            // every action to refuse.
            CreateRootFolder("Cloud", "Type=AmazonS3;BucketName=files;Region=us-east-1;ServiceUrl=http://127.0.0.1:9", new AccessControlEntryModel
            {
                UserId = DataContext.CreateUser("carol", "Carol", "", "", "carol1", true, false, false, false),
                AllowedPermissions = (int)PermissionSetType.Full
            });
        }

        public string TempFolder { get; }
        public string WorkFolder { get; }
        public string LimitedFolder { get; }
        public DataContext DataContext { get; }

        private void CreateRootFolder(string name, string folder, AccessControlEntryModel entry)
        {
            DataContext.CreateRootFolder(name, folder, "", new[]
            {
                new AccessControlListModel { Path = "/", Inherit = false, AccessControlEntryModels = new List<AccessControlEntryModel> { entry } }
            });
        }

        /// <summary>
        /// The descriptions of the user's events of a type, as FileVista logged them.
        /// </summary>
        public string[] Events(string user, EventTypes type)
        {
            // The window runs from yesterday to two days ahead, so events logged today are
            // included at any time of day; each listed event is then loaded by id for its
            // description.
            return DataContext.GetEventModels(user, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2), (int)type)
                .ToList().Select(e => DataContext.GetEvent(e.Id).Description).ToArray();
        }
    }

    /// <summary>
    /// A signed-in user's main page and its file manager, called as FileManager.js calls it: actions are
    /// POSTed to the action handler as "name=JSON value" lines, downloads as form fields holding JSON
    /// values, uploads as multipart posts to the upload handler.
    /// </summary>
    public class FileManagerPage
    {
        private readonly HttpClient _client;

        public FileManagerPage(FileVistaSite site, string user, string password)
        {
            _client = site.NewClient();
            // A successful login answers "true"; the client's cookies keep the session for every
            // later request.
            Assert.Equal("true", FileVistaSite.Login(_client, user, password).Body);
            Page = _client.GetStringAsync("Default.aspx").Result;
            // Each later call sends this instance id, taken from the page's data-instanceID
            // attribute.
            InstanceID = Regex.Match(Page, "data-instanceID=\"([^\"]+)\"").Groups[1].Value;
        }

        public string Page { get; }
        public string InstanceID { get; }

        public (HttpStatusCode Status, string Body) Call(string method, object args)
        {
            // The instanceID line comes first, then one "name=JSON" line per property of the
            // anonymous args; for example new { path = "x" } adds the line path="x".
            var lines = new[] { "instanceID=" + JsonConvert.SerializeObject(InstanceID) }.Concat(
                args.GetType().GetProperties().Select(p => p.Name + "=" + JsonConvert.SerializeObject(p.GetValue(args))));
            using (var response = _client.PostAsync("FileManager.ashx/" + method, new StringContent(string.Join("\n", lines), Encoding.UTF8, "application/json")).Result)
                return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Each field holds a JSON value, as the action lines do; Range and If-Range are added only
        /// when given, and the expected status is asserted before the body is returned.
        /// </summary>
        public byte[] Download(string method, object args, string range = null, string ifRange = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var fields = new Dictionary<string, string> { { "instanceID", JsonConvert.SerializeObject(InstanceID) } };
            foreach (var p in args.GetType().GetProperties())
                fields[p.Name] = JsonConvert.SerializeObject(p.GetValue(args));
            var request = new HttpRequestMessage(HttpMethod.Post, "FileManager.ashx/" + method) { Content = new FormUrlEncodedContent(fields) };
            if (range != null)
                request.Headers.TryAddWithoutValidation("Range", range);
            if (ifRange != null)
                request.Headers.TryAddWithoutValidation("If-Range", ifRange);
            using (var response = _client.SendAsync(request).Result)
            {
                Assert.Equal(status, response.StatusCode);
                return response.Content.ReadAsByteArrayAsync().Result;
            }
        }

        public string Upload(string path, string fileName, string content)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "file", fileName } };
            // The upload's parameters travel in the query string, always for the first root
            // folder; the path is escaped since it may hold separators.
            var url = "FileManagerUpload.ashx?UploadMethod=Browser&QueueID=q1&IsLastInQueue=true&instanceID=" + InstanceID + "&rootFolderIndex=0&path=" + Uri.EscapeDataString(path);
            using (var response = _client.PostAsync(url, form).Result)
                return response.Content.ReadAsStringAsync().Result;
        }
    }

    public class FileManagerTests : IClassFixture<FileManagerSite>
    {
        private readonly FileManagerSite _site;
        /// <summary>
        /// Lazy, so a user signs in only when a test first uses that page.
        /// </summary>
        private readonly Lazy<FileManagerPage> _alice, _bob;

        public FileManagerTests(FileManagerSite site)
        {
            _site = site;
            _alice = new Lazy<FileManagerPage>(() => new FileManagerPage(site, "alice", "alice1"));
            _bob = new Lazy<FileManagerPage>(() => new FileManagerPage(site, "bob", "bob1"));
        }

        private FileManagerPage Alice => _alice.Value;

        private string Work(params string[] parts) => Path.Combine(new[] { _site.WorkFolder }.Concat(parts).ToArray());

        /// <summary>
        /// Creates any missing parent folders under Work and returns the relative path, so a test
        /// can write and name a file in one step.
        /// </summary>
        private string Write(string relativePath, string content = "data")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Work(relativePath)));
            File.WriteAllText(Work(relativePath), content);
            return relativePath;
        }

        private void AssertLogged(string user, EventTypes type, params string[] parts)
        {
            // Passes if any of the user's events of that type has a description containing every
            // given part.
            Assert.Contains(_site.Events(user, type), d => parts.All(d.Contains));
        }

        [Fact]
        public void MainPage_HostsTheFileManagerOverTheUsersRootFolders_WithAdministrationOnlyForAdministrators()
        {
            // The instance id is expected to be 20 word characters.
            Assert.Matches("<div class=\"GleamTech FileManager\"[^>]*data-instanceID=\"\\w{20}\"", Alice.Page);
            // The Work root is offered with the full permission set as its data-permissions value.
            Assert.Contains("<div data-name=\"Work\" data-permissions=\"" + (int)PermissionSetType.Full + "\"", Alice.Page);
            Assert.DoesNotContain("data-name=\"Limited\"", Alice.Page);
            Assert.DoesNotContain("AdministrationLink", Alice.Page);
            Assert.Contains("action.ashx/Logout", Alice.Page);

            // A browser whose copy of a resource is outdated gets it again; one whose copy is current gets 304.
            var resource = WebUtility.HtmlDecode(Regex.Match(Alice.Page, "\"([^\"]*FileManagerResource\\.ashx[^\"]*)\"").Groups[1].Value);
            using (var browser = _site.NewClient())
            {
                var outdated = new HttpRequestMessage(HttpMethod.Get, resource);
                // The ETag "0" does not match the resource, so the full response comes back; the
                // second request uses the ETag of a fresh GET and gets 304.
                outdated.Headers.TryAddWithoutValidation("If-None-Match", "\"0\"");
                Assert.Equal(HttpStatusCode.OK, browser.SendAsync(outdated).Result.StatusCode);
                var current = new HttpRequestMessage(HttpMethod.Get, resource);
                current.Headers.TryAddWithoutValidation("If-None-Match", browser.GetAsync(resource).Result.Headers.ETag.Tag);
                Assert.Equal(HttpStatusCode.NotModified, browser.SendAsync(current).Result.StatusCode);
            }

            // The administrator is the account the wizard created with AdministratorPassword; it
            // sees the administration link and the wizard's root folder.
            var admin = new FileManagerPage(_site, "admin", FileVistaSite.AdministratorPassword);
            Assert.Contains("id=\"AdministrationLink\" href=\"/administration.aspx\"", admin.Page);
            Assert.Contains("data-name=\"Test Root Folder\"", admin.Page);
        }

        [Fact]
        public void ListFolder_ListsTheFolder_AndIsLoggedAsBrowse()
        {
            Write("listed/one.txt");
            Directory.CreateDirectory(Work("listed", "inner"));

            var result = Alice.Call("ListFolder", new { rootFolderIndex = 0, path = "listed", isRefresh = false });

            Assert.Equal(HttpStatusCode.OK, result.Status);
            // A folder is listed as an array starting with its name, and a file's name appears as
            // a JSON string.
            Assert.Contains("[\"inner\"", result.Body);
            Assert.Contains("\"one.txt\"", result.Body);
            AssertLogged("alice", EventTypes.Browse, "Work/listed");
        }

        [Fact]
        public void TraverseFolder_GivesTheSubfolders()
        {
            // FileVista logs no event for it (its Expanded handler is empty).
            Directory.CreateDirectory(Work("tree", "branch", "leaf"));

            var result = Alice.Call("TraverseFolder", new { rootFolderIndex = 0, path = "tree", isRefresh = false });

            // The reply is compared whole, so any change in its shape fails the test.
            Assert.Equal("{\"Folders\":[[\"branch\",null,null,\"true\"]]}", result.Body);
        }

        [Fact]
        public void CreateFolder_MakesTheFolder_AndIsLoggedAsCreate()
        {
            // The reply is the created folder's name as a JSON string.
            Assert.Equal("\"made\"", Alice.Call("CreateFolder", new { rootFolderIndex = 0, path = "", folderName = "made" }).Body);

            Assert.True(Directory.Exists(Work("made")));
            // Event descriptions put each label on its own line and each value on the next,
            // indented with a tab.
            AssertLogged("alice", EventTypes.Create, "Created Folder: \n\tmade");
        }

        [Fact]
        public void Rename_RenamesTheItem_AndIsLoggedAsRename()
        {
            Write("old-name.txt");

            Assert.Equal("\"new-name.txt\"", Alice.Call("Rename", new { rootFolderIndex = 0, path = "", itemName = "old-name.txt", itemNewName = "new-name.txt" }).Body);

            Assert.True(File.Exists(Work("new-name.txt")));
            Assert.False(File.Exists(Work("old-name.txt")));
            AssertLogged("alice", EventTypes.Rename, "old-name.txt", "new-name.txt");
        }

        [Fact]
        public void Delete_DeletesTheItems_AndIsLoggedAsDelete()
        {
            Write("gone/x.txt");
            Write("gone.txt");

            Assert.Equal(HttpStatusCode.OK, Alice.Call("Delete", new { rootFolderIndex = 0, path = "", itemNames = new[] { "gone", "gone.txt" } }).Status);

            Assert.False(Directory.Exists(Work("gone")));
            Assert.False(File.Exists(Work("gone.txt")));
            // Each name sits on its own tab-indented line, so "\tgone\n" cannot be matched inside
            // "\tgone.txt\n".
            AssertLogged("alice", EventTypes.Delete, "\tgone\n", "\tgone.txt\n");
        }

        [Fact]
        public void Copy_CopiesTheItemsToTheTarget_AndIsLoggedAsCopy()
        {
            Write("copied.txt", "copy me");
            Directory.CreateDirectory(Work("copies"));

            Assert.Equal(HttpStatusCode.OK, Alice.Call("Copy", new { rootFolderIndex = 0, path = "", targetRootFolderIndex = 0, targetPath = "copies", itemNames = new[] { "copied.txt" } }).Status);

            Assert.Equal("copy me", File.ReadAllText(Work("copies", "copied.txt")));
            Assert.True(File.Exists(Work("copied.txt")));
            // The logged target is the root folder's name joined with the relative path.
            AssertLogged("alice", EventTypes.Copy, "Path: \n\tWork/copies", "copied.txt");
        }

        [Fact]
        public void Move_MovesTheItemsToTheTarget_AndIsLoggedAsMove()
        {
            Write("moved.txt");
            Directory.CreateDirectory(Work("moves"));

            Assert.Equal(HttpStatusCode.OK, Alice.Call("Move", new { rootFolderIndex = 0, path = "", targetRootFolderIndex = 0, targetPath = "moves", itemNames = new[] { "moved.txt" } }).Status);

            Assert.True(File.Exists(Work("moves", "moved.txt")));
            Assert.False(File.Exists(Work("moved.txt")));
            AssertLogged("alice", EventTypes.Move, "Path: \n\tWork/moves", "moved.txt");
        }

        [Fact]
        public void AddToZip_WritesTheZip_AndIsLoggedAsCompress()
        {
            Write("zipped/a.txt", "zipped content");

            Assert.Equal(HttpStatusCode.OK, Alice.Call("AddToZip", new { rootFolderIndex = 0, path = "", itemNames = new[] { "zipped" }, zipFileName = "zipped.zip" }).Status);

            // The entry is found by its Name rather than FullName, so the folder prefix inside the
            // zip does not matter.
            using (var zip = ZipFile.OpenRead(Work("zipped.zip")))
                Assert.Equal("zipped content", new StreamReader(zip.Entries.Single(e => e.Name == "a.txt").Open()).ReadToEnd());
            AssertLogged("alice", EventTypes.Compress, "Zip File: \n\tzipped.zip");
        }

        [Fact]
        public void ExtractZip_ExtractsIntoTheSubfolder_AndIsLoggedAsExtract()
        {
            using (var zip = ZipFile.Open(Work("archive.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("inside.txt").Open()))
                writer.Write("extracted");

            // The archive's entries are expected inside a new folder named by folderName.
            Assert.Equal(HttpStatusCode.OK, Alice.Call("ExtractZip", new { rootFolderIndex = 0, path = "", zipFileName = "archive.zip", folderName = "unzipped" }).Status);

            Assert.Equal("extracted", File.ReadAllText(Work("unzipped", "inside.txt")));
            AssertLogged("alice", EventTypes.Extract, "Archive File: \n\tarchive.zip", "unzipped");
        }

        [Fact]
        public void Download_SendsTheFile_AndIsLoggedAsDownload()
        {
            Write("fetch.txt", "downloaded content");

            var file = new { rootFolderIndex = 0, path = "", fileName = "fetch.txt", openInBrowser = false };
            Assert.Equal("downloaded content", Encoding.UTF8.GetString(Alice.Download("Download", file)));
            // Two ranges come as parts of one multipart body, as long as its Content-Length says; a range
            // asked of a copy that has changed since (its If-Range ETag is outdated) gets the whole file.
            var parts = Encoding.UTF8.GetString(Alice.Download("Download", file, "bytes=0-1,3-4", null, HttpStatusCode.PartialContent));
            // "downloaded content" is 18 bytes; bytes 0-1 are "do" and bytes 3-4 are "nl", each in
            // its own part after a Content-Range line.
            Assert.Contains("Content-Range: bytes 0-1/18 \r\n\r\ndo\r\n", parts);
            Assert.Contains("Content-Range: bytes 3-4/18 \r\n\r\nnl\r\n", parts);
            // The If-Range value "0" does not match the file, so the range is ignored and the
            // whole file comes back with the default 200.
            Assert.Equal("downloaded content", Encoding.UTF8.GetString(Alice.Download("Download", file, "bytes=0-4", "\"0\"")));
            AssertLogged("alice", EventTypes.Download, "Download File Name: \n\tfetch.txt");
        }

        [Fact]
        public void DownloadAsZip_SendsTheItemsAsOneZip_AndIsLoggedAsDownload()
        {
            Write("bundle/one.txt", "1");
            Write("two.txt", "2");

            var bytes = Alice.Download("DownloadAsZip", new { rootFolderIndex = 0, path = "", itemNames = new[] { "bundle", "two.txt" }, zipFileName = "bundle.zip" });

            using (var zip = new ZipArchive(new MemoryStream(bytes)))
                Assert.Equal(new[] { "bundle/one.txt", "two.txt" }, zip.Entries.Where(e => e.Name != "").Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n));
            // One Download event names the zip and lists each item on its own line.
            AssertLogged("alice", EventTypes.Download, "Download File Name: \n\tbundle.zip", "\tbundle\n", "\ttwo.txt\n");
        }

        [Fact]
        public void ValidateUpload_AcceptsAnUploadTheFolderAllows()
        {
            // A 10-byte file in the Work root is within every limit, so the reply is "true".
            Assert.Equal("true", Alice.Call("ValidateUpload", new { rootFolderIndex = 0, path = "", fileName = "new.txt", fileSize = 10 }).Body);
        }

        [Fact]
        public void UploadThroughTheUploadModule_IsAnsweredUploadFailed_BecauseTheSavingStepsStringsAreHidden_AndIsLoggedAsFailure()
        {
            // The upload handler answers with "UploadFailed:" text, writes no file and logs a
            // Failure for the Upload action on the Work root.
            var answer = Alice.Upload("", "uploaded.txt", "upload");

            Assert.StartsWith("UploadFailed:", answer.Trim());
            Assert.Contains("String 44663 of the string table is not available", answer);
            Assert.False(File.Exists(Work("uploaded.txt")));
            AssertLogged("alice", EventTypes.Failure, "Failed Action: \n\tUpload\nPath: \n\tWork\n");
        }

        [Fact]
        public void AUserWhoseEntryDeniesDelete_IsRefused()
        {
            File.WriteAllText(Path.Combine(_site.LimitedFolder, "kept.txt"), "k");

            // The Limited entry denies Delete, so the action answers 500, the file stays and a
            // Failure names the action and root.
            var result = _bob.Value.Call("Delete", new { rootFolderIndex = 0, path = "", itemNames = new[] { "kept.txt" } });

            Assert.Equal(HttpStatusCode.InternalServerError, result.Status);
            Assert.True(File.Exists(Path.Combine(_site.LimitedFolder, "kept.txt")));
            AssertLogged("bob", EventTypes.Failure, "Failed Action: \n\tDelete\nPath: \n\tLimited\n");
        }

        [Fact]
        public void TheQuota_IsEnforcedOnUploadAndCopy()
        {
            // Trace: big.dat holds 1500 bytes; copying it would make 3000 and a 1000-byte upload
            // 2500, both over 2 KB whether a KB is 1000 or 1024 bytes, while 100 more makes 1600
            // and fits.
            File.WriteAllBytes(Path.Combine(_site.LimitedFolder, "big.dat"), new byte[1500]);
            Directory.CreateDirectory(Path.Combine(_site.LimitedFolder, "sub"));

            var copy = _bob.Value.Call("Copy", new { rootFolderIndex = 0, path = "", targetRootFolderIndex = 0, targetPath = "sub", itemNames = new[] { "big.dat" } });
            var upload = _bob.Value.Call("ValidateUpload", new { rootFolderIndex = 0, path = "", fileName = "more.dat", fileSize = 1000 });

            Assert.Equal(HttpStatusCode.InternalServerError, copy.Status);
            Assert.Equal(HttpStatusCode.InternalServerError, upload.Status);
            Assert.False(File.Exists(Path.Combine(_site.LimitedFolder, "sub", "big.dat")));
            Assert.Equal("true", _bob.Value.Call("ValidateUpload", new { rootFolderIndex = 0, path = "", fileName = "small.dat", fileSize = 100 }).Body);
        }

        [Fact]
        public void ADeniedFileType_IsRefusedAndNotListed()
        {
            File.WriteAllText(Path.Combine(_site.LimitedFolder, "tool.txt"), "t");
            File.WriteAllText(Path.Combine(_site.LimitedFolder, "hidden.exe"), "h");

            // Renaming to .exe is refused and the file keeps its name; hidden.exe exists on disk
            // yet must be missing from the listing.
            Assert.Equal(HttpStatusCode.InternalServerError, _bob.Value.Call("Rename", new { rootFolderIndex = 0, path = "", itemName = "tool.txt", itemNewName = "tool.exe" }).Status);
            Assert.Equal(HttpStatusCode.InternalServerError, _bob.Value.Call("ValidateUpload", new { rootFolderIndex = 0, path = "", fileName = "setup.exe", fileSize = 10 }).Status);
            Assert.True(File.Exists(Path.Combine(_site.LimitedFolder, "tool.txt")));
            Assert.DoesNotContain("hidden.exe", _bob.Value.Call("ListFolder", new { rootFolderIndex = 0, path = "", isRefresh = false }).Body);
        }

        [Fact]
        public void APathWithParentSegments_DoesNotLeaveTheRoot()
        {
            // From the Work folder, ".." is TempFolder and "../.." its parent; both actions must
            // be refused, and the final checks cover a folder created one or two levels up.
            Assert.Equal(HttpStatusCode.InternalServerError, Alice.Call("ListFolder", new { rootFolderIndex = 0, path = "../..", isRefresh = false }).Status);
            Assert.Equal(HttpStatusCode.InternalServerError, Alice.Call("CreateFolder", new { rootFolderIndex = 0, path = "../..", folderName = "escaped" }).Status);

            Assert.False(Directory.Exists(Path.Combine(_site.TempFolder, "..", "escaped")));
            Assert.False(Directory.Exists(Path.Combine(_site.TempFolder, "escaped")));
        }

        [Fact]
        public void ACloudRootFolder_RefusesItsActions_AndReachesNothingOnTheServersDisk()
        {
            var carol = new FileManagerPage(_site, "carol", "carol1");

            // Listing and downloading on the cloud root must both fail with the same reply, a
            // message whose quotes are escaped inside the JSON body.
            var list = carol.Call("ListFolder", new { rootFolderIndex = 0, path = "/etc", isRefresh = false });
            var download = carol.Call("Download", new { rootFolderIndex = 0, path = "/etc", fileName = "passwd", openInBrowser = false });

            Assert.Equal(HttpStatusCode.InternalServerError, list.Status);
            Assert.Contains("\\\"Cloud\\\" is not a folder on this server", list.Body);
            Assert.Equal(list.Body.Trim(), download.Body.Trim());
        }
    }
}
