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

        public Stream GetStream()
        {
            return AssemblyResourceHelper.GetResourceStream(Store.Assembly, Store.Namespace, RelativeFilePath);
        }
    }
}
