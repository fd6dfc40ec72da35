/*
 * Hosts the site from a throwaway copy per fixture, with helpers that drive it as its pages'
 * scripts and forms do. The copy leaves out App_Data, so each host starts unconfigured; RunWizard
 * posts the configuration wizard's steps, with Send carrying each page's hidden fields into the
 * next post. Action and Login post JSON to the action handler, ReadConfig reads values from the
 * configuration file the wizard writes, and disposal calls the base Dispose before deleting the
 * copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;
using Tests.Web;

namespace Tests.FileVista
{
    /// <summary>
    /// FileVista served from a fresh copy of 001_GleamTech/site (its pages, Web.config and bin; no
    /// App_Data), so every host starts unconfigured. Helpers drive the configuration wizard and the
    /// login action as the pages' scripts do.
    /// </summary>
    public class FileVistaSite : HostFixture, IDisposable
    {
        public const string AdministratorPassword = "secret1";

        public FileVistaSite() : base(CopySite())
        {
        }

        public string AppDataFolder => Path.Combine(SiteFolder, "App_Data");

        public string ConfigFilePath => Path.Combine(AppDataFolder, "FileVista.config");

        private static string CopySite()
        {
            var source = Path.Combine(RepositoryFolder, "001_GleamTech", "site");
            var target = Path.Combine(Path.GetTempPath(), "filevista-site-" + Guid.NewGuid().ToString("N"));
            // Any file whose path below the source contains "App_Data", at any depth, is left out.
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(f => !f.Substring(source.Length).Contains("App_Data")))
            {
                // The source prefix is swapped for the target folder, so the relative layout is
                // kept.
                var targetFile = target + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                File.Copy(file, targetFile);
            }
            return target;
        }

        public HttpClient NewClient(CookieContainer cookies = null)
        {
            // Without a given container each client gets its own cookies, so two clients hold two
            // separate sessions.
            return new HttpClient(new HttpClientHandler { CookieContainer = cookies ?? new CookieContainer() }) { BaseAddress = new Uri(BaseUrl) };
        }

        /// <summary>
        /// Runs the wizard (VistaDB or SQL Server option); returns the page of the last step reached and
        /// the message the page queued for the browser.
        /// </summary>
        public static (string Page, string ClientMessage) RunWizard(HttpClient client, bool sqlServer)
        {
            // The first GET loads the wizard and the first post moves past its opening step.
            var page = Send(client, "configuration.aspx", null, null);
            page = Send(client, "configuration.aspx", page, new Dictionary<string, string> { { "ButtonNext", "Next" } });
            var databaseStep = new Dictionary<string, string>
            {
                { "DbType", sqlServer ? "RadioButtonSqlServer" : "RadioButtonVistaDB" },
                { "TextBoxVistaDBFilePath", "~/App_Data/FileVista.vdb6" },
                { "TextBoxSqlServer", "(local)" }, { "TextBoxSqlDatabase", "FileVista" }, { "CheckBoxSqlTrusted", "on" },
                { "ButtonNext", "Next" }
            };
            page = Send(client, "configuration.aspx", page, databaseStep);
            // An empty FieldConnectionString means the database step was not accepted; the page
            // and its queued message are returned for the caller to check.
            if (Hidden(page, "FieldConnectionString") == "")
                return (page, Hidden(page, "ClientMessage"));

            // The database step is posted a second time before the administrator and root folder
            // step.
            page = Send(client, "configuration.aspx", page, databaseStep);
            page = Send(client, "configuration.aspx", page, new Dictionary<string, string>
            {
                { "TextBoxAdministrator", "admin" }, { "TextBoxPassword", AdministratorPassword }, { "TextBoxPasswordConfirm", AdministratorPassword },
                { "DisplayLanguagesDropDownList", "en" }, { "FormatLanguagesDropDownList", "en-US" },
                { "TextBoxRFName", "Test Root Folder" }, { "TextBoxRFPath", "~/App_Data/TestRootFolder" }, { "ButtonNext", "Next" }
            });
            return (page, Hidden(page, "ClientMessage"));
        }

        /// <summary>
        /// Posts to action.ashx/{method} as the pages' scripts do; returns the status and the JSON reply.
        /// </summary>
        public static (HttpStatusCode Status, string Body) Action(HttpClient client, string method, string json = "{}")
        {
            using (var response = client.PostAsync("action.ashx/" + method, new StringContent(json, Encoding.UTF8, "application/json")).Result)
                return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        public static (HttpStatusCode Status, string Body) Login(HttpClient client, string userName, string password, bool remember = false)
        {
            return Action(client, "Login", new JObject { ["userName"] = userName, ["password"] = password, ["languageName"] = "en", ["remember"] = remember }.ToString());
        }

        public string ReadConfig(string element)
        {
            var document = new XmlDocument();
            document.Load(ConfigFilePath);
            // Returns null when the element is absent.
            return document.SelectSingleNode("/FileVistaConfiguration/" + element)?.InnerText;
        }

        public static string Send(HttpClient client, string url, string page, Dictionary<string, string> values)
        {
            HttpResponseMessage response;
            if (page == null)
                response = client.GetAsync(url).Result;
            else
            {
                // Every hidden input is collected with its HTML-decoded value, so the page's state
                // fields go back with the post; ToDictionary throws if two hidden inputs share a
                // name.
                var form = Regex.Matches(page, "<input[^>]*type=\"hidden\"[^>]*>").Cast<Match>()
                    .ToDictionary(m => Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value,
                        m => WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value));
                // Given values override hidden fields of the same name.
                foreach (var value in values)
                    form[value.Key] = value.Value;
                response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
            }

            using (response)
            {
                var text = response.Content.ReadAsStringAsync().Result;
                // A failing status throws with the status, URL and body, so a wizard step cannot
                // fail silently.
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException((int)response.StatusCode + " from " + url + ": " + text);
                return text;
            }
        }

        public static string Hidden(string page, string id)
        {
            // The id attribute must come before value in the tag; when no input matches, "" is
            // returned, which RunWizard treats as not accepted.
            var match = Regex.Match(page, "<input[^>]*id=\"" + id + "\"[^>]*value=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : "";
        }

        void IDisposable.Dispose()
        {
            Dispose();
            // An IOException is swallowed so that a file still in use does not fail disposal; the
            // copy may then be left behind.
            try { Directory.Delete(SiteFolder, true); } catch (IOException) { }
        }
    }
}
