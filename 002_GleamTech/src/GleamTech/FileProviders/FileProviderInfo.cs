using System;

namespace GleamTech.FileProviders
{
    /// <summary>
    /// What a provider knows of its file; Size and DateModified are null when it cannot tell.
    /// </summary>
    public class FileProviderInfo
    {
        public FileProviderInfo(string name, long? size, DateTime? dateModified)
        {
            Name = name;
            Size = size;
            DateModified = dateModified;
        }

        public string Name { get; }

        public long? Size { get; }

        public DateTime? DateModified { get; }
    }
}
