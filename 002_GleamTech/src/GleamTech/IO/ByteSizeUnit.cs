/*
 * Units in order, from Bytes as 0 up to TB as 4.
 */
namespace GleamTech.IO
{
    public enum ByteSizeUnit
    {
        Bytes,
        KB,
        MB,
        GB,
        TB
    }
}
