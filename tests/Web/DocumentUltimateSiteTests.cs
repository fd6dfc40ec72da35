/*
 * Tests the document viewer example site end to end over HTTP, with every test of the class
 * sharing one hosted copy through DocumentUltimateSiteFixture. Tests read the viewer's JSON
 * options out of the rendered page with OpenViewer, build handler URLs from them with Method, and
 * post JSON through Post, which unwraps replies that are JSON strings. Downloaded documents are
 * checked by content: PDFs by their header bytes, and the encrypted page archive by decrypting it
 * with Decrypt and listing its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The trial tests change the machine's trial file, which the converter and the web host read.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Web
{
    /// <summary>
    /// Hosts the examples/DocumentUltimate folder of the repository through the base class.
    /// </summary>
    public class DocumentUltimateSiteFixture : HostFixture
    {
        public DocumentUltimateSiteFixture() : base("examples/DocumentUltimate")
        {
        }
    }

    /// <summary>
    /// The example site of DocumentUltimate over HTTP, as scripts/run.sh serves it.
    /// </summary>
    public class DocumentUltimateSiteTests : IClassFixture<DocumentUltimateSiteFixture>
    {
        private readonly DocumentUltimateSiteFixture _site;

        public DocumentUltimateSiteTests(DocumentUltimateSiteFixture site) => _site = site;

        [Fact]
        public void ViewerPage_RendersTheControlWithItsScripts()
        {
            var page = _site.GetString("Examples/Viewer/Default.aspx");

            Assert.Contains("<div id=\"documentViewer\"", page);
            Assert.Contains("new GleamTech.DocumentUltimate.AspNet.UI.DocumentViewer(", page);
            // Requests the first script tag with a root-relative src, dropping the leading slash
            // so it resolves against the client's base address and turning &amp; back into &.
            var script = _site.GetString(Regex.Match(page, "<script type=\"text/javascript\" src=\"/([^\"]+)\"").Groups[1].Value.Replace("&amp;", "&"));
            Assert.Contains("jQuery v3.4.1", script);
            Assert.Contains("GleamTech.WebViewer", script);
        }

        [Fact]
        public void PrepareDocument_ThenDownloadDocument_GivesTheSamplesPages()
        {
            var viewer = OpenViewer();

            // PrepareDocument takes the cacheInfoKey in a JSON body and the stateId in the query;
            // a positive Ticks value is what the test accepts as success.
            var prepared = JObject.Parse(Post("documentviewer.ashx/PrepareDocument?stateId=" + viewer["stateId"], new JObject { ["cacheInfoKey"] = viewer["cacheInfoKey"] }));
            Assert.True((long)prepared["Ticks"] > 0);

            var xpz = _site.Client.GetByteArrayAsync(Method(viewer, "DownloadDocument")).Result;
            // The archive password is the part of cacheInfoKey before its first '.' or '_'.
            var password = ((string)viewer["cacheInfoKey"]).Split('.', '_')[0];
            // The sample gives one PNG per page, two here; names are sorted so the archive's entry
            // order does not matter.
            using (var zip = new ZipArchive(new MemoryStream(Decrypt(xpz, password))))
                Assert.Equal(new[] { "1.png", "2.png" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
        }

        [Fact]
        public void DownloadAsPdf_GivesAPdf_UnlessTheViewerDeniesIt()
        {
            var allowed = OpenViewer();
            // Only the first four bytes are compared with the PDF signature "%PDF".
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(_site.Client.GetByteArrayAsync(Method(allowed, "DownloadAsPdf")).Result.Take(4).ToArray()));

            // With this query the page's viewer denies DownloadAsPdf, and the handler answers with
            // an HTML message instead of the file.
            var denied = OpenViewer("?denied=DownloadAsPdf");
            using (var response = _site.Client.GetAsync(Method(denied, "DownloadAsPdf")).Result)
            {
                Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
                Assert.Contains("Downloading of this file is not allowed.", response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void ConverterExample_ConvertsAnUploadedDocxToPdf()
        {
            var form = _site.GetString("Examples/Converter/Default.aspx");
            var content = new MultipartFormDataContent();
            // Copies every hidden input of the form, decoded, so the post carries the same fields
            // a browser would send back.
            foreach (Match field in Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                content.Add(new StringContent(WebUtility.HtmlDecode(field.Groups[2].Value)), field.Groups[1].Value);
            content.Add(new StringContent("Pdf"), "outputFormat");
            content.Add(new StringContent("Convert"), "convert");
            // Uploads the viewer example's Sample.docx under the name Letter.docx, which the
            // output link then shows with .pdf appended.
            content.Add(new ByteArrayContent(File.ReadAllBytes(Path.Combine(_site.SiteFolder, "Examples", "Viewer", "Sample.docx"))), "inputFile", "Letter.docx");

            string result;
            using (var response = _site.Client.PostAsync("Examples/Converter/Default.aspx", content).Result)
                result = response.Content.ReadAsStringAsync().Result;

            // Group 1 is the download URL, still HTML-encoded, and group 2 the displayed file
            // name.
            var link = Regex.Match(result, "<a class=\"output\" href=\"([^\"]+)\">([^<]+)</a>");
            Assert.Equal("Letter.docx.pdf", link.Groups[2].Value);
            var pdf = _site.Client.GetByteArrayAsync(WebUtility.HtmlDecode(link.Groups[1].Value)).Result;
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        }

        [Fact]
        public void ExplorerGetFileContents_GivesOnlyTheExamplesFiles()
        {
            var page = _site.GetString("Default.aspx");
            var stateId = Regex.Match(page, "\"stateId\":\"([^\"]+)\"").Groups[1].Value;

            var source = Post("exampleexplorer.ashx/GetFileContents?stateId=" + stateId, new JObject { ["file"] = "Examples/Viewer/Default.aspx" });
            Assert.Contains("DocumentViewerControl", source);

            // A file outside the examples is refused with 500 and a JSON message, so the raw
            // client is used here instead of Post, which asserts success.
            using (var response = _site.Client.PostAsync("exampleexplorer.ashx/GetFileContents?stateId=" + stateId,
                       new StringContent("{\"file\":\"Web.config\"}", Encoding.UTF8, "application/json")).Result)
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal("File \"Web.config\" is not allowed.", (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["message"]);
            }
        }

        private JObject OpenViewer(string query = "")
        {
            var page = _site.GetString("Examples/Viewer/Default.aspx" + query);
            // The lazy match stops at the first "});", and since . does not cross line breaks the
            // options object must be rendered on one line.
            return JObject.Parse(Regex.Match(page, @"new GleamTech\.DocumentUltimate\.AspNet\.UI\.DocumentViewer\((\{.*?\})\);").Groups[1].Value);
        }

        private static string Method(JObject viewer, string method)
        {
            // handlerUrl is root-relative; trimming the '/' lets it resolve against BaseAddress,
            // and attachment is left empty.
            return ((string)viewer["handlerUrl"]).TrimStart('/') + "/" + method + "?stateId=" + viewer["stateId"] + "&cacheInfoKey=" + viewer["cacheInfoKey"] + "&attachment=";
        }

        private string Post(string url, JObject body)
        {
            using (var response = _site.Client.PostAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result)
            {
                var text = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, text);
                // A reply that is a JSON string is unwrapped, so the JSON string "abc" comes back
                // as abc; objects and arrays come back as their text.
                return JToken.Parse(text).Type == JTokenType.String ? (string)JToken.Parse(text) : text;
            }
        }

        /// <summary>
        /// An encrypted XPZ: "XPZE", the IV, then AES-256-CBC under the SHA-256 of the password.
        /// </summary>
        private static byte[] Decrypt(byte[] xpz, string password)
        {
            // Layout: bytes 0 to 3 are the magic, 4 to 19 the 16-byte IV, and 20 onward the
            // ciphertext.
            Assert.Equal("XPZE", Encoding.ASCII.GetString(xpz, 0, 4));
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                // The 32-byte SHA-256 hash serves as the AES-256 key; Aes.Create defaults to CBC
                // with PKCS7 padding, which TransformFinalBlock strips.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
                aes.IV = xpz.Skip(4).Take(16).ToArray();
                return aes.CreateDecryptor().TransformFinalBlock(xpz, 20, xpz.Length - 20);
            }
        }
    }
}
