/*
 * Choice made on a traversal error; Throw is 0, so it is the default.
 */
namespace GleamTech.FileSystems
{
    public enum TraversalErrorAction
    {
        Throw,

        Continue
    }
}
