/*
 * Reaches a file at a path relative to a Location by opening a new file system from that location
 * for each call. GetInfo disposes its file system before returning. OpenRead and OpenWrite keep
 * theirs open and wrap the returned stream, so disposing the stream then disposes the file system.
 */
using System.IO;
using GleamTech.FileSystems;
using GleamTech.IO;

namespace GleamTech.FileProviders
{
    /// <summary>
    /// A file under a Location, e.g. <c>new LocationFileProvider(@"C:\Documents", "report.docx")</c>;
    /// File is its path relative to the location.
    /// </summary>
    public class LocationFileProvider : FileProvider
    {
        public LocationFileProvider(Location location, string file)
        {
            Location = location;
            File = file;
        }

        public Location Location { get; set; }

        /// <summary>
        /// Location and File are all the state a copy needs, so this provider can be saved and
        /// opened again.
        /// </summary>
        public override bool CanSerialize => true;

        public override FileProviderInfo GetInfo()
        {
            using (var fileSystem = Location.GetFileSystem())
            {
                var file = fileSystem.GetFile(File);
                return new FileProviderInfo(file.Name, file.Size, file.DateModified);
            }
        }

        public override Stream OpenRead()
        {
            var fileSystem = Location.GetFileSystem();
            return new DisposeCallbackStream(fileSystem.OpenFile(File, FileAccessOption.Read), null, fileSystem.Dispose);
        }

        public override Stream OpenWrite()
        {
            var fileSystem = Location.GetFileSystem();
            return new DisposeCallbackStream(fileSystem.CreateFile(File), null, fileSystem.Dispose);
        }
    }
}
