/*
 * Builds a tree of values keyed by path segments, then pushes inherited settings down it. AddNode
 * creates any missing intermediate nodes and stores a value at the end of the path; Cascade, run
 * after the nodes are added, visits nodes breadth-first, so each parent has already inherited
 * before its children copy from it.
 */
using System;
using System.Collections.Generic;
using GleamTech.Web.UI;

namespace GleamTech.FileVista
{
    public class InheritanceTree<T> where T : class, IInheritable
    {
        #region Properties

        public InheritanceTree<T> Parent { get; private set; }
        public Dictionary<string, InheritanceTree<T>> Children { get; private set; }
        public T Value { get; set; }

        #endregion

        #region Constructors

        public InheritanceTree()
            : this(null)
        {
        }

        public InheritanceTree(InheritanceTree<T> parent)
        {
            Parent = parent;
            // OrdinalIgnoreCase makes "Docs" and "docs" lead to the same child node.
            Children = new Dictionary<string, InheritanceTree<T>>(StringComparer.OrdinalIgnoreCase);
        }
        #endregion

        #region Methods

        public void AddNode(string path, T value)
        {
            var node = this;
            // Empty segments are dropped, so "/a//b/" walks "a" then "b", and an empty path stores
            // the value on the root itself.
            var pathSegments = path.Split(new[] { FileManagerAccessControl.Separator }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var pathSegment in pathSegments)
            {
                InheritanceTree<T> childNode;
                if (!node.Children.TryGetValue(pathSegment, out childNode))
                {
                    childNode = new InheritanceTree<T>(node);
                    node.Children.Add(pathSegment, childNode);
                }

                node = childNode;
            }

            // Replaces any value already at this path; intermediate nodes created on the way keep
            // a null Value.
            node.Value = value;
        }

        //Fills an inheritance tree in breadth-first order.
        //Perform inheritance considering the non-set values
        public void Cascade()
        {
            var queue = new Queue<InheritanceTree<T>>();

            queue.Enqueue(this);

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();

                var parent = node.Parent;
                // The root never inherits; a node with a null value or Inherit false is left as it
                // is, but its children are still queued below.
                if (parent != null && node.Value != null && node.Value.Inherit)
                {
                    // Climbs to the nearest ancestor that holds a value: for a/b/c where b has
                    // none, c inherits from a.
                    while (parent != null && parent.Value == null) //Skip null values
                        parent = parent.Parent;

                    if (parent != null)
                        node.Value.InheritFrom(parent.Value);
                }

                //Add child nodes to the queue.
                foreach (var child in node.Children.Values)
                    queue.Enqueue(child);
            }
        }

        #endregion
    }
}
