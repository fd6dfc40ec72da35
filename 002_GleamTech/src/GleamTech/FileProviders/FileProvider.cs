using System.IO;
using Newtonsoft.Json;

namespace GleamTech.FileProviders
{
    /// <summary>
    /// A file to read or write, named by File. A provider that CanSerialize can be saved (as JSON
    /// with its type) and opened again later; one that cannot (e.g. over a stream) lives only in
    /// memory.
    /// </summary>
    public abstract class FileProvider
    {
        public string File { get; set; }

        [JsonIgnore]
        public abstract bool CanSerialize { get; }

        /// <summary>
        /// A shallow copy; setting File on the copy names another file next to the same backing store.
        /// </summary>
        public virtual FileProvider Clone()
        {
            return (FileProvider)MemberwiseClone();
        }

        public abstract FileProviderInfo GetInfo();

        public abstract Stream OpenRead();

        public abstract Stream OpenWrite();
    }
}
