/*
 * Archive and compression formats; Unknown is 0, so an unset value reads as Unknown.
 */
namespace GleamTech.FileSystems.Archive
{
    public enum ArchiveType
    {
        Unknown,

        Zip,

        SevenZip,

        Rar,

        Tar,

        TarGzip,

        TarBZip2,

        TarLZip,

        TarXz,

        GZip,

        BZip2,

        LZip,

        Xz
    }

}
