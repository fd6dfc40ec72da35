/*
 * Read is 1 and Write is 2; no member is named for 0.
 */
namespace GleamTech.FileSystems
{
    public enum FileAccessOption
    {
        Read = 1,
        Write = 2
    }
}
