/*
 * Splits a URL string into scheme, authority, host, port, path, query and fragment with a single
 * regex match; each property reads one named group. Absent parts, and every part of a string the
 * pattern does not match, read as empty strings.
 */
using System.Text.RegularExpressions;

namespace GleamTech.Util
{
    public class UrlString
    {
        /// <summary>
        /// Path, query and fragment exclude their leading '/', '?' and '#'. Without "://", the text
        /// before the first '/' becomes the host, so "site/a/b" gives Host "site" and Path "a/b".
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"^(?:(?<scheme>[^:/\?#]+)://)?(?<authority>(?<host>[^:/\?#]*)(?::(?<port>[0-9]*))?)?(?:/(?<path>[^\?#]*))?(?:\?(?<query>[^#]*))?(?:#(?<fragment>.*))?$", RegexOptions.Compiled);
        private readonly GroupCollection _groups;

        public UrlString(string url)
        {
            Match match = UrlRegex.Match(url);
            _groups = match.Groups;
        }

        public string Protocol
        {
            get { return _groups["scheme"].Value; }
        }

        public string HostWithPort
        {
            get { return _groups["authority"].Value; }
        }

        public string Host
        {
            get { return _groups["host"].Value; }
        }

        public string Port
        {
            get { return _groups["port"].Value; }
        }

        public string Path
        {
            get { return _groups["path"].Value; }
        }

        public string Query
        {
            get { return _groups["query"].Value; }
        }

        public string Hash
        {
            get { return _groups["fragment"].Value; }
        }
    }
}
