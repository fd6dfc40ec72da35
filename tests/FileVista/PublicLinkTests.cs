using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using GleamTech.FileVista;
using Xunit;

namespace Tests.FileVista
{
    /// <summary>
    /// A configured FileVista site with the administrator signed in on the main page (its file
    /// manager's state id) and helpers that post the pages' forms as a browser does.
    /// </summary>
    public class SharingSite : ConfiguredVistaDbSite
    {
        public SharingSite()
        {
            Admin = NewClient();
            Login(Admin, "admin", AdministratorPassword);
            StateId = Regex.Match(Get(Admin, ""), "data-instanceID=\"([^\"]*)\"").Groups[1].Value;
        }

        public HttpClient Admin { get; }

        public string StateId { get; }

        public string RootFolder => Path.Combine(AppDataFolder, "TestRootFolder");

        /// <summary>The site's database, opened from the test for the setup that no page offers.</summary>
        public DataContext OpenDatabase()
        {
            return new DataContext(ReadConfig("DbProvider"), ReadConfig("DbConnectionString").Replace("|DataDirectory|", AppDataFolder + "/"), ReadConfig("AuthenticationKey"));
        }

        /// <summary>
        /// Opens the public link dialog on a new file of the root folder (which makes the link) and posts
        /// Update with the given fields; returns the link's URL and id.
        /// </summary>
        public (string Url, int Id) CreateLink(string fileName, Dictionary<string, string> fields = null)
        {
            File.WriteAllText(Path.Combine(RootFolder, fileName), "content of " + fileName);
            var url = "PublicLinkDialog.aspx?stateId=" + StateId + "&path=Test%20Root%20Folder&fileName=" + Uri.EscapeDataString(fileName);
            var page = Get(Admin, url);
            if (fields != null)
                page = Post(Admin, url, page, new Dictionary<string, string>(fields) { { "ButtonUpdate", "Update" } });
            Assert.Equal("", Field(page, "ClientMessage"));
            return (Regex.Match(page, "id=\"LabelPublicLink\"[^>]*>\\s*([^<]*?)\\s*<").Groups[1].Value, int.Parse(Field(page, "NewPublicLinkId")));
        }

        public static string Get(HttpClient client, string url)
        {
            using (var response = client.GetAsync(url).Result)
                return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the page's form with its current values (as a browser would) and the given ones.</summary>
        public static string Post(HttpClient client, string url, string page, Dictionary<string, string> values)
        {
            var form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type") ?? "text";
                if (name == null || type == "submit" || type == "button" || input.Value.Contains("disabled")
                    || (type == "checkbox" || type == "radio") && !input.Value.Contains("checked"))
                    continue;
                form[name] = Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match select in Regex.Matches(page, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(select.Groups[2].Value, "<option([^>]*)value=\"([^\"]*)\"").Cast<Match>().ToList();
                var selected = options.FirstOrDefault(o => o.Groups[1].Value.Contains("selected")) ?? options.FirstOrDefault();
                if (selected != null)
                    form[select.Groups[1].Value] = WebUtility.HtmlDecode(selected.Groups[2].Value);
            }
            foreach (var value in values)
                if (value.Value == null) form.Remove(value.Key); else form[value.Key] = value.Value;
            using (var response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result)
                return response.Content.ReadAsStringAsync().Result;
        }

        public static string Field(string page, string id)
        {
            return Attribute(Regex.Match(page, "<input[^>]*id=\"" + id + "\"[^>]*>").Value, "value") ?? "";
        }

        private static string Attribute(string tag, string name)
        {
            var match = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }

    public class PublicLinkTests : IClassFixture<SharingSite>
    {
        private readonly SharingSite _site;

        public PublicLinkTests(SharingSite site)
        {
            _site = site;
        }

        private static (HttpStatusCode Status, string Body) Anonymous(string url, string password = null)
        {
            using (var client = new HttpClient())
            using (var response = password == null ? client.GetAsync(url).Result
                : client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { { "Password", password } })).Result)
                return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        private string HitCount(int id)
        {
            var links = FileVistaSite.Action(_site.Admin, "GetPublicLinks").Body;
            return Regex.Match(links, "\\[" + id + ",(?:\"[^\"]*\",){3}(\\d+)").Groups[1].Value;
        }

        [Fact]
        public void LinkMadeInTheDialog_DownloadsTheFileAnonymously_AndCountsTheHit()
        {
            var link = _site.CreateLink("report.txt");
            Assert.Matches("/public\\.ashx/[0-9a-z]+/report\\.txt$", link.Url);

            Assert.Equal((HttpStatusCode.OK, "content of report.txt"), Anonymous(link.Url));
            Assert.Equal("1", HitCount(link.Id));
        }

        [Fact]
        public void LinkWhoseHashIsAllDigits_IsNotTakenForAnIdOfTheOldForm()
        {
            var link = _site.CreateLink("digits.txt");
            for (var attempt = 0; attempt < 200 && !Regex.IsMatch(link.Url, "/public\\.ashx/\\d+/"); attempt++)
                link = _site.CreateLink("digits.txt");

            Assert.Matches("/public\\.ashx/\\d+/", link.Url);
            Assert.Equal((HttpStatusCode.OK, "content of digits.txt"), Anonymous(link.Url));
        }

        [Fact]
        public void DisabledExpiredAndExhaustedLinks_GiveTheirErrorPages()
        {
            var exhausted = _site.CreateLink("exhausted.txt", new Dictionary<string, string> { { "CheckBoxLimitHits", "on" }, { "FieldHitLimit", "1" } });
            Assert.Equal(HttpStatusCode.OK, Anonymous(exhausted.Url).Status);
            var error = Anonymous(exhausted.Url);
            Assert.Equal(HttpStatusCode.Forbidden, error.Status);
            Assert.Contains("This link has reached its download limit.", error.Body);
            Assert.Equal("1", HitCount(exhausted.Id));

            var expired = _site.CreateLink("expired.txt", new Dictionary<string, string> { { "CheckBoxExpires", "on" }, { "FieldExpirationDays", "-1" } });
            error = Anonymous(expired.Url);
            Assert.Equal(HttpStatusCode.Forbidden, error.Status);
            Assert.Contains("This link has expired.", error.Body);

            var disabled = _site.CreateLink("disabled.txt");
            _site.OpenDatabase().UpdatePublicLink(disabled.Id, true, null, null, true);
            error = Anonymous(disabled.Url);
            Assert.Equal(HttpStatusCode.Forbidden, error.Status);
            Assert.Contains("This link has been disabled.", error.Body);
            Assert.Equal("0", HitCount(disabled.Id));
        }

        [Fact]
        public void ExpiringLink_ReopenedAndClosedUnchanged_KeepsItsDayAndStaysOpen()
        {
            var link = _site.CreateLink("one-day.txt", new Dictionary<string, string> { { "CheckBoxExpires", "on" }, { "FieldExpirationDays", "1" } });
            var url = "PublicLinkDialog.aspx?publicLinkId=" + link.Id;
            var page = SharingSite.Get(_site.Admin, url);
            Assert.Equal("1", SharingSite.Field(page, "FieldExpirationDays"));

            SharingSite.Post(_site.Admin, url, page, new Dictionary<string, string> { { "ButtonClose", "OK" } });
            Assert.Equal((HttpStatusCode.OK, "content of one-day.txt"), Anonymous(link.Url));
        }

        [Fact]
        public void PasswordLink_AsksForThePassword_RefusesAWrongOne_AndServesWithTheRightOne()
        {
            var link = _site.CreateLink("secret.txt", new Dictionary<string, string>
            {
                { "CheckBoxPasswordProtect", "on" }, { "Password", "letmein" }, { "PasswordConfirm", "letmein" }
            });

            var prompt = Anonymous(link.Url);
            Assert.Contains("This file is protected with a password.", prompt.Body);
            Assert.Contains("type=\"password\"", prompt.Body);
            Assert.Contains(new Uri(link.Url).AbsolutePath, prompt.Body);

            var wrong = Anonymous(link.Url, "wrong");
            Assert.Contains("alert(&quot;The password is incorrect.&quot;)", wrong.Body);
            Assert.Equal("0", HitCount(link.Id));

            Assert.Equal((HttpStatusCode.OK, "content of secret.txt"), Anonymous(link.Url, "letmein"));
        }

        [Fact]
        public void OldLinkForms_Resolve_AndADeletedLinkIsNotFound()
        {
            var link = _site.CreateLink("old-form.txt");
            var baseUrl = new Uri(new Uri(link.Url), "/").ToString();
            var hash = Regex.Match(link.Url, "public\\.ashx/([^/]*)/").Groups[1].Value;

            foreach (var url in new[] { "link/old-form.txt", "link.ashx?old-form.txt", "link/" + link.Id + "/old-form.txt", "public/" + hash + "/old-form.txt" })
                Assert.Equal((HttpStatusCode.OK, "content of old-form.txt"), Anonymous(baseUrl + url));

            Assert.Equal("true", FileVistaSite.Action(_site.Admin, "DeletePublicLink", "{\"publicLinkId\":" + link.Id + "}").Body);
            var error = Anonymous(link.Url);
            Assert.Equal(HttpStatusCode.NotFound, error.Status);
            Assert.Contains("The link you followed does not exist.", error.Body);
        }
    }
}
