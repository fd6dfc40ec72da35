/*
 * Carries a file system failure as a kind plus the path, and for some kinds the identity of the
 * account used. The user-facing message is built only when Message is read. The kind-based
 * constructors pass a null message to Exception and let the Message override pick a resource
 * format by kind. The message constructor marks the error General and returns its text as given.
 */
using System;
using System.Globalization;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// A file system error of a known kind about a path shown relative to the file system's display
    /// path. The message of a kind comes from the library's resources when it is read.
    /// </summary>
    public class FileSystemException : Exception
    {
        private readonly string _message;

        public FileSystemException(FileSystemExceptionKind kind, Exception innerException, string path)
            : this(kind, innerException, path, null)
        {
        }

        public FileSystemException(FileSystemExceptionKind kind, Exception innerException, string path, string identity)
            : base(null, innerException)
        {
            Kind = kind;
            Path = path;
            Identity = identity;
        }

        public FileSystemException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Only this constructor sets _message; the other constructors leave it null and never
            // use it, because their Kind is not General.
            Kind = FileSystemExceptionKind.General;
            _message = message;
        }

        public FileSystemExceptionKind Kind { get; }

        public string Path { get; }

        /// <summary>
        /// The account the access was made with, for AccessDenied.
        /// </summary>
        public string Identity { get; }

        public override string Message
        {
            get
            {
                // Each named kind maps to its own resource format.
                switch (Kind)
                {
                    case FileSystemExceptionKind.General: return _message;
                    case FileSystemExceptionKind.FolderNotFound: return Format(CommonResources.FileSystemFolderNotFound);
                    case FileSystemExceptionKind.FileNotFound: return Format(CommonResources.FileSystemFileNotFound);
                    case FileSystemExceptionKind.FolderAlreadyExists: return Format(CommonResources.FileSystemFolderAlreadyExists);
                    case FileSystemExceptionKind.FileAlreadyExists: return Format(CommonResources.FileSystemFileAlreadyExists);
                    case FileSystemExceptionKind.DestinationIsSubfolder: return Format(CommonResources.FileSystemDestinationIsSubfolder);
                    case FileSystemExceptionKind.DestinationIsSameFolder: return Format(CommonResources.FileSystemDestinationIsSameFolder);
                    case FileSystemExceptionKind.DestinationIsSameFile: return Format(CommonResources.FileSystemDestinationIsSameFile);
                    // Every kind not named above, AccessDenied among them, falls to the
                    // access-denied format.
                    default: return Format(CommonResources.FileSystemAccessDenied);
                }
            }
        }

        private string Format(string format)
        {
            // Path fills placeholder {0} and Identity fills {1}. A format that uses only {0}
            // ignores Identity, and a null Identity formats as empty text.
            return string.Format(CultureInfo.CurrentCulture, format, Path, Identity);
        }
    }
}
