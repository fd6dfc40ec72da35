using System.Text.RegularExpressions;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// Matches a name against a search pattern of the file system calls, where "*" stands for any
    /// characters and "?" for one, without regard to case, as the disk search does.
    /// </summary>
    internal static class SearchPattern
    {
        public static bool IsMatch(string name, string searchPattern)
        {
            if (string.IsNullOrEmpty(searchPattern) || searchPattern == "*" || searchPattern == "*.*")
                return true;

            var regex = "^" + Regex.Escape(searchPattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(name, regex, RegexOptions.IgnoreCase);
        }
    }
}
