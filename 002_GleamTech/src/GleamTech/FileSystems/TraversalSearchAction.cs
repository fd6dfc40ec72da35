/*
 * Choice made at each search step; Continue is 0, so it is the default.
 */
namespace GleamTech.FileSystems
{
    public enum TraversalSearchAction
    {
        Continue,

        Skip,

        Stop
    }
}
