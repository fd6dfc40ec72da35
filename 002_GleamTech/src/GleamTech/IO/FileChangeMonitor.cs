using System;
using System.IO;
using System.Threading;

namespace GleamTech.IO
{
    /// <summary>
    /// Calls back when a file is created, changed, renamed or deleted. Changes that follow each other
    /// within the delay are reported once, after the last of them.
    /// </summary>
    public sealed class FileChangeMonitor : IDisposable
    {
        private readonly PhysicalPath _filePath;
        private readonly Action<PhysicalPath> _callback;
        private readonly TimeSpan _delay;
        private readonly FileSystemWatcher _watcher;
        private readonly Timer _timer;

        public FileChangeMonitor(PhysicalPath filePath, Action<PhysicalPath> callback, TimeSpan delay)
        {
            _filePath = filePath;
            _callback = callback;
            _delay = delay;
            _timer = new Timer(_ => _callback(_filePath), null, Timeout.Infinite, Timeout.Infinite);

            // The file's folder may not exist yet (a site before its first setup): the nearest folder
            // that exists is watched with its subfolders then.
            var folder = Path.GetDirectoryName((string)filePath);
            var watchedFolder = folder;
            while (!Directory.Exists(watchedFolder))
                watchedFolder = Path.GetDirectoryName(watchedFolder);

            _watcher = watchedFolder == folder
                ? new FileSystemWatcher(folder, Path.GetFileName((string)filePath))
                : new FileSystemWatcher(watchedFolder) { IncludeSubdirectories = true };
            _watcher.Changed += OnChanged;
            _watcher.Created += OnChanged;
            _watcher.Deleted += OnChanged;
            _watcher.Renamed += OnChanged;
            _watcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            var renamed = e as RenamedEventArgs;
            if (!string.Equals(e.FullPath, (string)_filePath, StringComparison.OrdinalIgnoreCase) &&
                (renamed == null || !string.Equals(renamed.OldFullPath, (string)_filePath, StringComparison.OrdinalIgnoreCase)))
                return;

            _timer.Change(_delay, Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
            _watcher.Dispose();
            _timer.Dispose();
        }
    }
}
