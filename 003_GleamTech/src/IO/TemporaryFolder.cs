namespace GleamTech.IO
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Security.Principal;
    using System.Xml.Serialization;
    using Util;

    /// <summary>
    /// Represents a disposable path in the file system.
    /// </summary>
    [DataContract(Namespace = Constants.XmlNamespace)]
    #pragma warning disable 615, 616
    [Serializable]
    #pragma warning restore 615, 616
    public class TemporaryFolder
    {
        #region Constants and Fields

        /// <summary>
        /// Subfolder created under the system path for this library's files.
        /// </summary>
        private const string ParentFolder = "GleamTech";

        private static readonly PhysicalPath SystemPath;
        private static readonly PhysicalPath SystemCompanyPath;
        /// <summary>
        /// Set only when running under an ASP.NET dynamic directory.
        /// </summary>
        private static readonly bool MayNeedRevertingImpersonation;

        #endregion


        #region Initialization

        /// <summary>
        /// isSystemTemporaryPath is not checked here. Callers pass a value they already know.
        /// </summary>
        private TemporaryFolder(PhysicalPath path, bool isSystemTemporaryPath)
        {
            // Path is stored without a trailing slash.
            this.Path = path.RemoveTrailingSlash();
            IsSystem = isSystemTemporaryPath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryFolder"/> class.
        /// </summary>
        public TemporaryFolder(PhysicalPath path)
        {
            this.Path = path.RemoveTrailingSlash();

            // IsSystemTemporaryPath appends a slash itself, so passing the original path gives the
            // same result.
            IsSystem = IsSystemTemporaryPath(path);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Gets the path.
        /// </summary>
        public PhysicalPath Path { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is in system temporary folder.
        /// </summary>
        public bool IsSystem { get; private set; }

        #endregion


        #region Methods

        /// <summary>
        /// Returns this temporary path.
        /// </summary>
        /// <returns>This temporary path.</returns>
        public override string ToString()
        {
            return (string)Path;
        }

        /// <summary>
        /// Like <see cref="Access()"/>; with <paramref name="changeAccess"/> the folder is reached as the
        /// process identity (an impersonation is reverted until the result is disposed), as the system
        /// temporary folder always is.
        /// </summary>
        public IDisposable Access(bool changeAccess)
        {
            if (!changeAccess || IsSystem)
                return Access();

            // The context is taken first so the create and write test run as the process identity.
            // On success the caller disposes the returned context, which may be null.
            var context = GetSystemTemporaryPathContext();
            try
            {
                Access();
                return context;
            }
            catch
            {
                context?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Attempts to create the temporary folder and write permissions.
        /// </summary>
        /// <exception cref="TemporaryPathException">Temporary path is not accessible.</exception>
        /// <exception cref="PathTooLongException">Temporary path is too long.</exception>
        public IDisposable Access()
        {
            // Impersonation is reverted only for the system temporary folder.
            var systemTemporaryPathContext = (IsSystem ? GetSystemTemporaryPathContext() : null);

            try
            {
                Directory.CreateDirectory(Path);

                //Attempt to write a test file to verify write access
                using (var file = new TemporaryFileStream(Path.Append(GetTemporaryFileName())))
                {
                    //We just need to create and delete the file, not read/write. We can safely dispose here.
                }

                return systemTemporaryPathContext; //context will be disposed by the caller.
            }
            catch (Exception exception)
            {
                // Only UnauthorizedAccessException is translated. The context is released before
                // either throw.
                var temporaryPathException = GetTemporaryPathException(exception);

                systemTemporaryPathContext?.Dispose();

                if (temporaryPathException != null)
                    throw temporaryPathException;

                throw;
            }
        }

        /// <summary>
        /// Get a subfolder that will exist in this temporary folder.
        /// </summary>
        /// <param name="subfolderName">Name of subfolder to get.</param>
        /// <returns>Subfolder.</returns>
        public TemporaryFolder GetSubfolder(string subfolderName)
        {
            // The subfolder inherits IsSystem without checking again.
            return new TemporaryFolder(Path.Append(subfolderName), IsSystem);
        }

        /// <summary>
        /// Gets a temporary file that will exist in this temporary folder.
        /// </summary>
        public TemporaryFile GetFile(string extension = null)
        {
            // On success, ownership of the context passes to the returned TemporaryFile, which
            // disposes it.
            var systemTemporaryPathContext = (IsSystem ? GetSystemTemporaryPathContext() : null);

            try
            {
                Directory.CreateDirectory(Path);

                //We just need to create and delete the file, not read/write. We can safely dispose here.
                using (var file = new TemporaryFileStream(Path.Append(GetTemporaryFileName(extension)))) { }

                // A new name is generated here, so the returned file differs from the probe and is
                // not created by this call.
                return new TemporaryFile(Path.Append(GetTemporaryFileName(extension)), systemTemporaryPathContext);
            }
            catch (Exception exception)
            {
                var temporaryPathException = GetTemporaryPathException(exception);

                systemTemporaryPathContext?.Dispose();

                if (temporaryPathException != null)
                    throw temporaryPathException;

                throw;
            }
        }

        /// <summary>
        /// Gets a temporary file stream that will exist in this temporary folder.
        /// </summary>
        public TemporaryFileStream CreateStream()
        {
            // The context is disposed on return. The stream is opened as the process identity, and
            // impersonation resumes afterwards. using accepts null.
            using (IsSystem ? GetSystemTemporaryPathContext() : null)
            {
                try
                {
                    Directory.CreateDirectory(Path);
                    return new TemporaryFileStream(Path.Append(GetTemporaryFileName()));
                }
                catch (Exception exception)
                {
                    var temporaryPathException = GetTemporaryPathException(exception);
                    if (temporaryPathException != null)
                        throw temporaryPathException;

                    throw;
                }
            }
        }

        /// <summary>
        /// Gets a temporary file stream that will exist in this temporary folder after filling with the given input stream.
        /// </summary>
        /// <param name="inputStream">Stream to copy into this temporary file stream.</param>
        /// <param name="disposeAfterCopy">Flag signifying whether to dispose given input stream after it is copied or not.</param>
        /// <param name="rewindBeforeCopy">Flag signifying whether to rewind given input stream before it is copied or not.</param>
        public TemporaryFileStream CreateStreamFrom(Stream inputStream, bool disposeAfterCopy = false, bool rewindBeforeCopy = true)
        {
            // A non-seekable stream is copied from its current position.
            if (inputStream.CanSeek && rewindBeforeCopy)
                inputStream.Position = 0;

            var outputStream = CreateStream();
            inputStream.CopyTo(outputStream);
            outputStream.Flush();
            // Rewound so the caller reads from the start.
            outputStream.Position = 0;

            // The input is disposed only when the copy succeeded.
            if (disposeAfterCopy)
                inputStream.Dispose();

            return outputStream;
        }

        private string GetTemporaryFileName(string extension = null)
        {
            // The name is "tmp-" plus 32 hex digits plus the extension. For example, "PDF" or
            // ".pdf" gives ".pdf", and null or whitespace gives ".tmp".
            return "tmp-" + Guid.NewGuid().ToString("N") + (string.IsNullOrWhiteSpace(extension) ? ".tmp" : "." + extension.TrimStart('.').ToLowerInvariant());
        }

        private TemporaryPathException GetTemporaryPathException(Exception exception)
        {
            if (exception is UnauthorizedAccessException)
            {
                string errorMessage = string.Format("Access to the temporary path \"{0}\" is denied due to insufficient permissions.", Path);

                // The identity line is added only when a name is available.
                string identity = EnvironmentEx.CurrentIdentity;
                if (identity.Length > 0)
                    errorMessage += string.Format("\nPlease make sure the current windows identity \"{0}\" has \"Modify\" permission on the temporary path.", identity);

                errorMessage += "\nIf you are using impersonation, add any impersonated user (including IUSR) to IIS_IUSRS group which should already have access to temporary path by default. After the change, run 'iisreset' in Administrator Command Prompt.";

                return new TemporaryPathException(errorMessage, exception);
            }

            return null;
        }

        #endregion


        #region Static Methods

        static TemporaryFolder()
        {
            // The HOME environment variable takes precedence over the other sources.
            string githubConfigurationHome = Environment.GetEnvironmentVariable("HOME");
            if (!string.IsNullOrEmpty(githubConfigurationHome))
            {
                SystemPath = new PhysicalPath(githubConfigurationHome);
            }
            else if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.DynamicDirectory))
            {
                // This branch is the only one where impersonation may need reverting.
                SystemPath = new PhysicalPath(AppDomain.CurrentDomain.SetupInformation.DynamicBase);
                MayNeedRevertingImpersonation = true;
            }
            else
            {
                SystemPath = new PhysicalPath(System.IO.Path.GetTempPath());
            }

            // This is SystemPath plus ParentFolder, and it is the path returned by
            // GetSystemTemporaryFolder.
            SystemCompanyPath = SystemPath.Append(ParentFolder);
        }

        /// <summary>
        /// Returns true if the given path is in system temporary folder.
        /// </summary>
        /// <param name="path">Physical path to check.</param>
        /// <returns>Whether the given path is in system temporary folder or not.</returns>
        public static bool IsSystemTemporaryPath(PhysicalPath path)
        {
            // Trailing slashes on both sides keep "C:\Temp2" from matching "C:\Temp". The
            // comparison ignores case.
            string systemPath = SystemPath.AppendTrailingSlash().ToString();
            return path.AppendTrailingSlash().ToString().StartsWith(systemPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a temporary folder for the given path if it is in system temporary folder, otherwise null.
        /// </summary>
        public static TemporaryFolder GetIfSystemTemporaryFolder(PhysicalPath path)
        {
            if (!IsSystemTemporaryPath(path))
                return null;

            return new TemporaryFolder(path, true);
        }

        /// <summary>
        /// Returns system temporary folder.
        /// </summary>
        public static TemporaryFolder GetSystemTemporaryFolder()
        {
            // IsSystem comes out true because this path lies under SystemPath.
            return new TemporaryFolder(SystemCompanyPath);
        }


        /// <summary>
        /// Converts the specified string to temporary folder instance.
        /// </summary>
        /// <param name="value">A string to convert to temporary folder instance.</param>
        /// <returns>Temporary folder instance.</returns>
        public static implicit operator TemporaryFolder(string value)
        {
            return (value == null ? null : new TemporaryFolder(value));
        }

        /// <summary>
        /// Converts the specified temporary folder instance to string.
        /// </summary>
        /// <param name="value">A temporary folder instance to convert to string.</param>
        /// <returns>String.</returns>
        public static implicit operator string(TemporaryFolder value)
        {
            return (value == null ? null : value.ToString());
        }

        /// <summary>
        /// Returns null when no revert is needed or when anything fails. Otherwise, disposing the
        /// result restores the thread's impersonation.
        /// </summary>
        private static IDisposable GetSystemTemporaryPathContext()
        {
            if (MayNeedRevertingImpersonation)
            {
                try
                {
                    var currentIdentity = WindowsIdentity.GetCurrent();
                    if (currentIdentity.ImpersonationLevel == TokenImpersonationLevel.Impersonation ||
                        currentIdentity.ImpersonationLevel == TokenImpersonationLevel.Delegation)
                    {
                        // IntPtr.Zero reverts the thread to the process identity.
                        return WindowsIdentity.Impersonate(IntPtr.Zero);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return null;
        }

        #endregion
    }
}
