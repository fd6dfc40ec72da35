using System;
using GleamTech.IO;
using GleamTech.Reflection;

namespace GleamTech
{
    /// <summary>
    /// Settings shared by every GleamTech component in the application.
    /// </summary>
    public class GleamTechConfiguration
    {
        private TemporaryFolder _temporaryFolder = TemporaryFolder.GetSystemTemporaryFolder();

        public static GleamTechConfiguration Current { get; } = new GleamTechConfiguration();

        public static AssemblyInfo AssemblyInfo { get; } = new AssemblyInfo(typeof(GleamTechConfiguration).Assembly);

        /// <summary>
        /// Components that keep the folder elsewhere follow a change through TemporaryFolderChanged.
        /// </summary>
        public TemporaryFolder TemporaryFolder
        {
            get => _temporaryFolder;
            set
            {
                _temporaryFolder = value ?? throw new ArgumentNullException(nameof(value));
                TemporaryFolderChanged?.Invoke(value);
            }
        }

        public event Action<TemporaryFolder> TemporaryFolderChanged;
    }
}
