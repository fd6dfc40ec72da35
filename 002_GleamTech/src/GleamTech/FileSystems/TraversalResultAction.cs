/*
 * Choice made for each traversal result; Yield is 0, so it is the default.
 */
namespace GleamTech.FileSystems
{
    public enum TraversalResultAction
    {
        Yield,

        Skip,

        Stop
    }
}
