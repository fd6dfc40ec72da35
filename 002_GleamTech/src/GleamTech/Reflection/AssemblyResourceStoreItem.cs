using System.IO;

namespace GleamTech.Reflection
{
    /// <summary>
    /// One resource of an AssemblyResourceStore; the stream is opened on request.
    /// </summary>
    public class AssemblyResourceStoreItem
    {
        internal AssemblyResourceStoreItem(AssemblyResourceStore store, string relativeFilePath)
        {
            Store = store;
            RelativeFilePath = relativeFilePath;
        }

        public AssemblyResourceStore Store { get; }

        public string RelativeFilePath { get; }

        /// <summary>
        /// The manifest resource (its name as the assembly stores it, or as it would be named when
        /// the assembly has no such resource).
        /// </summary>
        public AssemblyResource Resource
        {
            get
            {
                var name = AssemblyResourceHelper.ConstructResourceName(Store.Namespace, RelativeFilePath);
                return new AssemblyResource(AssemblyResourceHelper.FindResourceName(Store.Assembly, name) ?? name);
            }
        }

        public Stream GetStream()
        {
            return AssemblyResourceHelper.GetResourceStream(Store.Assembly, Store.Namespace, RelativeFilePath);
        }
    }
}
