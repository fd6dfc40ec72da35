/*
 * TopOnly is 0, so it is the default value, and All is 1.
 */
namespace GleamTech.FileSystems
{
    public enum FolderSearchOption
    {
        TopOnly = 0,
        All = 1
    }
}
