/*
 * Checks the two cloud location types end to end: parsing of key/value location strings, including
 * quoted values that hold ';' or '=', their secured and censored string forms, and one shared
 * scenario of file and folder operations. The shared scenario takes a factory from a path to a
 * Location, so each emulator test class only supplies its endpoint and credentials. The xUnit
 * class fixtures start one local storage emulator per test class and hand its port to that
 * factory.
 */
using System;
using System.IO;
using System.Linq;
using GleamTech.FileSystems;
using GleamTech.FileSystems.AmazonS3;
using GleamTech.FileSystems.AzureBlob;
using Xunit;

namespace Tests.FileSystems
{
    public class CloudLocationTests
    {
        [Fact]
        public void CloudLocations_ParseAndWriteTheirSecuredAndCensoredForms()
        {
            // The secret is quoted because it holds ';' and '=', which would otherwise split it
            // into further key/value pairs; the next assertion checks that the quotes are removed
            // from the parsed value.
            var s3 = Assert.IsType<AmazonS3Location>(Location.Parse(
                "Type=AmazonS3; BucketName=files; Region=eu-west-1; AccessKeyId=AKID; SecretAccessKey=\"s;e=cret\"; Path=home\\ann"));
            Assert.Equal("s;e=cret", s3.SecretAccessKey);
            // GetRegions yields tuples whose second item is compared with the parsed Region, so
            // the parsed region must be one of the listed ones.
            Assert.Contains(AmazonS3Location.GetRegions(), region => region.Item2 == s3.Region);

            // Here a cast from string is used instead of Location.Parse, and it must still yield
            // the Azure type.
            var azure = Assert.IsType<AzureBlobLocation>((Location)"Type=AzureBlob; Container=files; AccountName=acc; AccountKey=\"k=y;\"; UseHttps=False");
            Assert.Equal("k=y;", azure.AccountKey);
            Assert.False(azure.UseHttps);

            foreach (var location in new Location[] { s3, azure })
            {
                // The two types keep their secret under different properties, so the loop picks
                // the one to search for.
                var secret = location == s3 ? s3.SecretAccessKey : azure.AccountKey;
                // The secured form made with the key "key" must not show the secret, yet
                // ParseSecured with the same key must give back a location with an equal ToString.
                var secured = location.ToSecuredString("key");
                Assert.DoesNotContain(secret, secured);
                Assert.Equal(location.ToString(), Location.ParseSecured(secured, "key").ToString());
                Assert.Equal(location.ToString(), Location.Parse(location.ToString()).ToString());
                // The censored form hides the secret but keeps the bucket or container name
                // "files".
                Assert.DoesNotContain(secret, location.ToCensoredString());
                Assert.Contains("files", location.ToCensoredString());
            }
        }

        /// <summary>
        /// The same operations as the physical file system's test, under a folder of the location.
        /// </summary>
        internal static void CreatesListsRenamesCopiesMovesAndDeletes(Func<string, Location> location)
        {
            // ToList makes the listing run inside the Throws delegate, so a location whose folder
            // does not exist must fail there with FolderNotFound.
            using (var missing = location("nobody").GetFileSystem())
                Assert.Equal(FileSystemExceptionKind.FolderNotFound, Assert.Throws<FileSystemException>(() => missing.GetFolders().ToList()).Kind);

            using (var fileSystem = location("home\\ann").GetFileSystem())
            {
                // Create comes first so that the location's folder exists before anything is
                // written under it.
                fileSystem.Create();
                fileSystem.CreateFolder("docs\\sub");
                using (var writer = new StreamWriter(fileSystem.CreateFile("docs\\a.txt")))
                    writer.Write("hello");

                // TopOnly lists only the direct children of docs; ordering by name makes the check
                // independent of the order the storage lists them in.
                Assert.Equal(new[] { "a.txt", "sub" }, fileSystem.GetEntries(FolderSearchOption.TopOnly, "docs").Select(e => e.Name).OrderBy(n => n));
                // The pattern "*.TXT" must match "a.txt", so the filter is expected to ignore
                // case; RelativeName is relative to the location's folder and uses backslashes.
                Assert.Equal(new[] { "docs\\a.txt" }, fileSystem.GetFiles(FolderSearchOption.All, null, "*.TXT").Select(f => f.RelativeName));
                Assert.True(fileSystem.GetFolder("docs").HasFolders);

                // Trace: a.txt becomes docs\b.txt, its copy becomes docs\sub\c.txt, and moving
                // b.txt leaves d.txt at the top; "hello" is 5 bytes, hence Size 5.
                fileSystem.RenameFile("docs\\a.txt", "b.txt");
                fileSystem.CopyFile("docs\\b.txt", fileSystem, "docs\\sub\\c.txt");
                fileSystem.MoveFile("docs\\b.txt", fileSystem, "d.txt");
                Assert.False(fileSystem.FileExists("docs\\b.txt"));
                Assert.Equal(5, fileSystem.GetFile("docs\\sub\\c.txt").Size);
                using (var reader = new StreamReader(fileSystem.OpenFile("d.txt", FileAccessOption.Read)))
                    Assert.Equal("hello", reader.ReadToEnd());

                // Dates are kept in the file's metadata.
                var accessed = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Local);
                // The date is set on one file object and read through a fresh GetFile, so it must
                // be stored with the file rather than only on the object.
                fileSystem.GetFile("d.txt").DateAccessed = accessed;
                Assert.Equal(accessed, fileSystem.GetFile("d.txt").DateAccessed);

                fileSystem.RenameFolder("docs", "papers");
                Assert.False(fileSystem.FolderExists("docs"));
                // sub still holds c.txt here, so deleting it must throw.
                Assert.Throws<FileSystemException>(() => fileSystem.DeleteFolder("papers\\sub"));
                fileSystem.DeleteFile("papers\\sub\\c.txt");
                // The folder must survive the deletion of its last file.
                Assert.True(fileSystem.FolderExists("papers\\sub"));
                fileSystem.DeleteFolder("papers\\sub");
                Assert.False(fileSystem.FolderExists("papers\\sub"));
                // The top level now holds only the moved file and the renamed folder.
                Assert.Equal(new[] { "d.txt", "papers" }, fileSystem.GetEntries().Select(e => e.Name).OrderBy(n => n));
                var error = Assert.Throws<FileSystemException>(() => fileSystem.GetFile("papers\\missing.txt"));
                Assert.Equal(FileSystemExceptionKind.FileNotFound, error.Kind);
            }
        }
    }

    public class AmazonS3FileSystemTests : IClassFixture<S3rverServer>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture, so one emulator serves them
        /// all.
        /// </summary>
        private readonly S3rverServer _server;

        public AmazonS3FileSystemTests(S3rverServer server)
        {
            _server = server;
        }

        [Fact]
        public void AmazonS3FileSystem_CreatesListsRenamesCopiesMovesAndDeletes()
        {
            // ServiceUrl points the client at the local s3rver port, which accepts these fixed
            // credentials.
            CloudLocationTests.CreatesListsRenamesCopiesMovesAndDeletes(path => new AmazonS3Location
            {
                BucketName = "files",
                Region = "us-east-1",
                AccessKeyId = "S3RVER",
                SecretAccessKey = "S3RVER",
                ServiceUrl = "http://127.0.0.1:" + _server.Port,
                Path = path
            });
        }
    }

    public class AzureBlobFileSystemTests : IClassFixture<AzuriteServer>
    {
        private readonly AzuriteServer _server;

        public AzureBlobFileSystemTests(AzuriteServer server)
        {
            _server = server;
        }

        [Fact]
        public void AzureBlobFileSystem_CreatesListsRenamesCopiesMovesAndDeletes()
        {
            // The account name is part of the endpoint's path, in the emulator's path style.
            CloudLocationTests.CreatesListsRenamesCopiesMovesAndDeletes(path => new AzureBlobLocation
            {
                Container = "files",
                AccountName = AzuriteServer.AccountName,
                AccountKey = AzuriteServer.AccountKey,
                BlobEndpoint = "http://127.0.0.1:" + _server.Port + "/" + AzuriteServer.AccountName,
                Path = path
            });
        }
    }
}
