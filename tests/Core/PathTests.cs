/*
 * Tests three path types. BackSlashPath handles Windows paths with drive, UNC and bracketed named
 * roots. ForwardSlashPath handles slash-separated paths with leading and trailing slashes.
 * PhysicalPath uses the running system's separator. Each result is cast to string to compare its
 * text.
 */
using GleamTech.IO;
using Xunit;

namespace Tests.Core
{
    public class PathTests
    {
        [Fact]
        public void BackSlashPath_AppendsParentsAndSplitsExtension()
        {
            var path = new BackSlashPath(@"C:\data\docs").Append(@"sub\report.tar.gz");

            Assert.Equal(@"C:\data\docs\sub\report.tar.gz", (string)path);
            Assert.Equal(@"C:\data\docs\sub", (string)path.Parent());
            Assert.Equal("report.tar.gz", path.FileName);
            // Only the last dot counts: "report.tar.gz" gives ".gz" as the extension and
            // "report.tar" as the name without it.
            Assert.Equal(".gz", path.Extension);
            Assert.Equal("gz", path.ExtensionWithoutDot);
            Assert.Equal("report.tar", path.FileNameWithoutExtension);
            // RelativePath drops the root "C:\" and keeps the rest.
            Assert.Equal(@"data\docs\sub\report.tar.gz", path.RelativePath);
            // Subpath(2) skips the first two parts after the root (data and docs) and keeps the
            // root, giving C:\ followed by sub\report.tar.gz.
            Assert.Equal(@"C:\sub\report.tar.gz", (string)path.Subpath(2));
        }

        [Fact]
        public void BackSlashPath_ParsesUncAndNamedRoots()
        {
            var unc = new BackSlashPath(@"\\server\share\folder\file.txt");
            Assert.Equal("file.txt", unc.FileName);
            // For a UNC path, the parent keeps \\server\share as its root.
            Assert.Equal(@"\\server\share\folder", (string)unc.Parent());

            var named = new BackSlashPath(@"[Root]:\a\b");
            // RootName is the text inside the brackets without them, and the relative path is what
            // follows ":\".
            Assert.Equal("Root", named.RootName);
            Assert.Equal(@"a\b", named.RelativePath);
        }

        [Fact]
        public void ForwardSlashPath_TrimsSlashesAndAppends()
        {
            var path = new ForwardSlashPath("/folder/sub/");

            Assert.True(path.HasTrailingSlash);
            Assert.Equal("folder/sub", (string)path.RemoveLeadingSlash().RemoveTrailingSlash());
            Assert.Equal("/folder/sub/file.js", (string)path.Append("file.js"));
            // "/folder/sub/" has 2 parts, so the leading and trailing slashes add no empty parts.
            Assert.Equal(2, path.PartsCount);
            // RemoveTrailingSlash lets the comparison hold whether or not Parent leaves a trailing
            // slash.
            Assert.Equal("/folder", (string)path.Parent().RemoveTrailingSlash());
        }

        [Fact]
        public void PhysicalPath_UsesTheSystemSeparator()
        {
            var path = new PhysicalPath("/tmp").Append("a").Append("b.txt");

            // Path.Combine builds the expected text with the system separator, so the assertion
            // holds on Windows and on Unix.
            Assert.Equal(System.IO.Path.Combine("/tmp", "a", "b.txt"), (string)path);
            Assert.Equal(".txt", path.Extension);
        }
    }
}
