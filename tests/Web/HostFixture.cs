/*
 * Hosts a repository site folder for HTTP tests. The constructor picks two free loopback ports,
 * writes an nginx configuration from the repository template into a private run folder, starts the
 * FastCGI server and nginx, and blocks until requests stop being answered with 502. Tests then use
 * Client and GetString against BaseUrl, and Dispose kills both processes and deletes the run
 * folder. FreePort is shared by all fixtures in the process, so two fixtures never receive the
 * same port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Web
{
    /// <summary>
    /// Serves a site folder of the repository as scripts/run.sh does (fastcgi-mono-server4 behind
    /// nginx, from scripts/nginx.conf.template) on free loopback ports, and stops both when
    /// disposed. Client keeps the cookies (the session) of its requests.
    /// </summary>
    public abstract class HostFixture : IDisposable
    {
        /// <summary>
        /// A unique temporary folder per fixture holds nginx.conf and a tmp folder, so fixtures do
        /// not share files.
        /// </summary>
        private readonly string _runFolder = Path.Combine(Path.GetTempPath(), "host-fixture-" + Guid.NewGuid().ToString("N"));
        private readonly Process _fastCgi;
        private readonly Process _nginx;

        protected HostFixture(string siteFolder)
        {
            SiteFolder = Path.Combine(RepositoryFolder, siteFolder);
            int port = FreePort(), fastCgiPort = FreePort();
            BaseUrl = "http://127.0.0.1:" + port + "/";

            Directory.CreateDirectory(Path.Combine(_runFolder, "tmp"));
            // Fills the template's @PORT@, @FASTCGI_PORT@, @SITE@ and @RUN@ placeholders.
            File.WriteAllText(Path.Combine(_runFolder, "nginx.conf"), File.ReadAllText(Path.Combine(RepositoryFolder, "scripts", "nginx.conf.template"))
                .Replace("@PORT@", port.ToString()).Replace("@FASTCGI_PORT@", fastCgiPort.ToString())
                .Replace("@SITE@", SiteFolder).Replace("@RUN@", _runFolder));

            // The FastCGI server maps the site folder at / and listens on TCP at fastCgiPort, the
            // port the generated nginx configuration was given.
            _fastCgi = Start("fastcgi-mono-server4", "/applications=/:" + SiteFolder + "/ /socket=tcp:127.0.0.1:" + fastCgiPort);
            _nginx = Start("nginx", "-c " + Path.Combine(_runFolder, "nginx.conf"));

            // The cookie container keeps the session between requests; each request may take up to
            // five minutes.
            Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(5) };
            WaitUntilServing();
        }

        public static string RepositoryFolder
        {
            get
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries' folder until one containing Enterprise.sln is
                // found.
                while (!File.Exists(Path.Combine(folder, "Enterprise.sln")))
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                return folder;
            }
        }

        public string SiteFolder { get; }

        public string BaseUrl { get; }

        public HttpClient Client { get; }

        public string GetString(string url)
        {
            using (var response = Client.GetAsync(url).Result)
            {
                var text = response.Content.ReadAsStringAsync().Result;
                // Fails with the status code, URL and response body in the message.
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException((int)response.StatusCode + " from " + url + ": " + text);
                return text;
            }
        }

        private Process Start(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all is set for both started processes.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(startInfo);
            // Output and error are read asynchronously and discarded so the child never blocks on
            // a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private void WaitUntilServing()
        {
            for (var attempt = 0; ; attempt++)
            {
                // Connection failures surface as AggregateException from .Result and are retried
                // through attempt 119; on attempt 120 the filter is false and the exception
                // propagates.
                try
                {
                    using (var response = Client.GetAsync("").Result)
                        if (response.StatusCode != HttpStatusCode.BadGateway)
                            return;
                }
                catch (AggregateException) when (attempt < 120)
                {
                }

                // After 121 tries about 500 ms apart, roughly a minute, a persisting 502 ends in
                // TimeoutException.
                if (attempt >= 120)
                    throw new TimeoutException("The site " + SiteFolder + " is not served at " + BaseUrl);
                Thread.Sleep(500);
            }
        }

        private static readonly HashSet<int> HandedOutPorts = new HashSet<int>();

        /// <summary>
        /// A free loopback port that this run has not handed out before: the system may offer a port
        /// again once its listener stops, before the first taker has bound it.
        /// </summary>
        internal static int FreePort()
        {
            lock (HandedOutPorts)
                while (true)
                {
                    // Binding to port 0 lets the system pick a free port, which is read and then
                    // released.
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    // A port already handed out is skipped and another one is drawn.
                    if (HandedOutPorts.Add(port))
                        return port;
                }
        }

        /// <summary>
        /// Waits (attempts × 100 ms at most) until the process that was started accepts connections on the loopback port.
        /// </summary>
        internal static void WaitForListener(Process process, int port, int attempts)
        {
            // A SocketException is swallowed only while attempts remain and the process is alive;
            // otherwise it propagates, so a process that exited fails the wait at once.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException) when (attempt < attempts && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            Client.Dispose();
            // nginx is stopped before the FastCGI server it forwards to; a process whose state
            // cannot be read or that cannot be killed is skipped through the caught
            // InvalidOperationException.
            foreach (var process in new[] { _nginx, _fastCgi })
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit(10000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }

            // Deletes the run folder recursively, the generated nginx.conf included.
            Directory.Delete(_runFolder, true);
        }
    }
}
