/*
 * Tests the file-system layer in three parts. Location strings parse into typed locations and are
 * written back in plain, secured (key-encrypted) and censored forms. A physical file system is
 * driven through create, list, rename, copy, move and delete inside a temporary folder. FileCache
 * stores generated output on disk, keyed by a source file and its variations, and expires and
 * trims it by age. Each test gets its own GUID-named folder under the temp path, and Dispose
 * deletes it.
 */
using System;
using System.IO;
using System.Linq;
using GleamTech.Caching;
using GleamTech.FileSystems;
using GleamTech.FileSystems.Physical;
using GleamTech.Security;
using Xunit;

namespace Tests.Core
{
    public class FileSystemTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder. The "N"
        /// format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fs-tests", Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The Location test never creates the folder, so the folder is only deleted when it
            // exists.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void Location_ParsesAndWritesItsSecuredAndCensoredForms()
        {
            var location = Location.Parse("Type=Physical; Path=C:\\Files; UserName=DOMAIN\\ann; Password=\"p;w=d\"; LogonType=NewCredentials");

            var physical = Assert.IsType<PhysicalLocation>(location);
            Assert.Equal("C:\\Files", physical.Path);
            Assert.Equal("p;w=d", physical.Password);
            Assert.Equal(LogonType.NewCredentials, physical.LogonType);

            // The secured form must hide the password. ParseSecured with the same key must restore
            // both the password and the user name, and the plain ToString must be the same before
            // and after.
            var secured = location.ToSecuredString("key");
            Assert.DoesNotContain("p;w=d", secured);
            var restored = (PhysicalLocation)Location.ParseSecured(secured, "key");
            Assert.Equal("p;w=d", restored.Password);
            Assert.Equal("DOMAIN\\ann", restored.UserName);
            Assert.Equal(location.ToString(), restored.ToString());
            // Parsing ToString's output gives the same text again, so ToString must quote the
            // password again.
            Assert.Equal(location.ToString(), Location.Parse(location.ToString()).ToString());

            // The censored form drops the password but keeps the user name.
            var censored = location.ToCensoredString();
            Assert.DoesNotContain("p;w=d", censored);
            Assert.Contains("DOMAIN\\ann", censored);

            // A bare string cast to Location becomes a PhysicalLocation with that path, without
            // any Type key.
            Assert.Equal("/srv/files", Assert.IsType<PhysicalLocation>((Location)"/srv/files").Path);
        }

        [Fact]
        public void PhysicalFileSystem_CreatesListsRenamesCopiesMovesAndDeletes()
        {
            // The GUID folder does not exist yet; Create makes it before anything is written.
            using (var fileSystem = new PhysicalLocation { Path = _folder }.GetFileSystem())
            {
                fileSystem.Create();
                // Creating docs\sub also creates docs, as the listing of docs below shows.
                fileSystem.CreateFolder("docs\\sub");
                using (var writer = new StreamWriter(fileSystem.CreateFile("docs\\a.txt")))
                    writer.Write("hello");

                // TopOnly lists both files and folders directly under docs. The names are sorted
                // so that listing order does not matter.
                Assert.Equal(new[] { "a.txt", "sub" }, fileSystem.GetEntries(FolderSearchOption.TopOnly, "docs").Select(e => e.Name).OrderBy(n => n));
                // All searches every level. RelativeName is relative to the root, and its
                // separator is changed to '/' before comparing.
                Assert.Equal(new[] { "docs/a.txt" }, fileSystem.GetFiles(FolderSearchOption.All).Select(f => f.RelativeName.Replace('\\', '/')));

                // RenameFile takes only the new name and keeps the file in the same folder, so
                // docs\a.txt becomes docs\b.txt.
                fileSystem.RenameFile("docs\\a.txt", "b.txt");
                // Copy and move take a target file system (here the same one) and a path relative
                // to it. After the move only the copy remains under docs, and b.txt sits at the
                // root as d.txt.
                fileSystem.CopyFile("docs\\b.txt", fileSystem, "docs\\sub\\c.txt");
                fileSystem.MoveFile("docs\\b.txt", fileSystem, "d.txt");
                Assert.False(fileSystem.FileExists("docs\\b.txt"));
                // The size is 5 because StreamWriter's default UTF-8 encoding writes "hello" as 5
                // bytes with no byte order mark.
                Assert.Equal(5, fileSystem.GetFile("docs\\sub\\c.txt").Size);
                using (var reader = new StreamReader(fileSystem.OpenFile("d.txt", FileAccessOption.Read)))
                    Assert.Equal("hello", reader.ReadToEnd());

                fileSystem.DeleteFile("docs\\sub\\c.txt");
                fileSystem.DeleteFolder("docs\\sub");
                Assert.False(fileSystem.FolderExists("docs\\sub"));
                // A missing file is reported as a FileSystemException whose Kind is FileNotFound.
                var error = Assert.Throws<FileSystemException>(() => fileSystem.GetFile("docs\\missing.txt"));
                Assert.Equal(FileSystemExceptionKind.FileNotFound, error.Kind);
            }
        }

        [Fact]
        public void FileCache_AddsGetsAndExpiresItems()
        {
            var cache = new FileCache(_folder);
            var source = new FileCacheSourceKey("report.docx", 100, new DateTime(2026, 1, 1), null);
            var pdfKey = new FileCacheKey(source, "pdf", null, new[] { "options 1" });
            var calls = 0;

            // GetOrAdd runs the writer only when the key is missing. The first call writes the
            // single byte 42. The second call finds the item, so calls stays at 1 and the item's
            // Size is 1.
            cache.GetOrAdd(pdfKey, stream => { calls++; stream.WriteByte(42); });
            var item = cache.GetOrAdd(pdfKey, stream => calls++);
            Assert.Equal(1, calls);
            Assert.Equal(1, item.Size);
            // The key's ToString parses back into a key that finds the same item.
            using (var stream = cache.Get(FileCacheKey.Parse(pdfKey.ToString())).OpenRead())
                Assert.Equal(42, stream.ReadByte());

            // Other expected variation keys name the same file but make it stale.
            Assert.Null(cache.Get(new FileCacheKey(source, "pdf", null, new[] { "options 2" })));
            // This key is built with three arguments and "options 2", and its Value differs from
            // pdfKey's.
            Assert.NotEqual(pdfKey.Value, new FileCacheKey(source, "pdf", new[] { "options 2" }).Value);

            // A MaxAge of 1 ms followed by a 20 ms sleep makes the item older than MaxAge, so Get
            // returns null. Trim then has to remove the expired file, leaving no file directly in
            // the folder.
            cache.MaxAge = TimeSpan.FromMilliseconds(1);
            System.Threading.Thread.Sleep(20);
            Assert.Null(cache.Get(pdfKey));
            cache.Trim();
            Assert.Empty(Directory.GetFiles(_folder));
        }
    }
}
