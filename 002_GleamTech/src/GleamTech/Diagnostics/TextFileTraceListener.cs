/*
 * Writes formatted trace output to a file that is opened lazily on the first write, flush or trace
 * event. EnsureWriter resolves the path, clears old logs from earlier runs, then opens the file.
 * If the path is locked, it falls back to app-specific and random names. Once opening fails,
 * FileFailed stays set and every later call returns without output, so a broken path costs only
 * one attempt.
 */
using GleamTech.Util;
using System;
using System.Diagnostics;
using System.IO;

namespace GleamTech.Diagnostics
{
    /// <summary>
    /// Writes trace output to a text file.
    /// </summary>
    public class TextFileTraceListener : FormattedTextWriterTraceListener
    {
        private string filePath;

        public TextFileTraceListener(string file)
        {
            // Only stores the path; no file is touched until EnsureWriter runs.
            File = file;
        }

        /// <summary>
        /// Holds the requested path until EnsureWriter succeeds, then the full path that was
        /// actually opened.
        /// </summary>
        public string File
        {
            get { return filePath; }
            private set { filePath = value; }
        }

        private bool fileFailed;

        public bool FileFailed
        {
            get { return fileFailed; }
            private set { fileFailed = value; }
        }

        /// <summary>
        /// Write, WriteLine, Flush and TraceEvent silently drop output when no file can be opened.
        /// </summary>
        public override void Write(string message)
        {
            if (!EnsureWriter())
                return;

            base.Write(message);
        }

        public override void WriteLine(string message)
        {
            if (!EnsureWriter())
                return;

            base.WriteLine(message);
        }

        public override void Flush()
        {
            if (!EnsureWriter())
                return;

            base.Flush();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (!EnsureWriter())
                return;

            base.TraceEvent(eventCache, source, eventType, id, message);
        }

        public bool EnsureWriter()
        {
            if (Writer != null)
                return true;

            if (FileFailed || string.IsNullOrWhiteSpace(File))
                return false;

            string file = File;

            // GetDirectoryName gives null for a root path, which leaves no file name to open.
            string directory = Path.GetDirectoryName(File);

            if (directory == null)
                return false;

            // An empty directory means a bare file name, resolved against the current directory,
            // e.g. "trace.log" becomes CurrentDirectory\trace.log.
            if (directory.Length == 0)
            {
                directory = Environment.CurrentDirectory;
                file = Path.Combine(directory, File);
            }

            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(File);
            string extension = Path.GetExtension(File);

            // Deletes leftovers of earlier runs, including fallback names. For example,
            // "trace.log" gives the pattern "trace*.log", which also matches trace-App.log. Files
            // still in use simply stay.
            DeleteFilesWithPattern(directory, fileNameWithoutExtension + "*" + extension);

            // Three attempts are made: the requested name, then name-AppSafeName, then
            // name-AppSafeName-random. After the third IOException the loop ends and the listener
            // gives up.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    Directory.CreateDirectory(directory);
                    // Passing false overwrites any existing file instead of appending.
                    Writer = new StreamWriter(file, false);
                    File = file;
                    return true;
                }
                catch (IOException) // can happen while something has a write lock on the path, so we want to use a different one
                {
                    string newFileNameWithoutExtension;
                    if (i == 0)
                    {
                        newFileNameWithoutExtension = fileNameWithoutExtension + "-" + EnvironmentEx.AppSafeName;
                    }
                    else
                    {
                        var uniquePostfix = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                        newFileNameWithoutExtension = fileNameWithoutExtension + "-" + EnvironmentEx.AppSafeName + "-" + uniquePostfix;
                    }

                    file = Path.Combine(directory, newFileNameWithoutExtension + extension);
                    // retry
                }
                catch (UnauthorizedAccessException)
                {
                    // Access denial, like any non-IO error below, stops at once without trying
                    // other names.
                    break;
                }
                catch (Exception)
                {
                    break;
                }
            }

            // Set so later calls return false without touching the file system again.
            FileFailed = true;
            return false;
        }

        private static bool DeleteFilesWithPattern(string path, string pattern)
        {
            try
            {
                // A missing directory counts as success; only a failing file listing returns
                // false.
                if (Directory.Exists(path))
                {
                    var files = Directory.GetFiles(path, pattern);
                    foreach (var file in files)
                    {
                        try
                        {
                            System.IO.File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                }
                return true;
            }
            catch { }
            return false;
        }
    }

}
