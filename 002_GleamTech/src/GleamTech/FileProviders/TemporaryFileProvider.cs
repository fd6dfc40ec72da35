using GleamTech.IO;

namespace GleamTech.FileProviders
{
    /// <summary>
    /// This file provider is used to create temporary files that the underlying
    /// stream will automatically be closed and the files will be deleted on 
    /// disposal of this file provider.
    /// </summary>
    public class TemporaryFileProvider : StreamFileProvider
    {
        /// <summary>
        /// Constructs a new instance of <see cref="TemporaryFileProvider" />.
        /// </summary>
        public TemporaryFileProvider(string file) : 
            base(file, GleamTechConfiguration.Current.TemporaryFolder.CreateStream())
        {
            // OwnsStream makes disposal of this provider close the temporary stream, which the
            // summary relies on so the file can then be deleted.
            OwnsStream = true;
        }
    }
}
