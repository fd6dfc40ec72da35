/*
 * Traversal order choices; BreadthFirst is 0, so it is the default.
 */
namespace GleamTech.FileSystems
{
    public enum TraversalAlgorithm
    {
        BreadthFirst,

        DepthFirstPreOrder,

        DepthFirstPostOrder
    }
}
