using System.Collections.Generic;

namespace GleamTech.IO
{
    public sealed class ForwardSlashPath : PathBase<ForwardSlashPath>
    {
        public static ForwardSlashPath Empty = new ForwardSlashPath(string.Empty);

        public ForwardSlashPath(string path)
            : base(path, '/')
        {
        }

        private ForwardSlashPath(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash)
            : base(rootName, root, parts, pathSeparator, hasTrailingSlash)
        {
        }

        protected override ForwardSlashPath CreateInstance(string path)
        {
            return new ForwardSlashPath(path);
        }

        protected override ForwardSlashPath CreateInstance(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash)
        {
            return new ForwardSlashPath(rootName, root, parts, pathSeparator, hasTrailingSlash);
        }

        public static implicit operator ForwardSlashPath(string value)
        {
            return value != null ? new ForwardSlashPath(value) : null;
        }

        public static implicit operator string(ForwardSlashPath value)
        {
            return value != null ? value.ToString() : null;
        }
    }
}
