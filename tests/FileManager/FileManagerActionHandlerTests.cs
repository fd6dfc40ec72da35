/*
 * Runs checks against FileManagerActionHandler inside a separate application domain: each xUnit
 * test only forwards to a method of Requests, which is created in that domain and reached through
 * a proxy. The Requests constructor sets up what an ASP.NET host would give a request (application
 * paths, an HttpContext over SimpleWorkerRequest and in-process session state), then creates two
 * root folders and a file outside both. Each check first renders a FileManager control so its
 * state is saved in the session under its InstanceID. It then calls handler actions with that ID
 * and asserts on the exceptions, the files on disk and the control's Failed events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using GleamTech.Web.UI;
using Xunit;

namespace Tests.FileManager
{
    /// <summary>
    /// The rules the file manager's actions rest on, through FileManagerActionHandler as a request
    /// reaches it: an HttpContext over SimpleWorkerRequest with session state, holding the state that
    /// the page's FileManager control saves. The actions over HTTP are tested with FileVista's main page.
    /// </summary>
    public class FileManagerActionHandlerTests : IDisposable
    {
        // ASP.NET's configuration system takes over the application domain's configuration once
        // System.Web is used like this, so the requests run in an application domain of their own.
        private readonly AppDomain domain = AppDomain.CreateDomain("FileManagerRequests", null, AppDomain.CurrentDomain.SetupInformation);
        /// <summary>
        /// A proxy, so every call on it runs in the other domain.
        /// </summary>
        private readonly Requests requests;

        public FileManagerActionHandlerTests()
        {
            // Loads this test assembly into the new domain and creates Requests there; because
            // Requests derives from MarshalByRefObject, unwrapping yields a proxy rather than a
            // copy.
            requests = (Requests)domain.CreateInstanceAndUnwrap(typeof(Requests).Assembly.FullName, typeof(Requests).FullName);
        }

        public void Dispose()
        {
            // Requests must clean up before the domain is unloaded, because calls into an unloaded
            // domain fail.
            requests.Dispose();
            AppDomain.Unload(domain);
        }

        [Fact]
        public void PathWithParentSegmentsDoesNotLeaveTheRoot() { requests.PathWithParentSegmentsDoesNotLeaveTheRoot(); }

        [Fact]
        public void DeniedPermissionIsRefused() { requests.DeniedPermissionIsRefused(); }

        [Fact]
        public void QuotaIsEnforced() { requests.QuotaIsEnforced(); }

        [Fact]
        public void DeniedFileTypeIsRefused() { requests.DeniedFileTypeIsRefused(); }

        public class Requests : MarshalByRefObject, IDisposable
        {
            /// <summary>
            /// Used as the full permission set of a root; single permissions are removed from it
            /// with &amp; ~.
            /// </summary>
            private const FileManagerPermissions AllPermissions = (FileManagerPermissions)8191;

            /// <summary>
            /// Per-instance folder holding app, root, other and outside.txt, so outside.txt sits
            /// one level above root.
            /// </summary>
            private readonly string tempPath = Path.Combine(Path.GetTempPath(), "FileManagerTests-" + Guid.NewGuid().ToString("N"));
            private readonly string rootPath;
            private readonly string otherRootPath;
            private readonly FileManagerActionHandler handler = new FileManagerActionHandler();
            /// <summary>
            /// Collects the FailedAction of every Failed event in the order the events are raised.
            /// </summary>
            private readonly List<FileManagerFailedAction> failedActions = new List<FileManagerFailedAction>();

            public Requests()
            {
                // The application's paths, as ASP.NET's host sets them for its application domain.
                var appPath = Directory.CreateDirectory(Path.Combine(tempPath, "app")).FullName;
                AppDomain.CurrentDomain.SetData(".appPath", appPath + "/");
                AppDomain.CurrentDomain.SetData(".appVPath", "/");

                // The request targets FileManager.ashx at the application root with an empty
                // query, and its output goes to a throwaway StringWriter.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", appPath, "FileManager.ashx", "", new StringWriter()));
                // In order: a 20-minute timeout, a new session, cookie mode, in-process state and
                // not read-only; the handler reads the state that Render saves into this session.
                SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("session",
                    new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));

                rootPath = Directory.CreateDirectory(Path.Combine(tempPath, "root")).FullName;
                otherRootPath = Directory.CreateDirectory(Path.Combine(tempPath, "other")).FullName;
                File.WriteAllText(Path.Combine(rootPath, "a.txt"), "a");
                // 3000 bytes exceed a 2 KB quota whether a KB counts 1000 or 1024 bytes; a.txt, at
                // one byte, fits.
                File.WriteAllBytes(Path.Combine(rootPath, "big.txt"), new byte[3000]);
                File.WriteAllText(Path.Combine(tempPath, "outside.txt"), "outside");
            }

            public void Dispose()
            {
                HttpContext.Current = null;
                Directory.Delete(tempPath, true);
            }

            /// <summary>
            /// What the page does when it renders the control: the control saves its state (SetState, run
            /// by OnPreRender) in the session under its InstanceID.
            /// </summary>
            private string Render(params FileManagerRootFolder[] rootFolders)
            {
                var fileManager = new GleamTech.Web.UI.FileManager();
                fileManager.RootFolders.AddRange(rootFolders);
                // Attached before the state is saved, so failures of the handler's actions for
                // this InstanceID land in failedActions.
                fileManager.Failed += (sender, e) => failedActions.Add(e.FailedAction);
                // SetState is non-public and normally runs in OnPreRender, so it's called through
                // reflection because no page lifecycle runs here.
                typeof(GleamTech.Web.UI.FileManager).GetMethod("SetState", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fileManager, null);
                return fileManager.InstanceID;
            }

            public void PathWithParentSegmentsDoesNotLeaveTheRoot()
            {
                var instanceID = Render(new FileManagerRootFolder("Root", rootPath, AllPermissions, true, 0, QuotaUnit.KB, ""));

                // Parent segments that climb above the root must be refused with
                // ArgumentException, both when listing and when deleting outside.txt one level up.
                Assert.Throws<ArgumentException>(() => handler.ListFolder(instanceID, 0, "../..", false));
                Assert.Throws<ArgumentException>(() => handler.Delete(instanceID, 0, "..", new[] { "outside.txt" }));
                Assert.True(File.Exists(Path.Combine(tempPath, "outside.txt")));
                // Each refusal raises Failed once with its own action, in call order.
                Assert.Equal(new[] { FileManagerFailedAction.List, FileManagerFailedAction.Delete }, failedActions.ToArray());
            }

            public void DeniedPermissionIsRefused()
            {
                // Every permission except Delete.
                var instanceID = Render(new FileManagerRootFolder("Root", rootPath, AllPermissions & ~FileManagerPermissions.Delete, true, 0, QuotaUnit.KB, ""));

                // The delete is refused with ApplicationException, a.txt stays, and exactly one
                // Delete failure is reported.
                Assert.Throws<ApplicationException>(() => handler.Delete(instanceID, 0, "", new[] { "a.txt" }));
                Assert.True(File.Exists(Path.Combine(rootPath, "a.txt")));
                Assert.Equal(new[] { FileManagerFailedAction.Delete }, failedActions.ToArray());
            }

            public void QuotaIsEnforced()
            {
                // Quota is set through the string property on the second root, which has index 1
                // because of the order passed to Render.
                var other = new FileManagerRootFolder("Other", otherRootPath, AllPermissions, true, 0, QuotaUnit.KB, "") { Quota = "2 KB" };
                var instanceID = Render(new FileManagerRootFolder("Root", rootPath, AllPermissions, true, 0, QuotaUnit.KB, ""), other);

                // Copying the 3000-byte big.txt into root 1, or validating a 3000-byte upload
                // there, exceeds 2 KB and is refused; nothing is written.
                Assert.Throws<ApplicationException>(() => handler.Copy(instanceID, 0, "", 1, "", new[] { "big.txt" }));
                Assert.Throws<ApplicationException>(() => handler.ValidateUpload(instanceID, 1, "", "upload.txt", 3000));
                Assert.False(File.Exists(Path.Combine(otherRootPath, "big.txt")));

                // A one-byte file fits under the quota, and Copy returns the names it copied.
                Assert.Equal(new[] { "a.txt" }, handler.Copy(instanceID, 0, "", 1, "", new[] { "a.txt" }));
                Assert.True(File.Exists(Path.Combine(otherRootPath, "a.txt")));
            }

            public void DeniedFileTypeIsRefused()
            {
                // The last argument is *.txt; only .txt names must be accepted.
                var instanceID = Render(new FileManagerRootFolder("Root", rootPath, AllPermissions, true, 0, QuotaUnit.KB, "*.txt"));

                // Both renaming to a.exe and uploading tool.exe are refused, and a.txt keeps its
                // name.
                Assert.Throws<ApplicationException>(() => handler.Rename(instanceID, 0, "", "a.txt", "a.exe"));
                Assert.Throws<ApplicationException>(() => handler.ValidateUpload(instanceID, 0, "", "tool.exe", 10));
                Assert.True(File.Exists(Path.Combine(rootPath, "a.txt")));
                // ValidateUpload returns true for an allowed name and size.
                Assert.True(handler.ValidateUpload(instanceID, 0, "", "notes.txt", 10));
            }
        }
    }
}
