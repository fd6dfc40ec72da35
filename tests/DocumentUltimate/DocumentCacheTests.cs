/*
 * Checks DocumentCache against a one-line text file written into a per-instance temporary folder.
 * It compares CreateCacheInfo keys for the same document under differing options, encryption
 * setting and file content, and it reads back with PdfPig the PDF that the cache produces. The
 * PdfText helper calls the cache in order: create the cache info, save it, then get or add the
 * PDF. The class shares TrialCollection with the converter tests because both rewrite the same
 * machine-wide trial record.
 */
using System;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.Caching;
using GleamTech.FileProviders;
using Xunit;

namespace Tests.DocumentUltimate
{
    /// <summary>
    /// The rules of the viewer's cache: its keys follow the options, and an expired trial adds the
    /// watermark.
    /// </summary>
    [Collection(nameof(TrialCollection))]
    public class DocumentCacheTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "du-cache-tests", Guid.NewGuid().ToString("N"));
        private readonly FileProvider _document;

        public DocumentCacheTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "Notes");
            _document = new LocationFileProvider(_folder, "notes.txt");
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void Keys_ChangeWithTheOptions()
        {
            var cache = new DocumentCache(Path.Combine(_folder, "cache"), encryptionEnabled: true, keepVariations: true);
            var watermarked = new DocumentCacheOptions();
            watermarked.Watermarks.Add(new TextWatermark { Text = "Draft" });

            var plain = cache.CreateCacheInfo(_document);
            // Two calls with the same document and no options must give the same info key.
            Assert.Equal(plain.CacheInfoKey.Value, cache.CreateCacheInfo(_document).CacheInfoKey.Value);
            // A watermark in the options must change the PDF key.
            Assert.NotEqual(plain.CachePdfKey.Value, cache.CreateCacheInfo(_document, watermarked).CachePdfKey.Value);
            // Same folder and keepVariations, but the second argument turns encryption off; the
            // XPZ key must change.
            Assert.NotEqual(plain.CacheXpzKey.Value, new DocumentCache(Path.Combine(_folder, "cache"), false, true).CreateCacheInfo(_document).CacheXpzKey.Value);

            File.AppendAllText(Path.Combine(_folder, "notes.txt"), " changed");
            // Both the content and the last-write time change, the time moved one minute ahead so
            // it certainly differs; the source key must follow.
            File.SetLastWriteTimeUtc(Path.Combine(_folder, "notes.txt"), DateTime.UtcNow.AddMinutes(1));
            Assert.NotEqual(plain.CacheSourceKey.Value, cache.CreateCacheInfo(_document).CacheSourceKey.Value);
        }

        [Fact]
        public void ExpiredTrial_AddsTheWatermark()
        {
            var trialFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GleamTech", "Trials", "d20b7498-3426-4b6f-aa19-7cec0f7943e5");
            // Each check uses a new cache folder, so the PDF is made anew rather than taken from
            // the earlier check's cache. While the trial runs, the text has no DocumentUltimate
            // watermark.
            Assert.DoesNotContain("DocumentUltimate", PdfText(new DocumentCache(Path.Combine(_folder, "in-trial"))));
            var started = File.ReadAllText(trialFile);
            try
            {
                // A start date 31 days back, which must count as an expired trial.
                File.WriteAllText(trialFile, DateTime.UtcNow.AddDays(-31).ToString("o"));

                Assert.Contains("DocumentUltimate", PdfText(new DocumentCache(Path.Combine(_folder, "expired"))));
            }
            finally
            {
                // Restored in finally so a failed assertion doesn't leave the trial expired for
                // other tests.
                File.WriteAllText(trialFile, started);
            }
        }

        /// <summary>
        /// The text of the PDF that the cache makes of the document, as the viewer's handler has it made.
        /// </summary>
        private string PdfText(DocumentCache cache)
        {
            var info = cache.CreateCacheInfo(_document);
            cache.SaveCacheInfo(info);
            using (var stream = cache.GetOrAddPdf(info).OpenRead())
            using (var document = UglyToad.PdfPig.PdfDocument.Open(stream))
                return string.Join("\n", document.GetPages().Select(p => p.Text));
        }
    }
}
