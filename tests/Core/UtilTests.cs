/*
 * Exercises GleamTech helpers through xUnit: case-sensitive enum parsing, splitting a URL into
 * parts, temporary files and streams that vanish once disposed, zipping a mix of folders and
 * files, trimming strings across an object graph with a cycle, and a trace listener writing to a
 * file. Each test stands alone. The tests that touch the disk build a folder under the system temp
 * path, named with a GUID, and delete it at the end.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GleamTech.IO;
using GleamTech.Util;
using GleamTech.Zip;
using Xunit;

namespace Tests.Core
{
    public class UtilTests
    {
        [Fact]
        public void EnumParse_HonoursCaseOption()
        {
            // With ignoreCase true, lowercase "friday" maps to Friday. The next assertion shows
            // that passing false rejects the same text with an ArgumentException or a subclass of
            // it.
            Assert.Equal(DayOfWeek.Friday, Enum<DayOfWeek>.Parse("friday", true));
            Assert.ThrowsAny<ArgumentException>(() => Enum<DayOfWeek>.Parse("friday", false));
            // For an unknown name, TryParse reports failure instead of throwing.
            Assert.False(Enum<DayOfWeek>.TryParse("Funday", out _));
            Assert.True(Enum<DayOfWeek>.TryParse("MONDAY", true, out var day));
            Assert.Equal(DayOfWeek.Monday, day);
        }

        [Fact]
        public void UrlString_SplitsParts()
        {
            // The expected parts drop their separators: protocol without "://", port kept as a
            // string, path without its leading slash, query without "?" and hash without "#".
            var url = new UrlString("https://example.test:8080/a/b.aspx?x=1#top");

            Assert.Equal("https", url.Protocol);
            Assert.Equal("example.test", url.Host);
            Assert.Equal("8080", url.Port);
            Assert.Equal("a/b.aspx", url.Path);
            Assert.Equal("x=1", url.Query);
            Assert.Equal("top", url.Hash);
        }

        [Fact]
        public void TemporaryFolder_FilesAndStreamsAreRemovedAfterUse()
        {
            // A GUID in "N" format is 32 hex digits with no hyphens, so each run gets its own root
            // folder.
            var root = Path.Combine(Path.GetTempPath(), "gt-tests-" + Guid.NewGuid().ToString("N"));
            var folder = new TemporaryFolder(root).GetSubfolder("sub");
            // Disposing the access handle straight away still leaves the subfolder on disk, as the
            // next assertion checks.
            using (folder.Access()) { }
            Assert.True(Directory.Exists(folder.Path));

            string streamPath;
            // Three bytes are copied into a temporary file stream. Once that stream is disposed,
            // its backing file no longer exists.
            using (var stream = folder.CreateStreamFrom(new MemoryStream(new byte[] { 1, 2, 3 })))
            {
                streamPath = stream.Name;
                Assert.Equal(3, stream.Length);
            }
            Assert.False(File.Exists(streamPath));

            // The extension is given without a dot, and FileInfo reports it with one. Disposing
            // the file removes it from disk.
            var file = folder.GetFile("txt");
            File.WriteAllText(file.FileInfo.FullName, "x");
            Assert.Equal(".txt", file.FileInfo.Extension);
            file.Dispose();
            Assert.False(File.Exists(file.FileInfo.FullName));
            Directory.Delete(root, true);
        }

        [Fact]
        public void QuickZip_ZipsFoldersUnderTheirNameAndFilesAtTheRoot()
        {
            var root = Path.Combine(Path.GetTempPath(), "gt-zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "docs", "a"));
            File.WriteAllText(Path.Combine(root, "docs", "a", "b.txt"), "inner");
            File.WriteAllText(Path.Combine(root, "top.txt"), "top");
            var zipFile = Path.Combine(root, "out.zip");

            // A folder, a plain file and a path that does not exist are zipped together. The
            // missing path adds no entry and does not stop the call.
            QuickZip.Zip(zipFile, new[] { Path.Combine(root, "docs"), Path.Combine(root, "top.txt"), Path.Combine(root, "missing") });

            using (var zip = ZipFile.OpenRead(zipFile))
            {
                // Separators are normalised to "/" and the names sorted, so the comparison does
                // not depend on entry order or path style.
                var names = zip.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "docs/a/b.txt", "top.txt" }, names);
                using (var reader = new StreamReader(zip.GetEntry("top.txt").Open()))
                    Assert.Equal("top", reader.ReadToEnd());
            }
            Directory.Delete(root, true);
        }

        public class Node
        {
            public string Name { get; set; }
            public Node Parent { get; set; }
            public System.Collections.Generic.List<string> Tags { get; set; }
        }

        [Fact]
        public void TrimStringProperties_WithNested_TrimsAGraphWithABackReferenceAndAList()
        {
            var root = new Node { Name = " root " };
            var child = new Node { Name = " child ", Parent = root, Tags = new System.Collections.Generic.List<string> { " a " } };
            // Setting this back reference makes a cycle (root to child to root). The nested trim
            // has to finish despite it.
            root.Parent = child;

            // TrimStringProperties returns the same instance that it trimmed.
            Assert.Same(root, root.TrimStringProperties(true));
            Assert.Equal(("root", "child"), (root.Name, child.Name));
        }

        [Fact]
        public void TextFileTraceListener_WritesATraceEventBeforeAnythingElseOpenedItsFile()
        {
            // The log sits in a folder that does not exist yet. The file only appears once the
            // listener writes the first event.
            var file = Path.Combine(Path.GetTempPath(), "gt-trace-" + Guid.NewGuid().ToString("N"), "trace.log");
            var source = new System.Diagnostics.TraceSource("gt-trace", System.Diagnostics.SourceLevels.All);
            var listener = new GleamTech.Diagnostics.TextFileTraceListener(file);
            source.Listeners.Add(listener);

            source.TraceEvent(System.Diagnostics.TraceEventType.Warning, 1, "first line\nsecond line");
            // Close releases the file so that ReadAllText can open it.
            listener.Close();

            var text = File.ReadAllText(listener.File);
            // The event type appears in brackets, and both lines of the multi-line message are
            // written.
            Assert.Contains("[Warning]", text);
            Assert.Contains("first line", text);
            Assert.Contains("second line", text);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
