/*
 * Specializes the generic path base for paths whose separator is a backslash, passing '\\' to the
 * base on construction. The base creates new instances through the two CreateInstance overrides,
 * either from a raw string or from an already split root, parts list and trailing-slash flag.
 */
using System.Collections.Generic;

namespace GleamTech.IO
{
    public sealed class BackSlashPath : PathBase<BackSlashPath>
    {
        public static BackSlashPath Empty = new BackSlashPath(string.Empty);

        public BackSlashPath(string path)
            : base(path, '\\')
        {
        }

        private BackSlashPath(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash)
            : base(rootName, root, parts, pathSeparator, hasTrailingSlash)
        {
        }

        protected override BackSlashPath CreateInstance(string path)
        {
            return new BackSlashPath(path);
        }

        protected override BackSlashPath CreateInstance(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash)
        {
            return new BackSlashPath(rootName, root, parts, pathSeparator, hasTrailingSlash);
        }

        /// <summary>
        /// A null maps to null in both directions, so a null string never reaches the constructor.
        /// </summary>
        public static implicit operator BackSlashPath(string value)
        {
            return value != null ? new BackSlashPath(value) : null;
        }

        public static implicit operator string(BackSlashPath value)
        {
            return value != null ? value.ToString() : null;
        }
    }
}
