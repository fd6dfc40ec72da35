using System;
using System.Reflection;

namespace GleamTech.Reflection
{
    /// <summary>
    /// The embedded resources of an assembly under the namespace of a locator type, looked up by
    /// their relative file paths (e.g. <c>Html\Page.html</c>).
    /// </summary>
    public class AssemblyResourceStore
    {
        /// <summary>
        /// The state object is kept for the store's owner; it is not used here.
        /// </summary>
        public AssemblyResourceStore(string name, Type locatorType, object state = null)
        {
            Name = name;
            Assembly = locatorType.Assembly;
            Namespace = locatorType.Namespace;
            State = state;
        }

        public string Name { get; }

        public Assembly Assembly { get; }

        public string Namespace { get; }

        public object State { get; }

        public AssemblyResourceStoreItem Get(string relativeFilePath)
        {
            return new AssemblyResourceStoreItem(this, relativeFilePath);
        }
    }
}
