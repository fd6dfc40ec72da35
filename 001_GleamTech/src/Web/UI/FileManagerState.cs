/*
 * Serializable snapshot of file manager settings: language, root folders, file-list columns,
 * temporary folder, zip size limit and display options. Anyone can read it, but the internal
 * setters let only code in this assembly fill it in. The properties are plain pass-throughs to
 * private fields and do no checks.
 */
#region Imports

using System;
using System.Reflection;
using GleamTech.Util;

#endregion

namespace GleamTech.Web.UI
{
    [Serializable]
    public class FileManagerState
    {
        #region Constructors

        /// <summary>
        /// Leaves every field at its default, with null strings and arrays, false flags and a zero
        /// byte limit, until assembly code sets them.
        /// </summary>
        public FileManagerState()
        { }

        #endregion

        #region Properties

        [Obfuscation(Exclude = true)]
        public string LanguageName
        {
            get { return _languageName; }
            internal set { _languageName = value; }
        }

        [Obfuscation(Exclude = true)]
        public FileManagerRootFolder[] RootFolders
        {
            // Returns the stored array itself, so a caller that changes its elements changes this
            // state.
            get { return _rootFolders; }
            internal set { _rootFolders = value; }
        }

        [Obfuscation(Exclude = true)]
        public FileManagerGridColumn[] FileListColumns
        {
            get { return _fileListColumns; }
            internal set { _fileListColumns = value; }
        }

        [Obfuscation(Exclude = true)]
        public string TemporaryFolder
        {
            get { return _temporaryFolder; }
            internal set { _temporaryFolder = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool MaxZipFileSizeUnlimited
        {
            get { return _maxZipFileSizeUnlimited; }
            internal set { _maxZipFileSizeUnlimited = value; }
        }

        [Obfuscation(Exclude = true)]
        public long MaxZipFileSizeInBytes
        {
            get { return _maxZipFileSizeInBytes; }
            internal set { _maxZipFileSizeInBytes = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool ShowFileExtensions
        {
            get { return _showFileExtensions; }
            internal set { _showFileExtensions = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool ShowHiddenFilesAndFolders
        {
            get { return _showHiddenFilesAndFolders; }
            internal set { _showHiddenFilesAndFolders = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool ShowSystemFilesAndFolders
        {
            get { return _showSystemFilesAndFolders; }
            internal set { _showSystemFilesAndFolders = value; }
        }

        [Obfuscation(Exclude = true)]
        public bool ShowSystemTypeDescriptions
        {
            get { return _showSystemTypeDescriptions; }
            internal set { _showSystemTypeDescriptions = value; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Backing fields hold the values exactly as set; nothing here checks them or keeps one
        /// value in step with another.
        /// </summary>
        private string _languageName;
        private FileManagerRootFolder[] _rootFolders;
        private FileManagerGridColumn[] _fileListColumns;
        private string _temporaryFolder;
        private bool _maxZipFileSizeUnlimited;
        private long _maxZipFileSizeInBytes;
        private bool _showFileExtensions;
        private bool _showHiddenFilesAndFolders;
        private bool _showSystemFilesAndFolders;
        private bool _showSystemTypeDescriptions;

        #endregion
    }
}
