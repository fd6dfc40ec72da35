/*
 * Maps message names to texts in one static dictionary, read through GetFileManager.
 */
using System.Collections.Generic;

namespace GleamTech.Web.UI
{
    /// <summary>
    /// Texts of the file manager's folder rules, looked up by name.
    /// </summary>
    internal static class Res
    {
        /// <summary>
        /// Built with the default comparer, so keys are matched ordinally and case-sensitively, and
        /// a name must match exactly.
        /// </summary>
        private static readonly Dictionary<string, string> fileManagerTexts = new Dictionary<string, string>
        {
            { "Error_InvalidQuota", "A quota must be empty or a whole number followed by KB, MB, GB or TB, such as \"500 MB\"." },
            { "Error_FileTypeNotAllowed", "The file \"{0}\" is not of an allowed type ({1})." },
            { "Error_QuotaExceeded", "\"{0}\" ({1}) does not fit in the quota of {2}." },
            { "Error_AccessDenied", "Access to \"{0}\" is denied." },
            { "Error_NotPhysical", "\"{0}\" is not a folder on this server: the file manager opens physical root folders only." }
        };

        internal static string GetFileManager(string name)
        {
            // The indexer throws KeyNotFoundException for an unknown name rather than returning
            // null.
            return fileManagerTexts[name];
        }
    }
}
