using System.Resources;

namespace GleamTech.Web.UI
{
    /// <summary>
    /// The string table that obfuscated code reads its literals from by number. Its data is not in the
    /// repository, so its strings stay hidden: reading one throws.
    /// </summary>
    internal static class StringTable
    {
        internal static string Get(int id)
        {
            throw new MissingManifestResourceException(string.Format("String {0} of the string table is not available: the table's data is not in the repository.", id));
        }
    }
}
