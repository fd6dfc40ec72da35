using System;

namespace GleamTech.Globalization
{
    /// <summary>
    /// Flags for loading specific parts of a language file
    /// </summary>
    [Flags]
    public enum LanguageFileLoadOptions
    {
        /// <summary>
        /// Each flag is a separate bit, so parts combine with | and are tested with &amp;.
        /// </summary>
        Head      = 1 << 0,
        Values    = 1 << 1,
        Tags      = 1 << 2,
        Comments  = 1 << 3,

        /// <summary>
        /// All is 15: 1 + 2 + 4 + 8, the four flags set together.
        /// </summary>
        All = Head | Values | Tags | Comments,

        /// <summary>
        /// Read by LanguageManager: a missing file, or a file that names another culture than its
        /// file name, is an error rather than an empty file.
        /// </summary>
        ThrowIfFileNotFound = 1 << 4,
        ThrowIfFileNameCultureMismatch = 1 << 5
    }
}
