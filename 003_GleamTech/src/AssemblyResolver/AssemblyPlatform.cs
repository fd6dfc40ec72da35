/*
 * Operating systems that a merged assembly entry can be built for.
 */
namespace GleamTech.AssemblyResolver
{
    public enum AssemblyPlatform
    {
        NotSpecified = 0,

        Windows = 1,

        Linux = 2,

        OSX = 3
    }
}
