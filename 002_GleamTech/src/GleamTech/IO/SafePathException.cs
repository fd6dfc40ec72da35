using System;
using System.Text.RegularExpressions;

namespace GleamTech.IO
{
    /// <summary>
    /// An exception whose message can be shown to a client: rooted file system paths in it are cut
    /// down to their file names, so server folders are not disclosed.
    /// </summary>
    public class SafePathException<T> : Exception where T : SafePathException<T>
    {
        private static readonly Regex RootedPathRegex = new Regex(@"(?:[A-Za-z]:\\|\\\\|/)(?:[^\s'""<>|:*?\\/]+[\\/])+(?=[^\s'""<>|:*?\\/]*)");

        public SafePathException(string message)
            : base(MakeSafe(message))
        {
        }

        public SafePathException(string message, Exception innerException)
            : base(MakeSafe(message), innerException)
        {
        }

        public SafePathException(Exception innerException)
            : base(MakeSafe(innerException?.Message), innerException)
        {
        }

        private static string MakeSafe(string message)
        {
            return message == null ? null : RootedPathRegex.Replace(message, string.Empty);
        }
    }
}
