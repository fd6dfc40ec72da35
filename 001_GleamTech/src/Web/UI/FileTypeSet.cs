using System;
using System.Collections.Generic;

namespace GleamTech.Web.UI
{
    /// <summary>
    /// A set of file type patterns such as "*.jpg", compared without regard to case. Its text form
    /// is the patterns separated by ";" (e.g. "*.jpg;*.png"), as AccessControlEntry.AllowedFileTypes
    /// and DeniedFileTypes hold them.
    /// </summary>
    public class FileTypeSet : HashSet<string>
    {
        public FileTypeSet(IEnumerable<string> fileTypes)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (var fileType in fileTypes)
            {
                var trimmed = fileType.Trim();
                if (trimmed.Length > 0)
                    Add(trimmed);
            }
        }

        /// <summary>
        /// Returns null for a null or empty text, which means no file types are given.
        /// </summary>
        public static FileTypeSet Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            return new FileTypeSet(value.Split(';'));
        }

        public override string ToString()
        {
            return string.Join(";", this);
        }
    }
}
