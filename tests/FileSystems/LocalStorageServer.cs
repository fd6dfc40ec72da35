/*
 * Runs a Node-based storage emulator as a child process for the tests. The base constructor picks
 * a free port and a fresh temporary data folder, starts node with the emulator script and returns
 * only once the port is listening. Subclasses supply only node options, the script name and an
 * argument format whose {0} is the port and {1} the data folder. Dispose kills the process and
 * deletes the data folder, so each fixture instance starts from empty storage.
 */
using System;
using System.Diagnostics;
using System.IO;
using Tests.Web;

namespace Tests.FileSystems
{
    /// <summary>
    /// Starts a storage server from tools/node (installed by scripts/setup.sh) with node on a free
    /// loopback port and a fresh data folder, and stops it when disposed.
    /// </summary>
    public abstract class LocalStorageServer : IDisposable
    {
        private readonly Process _process;
        private readonly string _dataFolder;

        protected LocalStorageServer(string nodeOptions, string command, string argumentsFormat)
        {
            Port = HostFixture.FreePort();

            _dataFolder = Path.Combine(Path.GetTempPath(), "storage-server-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dataFolder);

            var script = Path.Combine(FindNodeTools(), "node_modules", ".bin", command);
            // The script path is quoted so that spaces in it survive the command line.
            _process = Process.Start(new ProcessStartInfo("node", nodeOptions + " \"" + script + "\" " + string.Format(argumentsFormat, Port, _dataFolder))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Both redirected streams are read asynchronously so the child cannot block writing to
            // a full pipe.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            HostFixture.WaitForListener(_process, Port, 300);
        }

        public int Port { get; }

        public void Dispose()
        {
            // The process is killed only if still running, and awaited before the data folder is
            // deleted, so it no longer holds files open there.
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            Directory.Delete(_dataFolder, true);
        }

        private static string FindNodeTools()
        {
            // Walks up from the test binaries' folder through each parent; at the file system root
            // Parent is null, the loop ends and the exception is thrown.
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                var tools = Path.Combine(folder.FullName, "tools", "node");
                if (Directory.Exists(Path.Combine(tools, "node_modules")))
                    return tools;
            }

            throw new InvalidOperationException("tools/node/node_modules is missing: run scripts/setup.sh.");
        }
    }

    public class S3rverServer : LocalStorageServer
    {
        // s3rver makes its listing continuation tokens with DES, which Node's OpenSSL 3 keeps in its legacy provider.
        public S3rverServer() : base("--openssl-legacy-provider", "s3rver", "--silent --address 127.0.0.1 --port {0} --directory \"{1}\"")
        {
        }
    }

    public class AzuriteServer : LocalStorageServer
    {
        /// <summary>
        /// The emulator's documented development account.
        /// </summary>
        public const string AccountName = "devstoreaccount1";
        public const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public AzuriteServer() : base(string.Empty, "azurite-blob", "--silent --disableTelemetry --blobHost 127.0.0.1 --blobPort {0} --location \"{1}\"")
        {
        }
    }
}
