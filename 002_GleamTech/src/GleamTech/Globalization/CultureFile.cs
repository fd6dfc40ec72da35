/*
 * Locates one culture's file, either as an embedded resource through an AssemblyResourceStoreItem
 * or as a path on disk. Each constructor sets one source and leaves the other null. Exists,
 * GetStream and GetLastModifiedTimeUtc choose their branch by whether the resource item is set.
 */
using System;
using System.Globalization;
using System.IO;
using GleamTech.Reflection;

namespace GleamTech.Globalization
{
    /// <summary>
    /// The file of one culture of a CultureManager: an embedded resource or a file on disk.
    /// </summary>
    public class CultureFile
    {
        private readonly AssemblyResourceStoreItem _assemblyResourceStoreItem;
        private readonly string _physicalFilePath;

        public CultureFile(CultureInfo culture, AssemblyResourceStoreItem assemblyResourceStoreItem)
        {
            Culture = culture;
            _assemblyResourceStoreItem = assemblyResourceStoreItem;
        }

        public CultureFile(CultureInfo culture, string physicalFilePath)
        {
            Culture = culture;
            _physicalFilePath = physicalFilePath;
        }

        public CultureInfo Culture { get; }

        /// <summary>
        /// For a resource, the name is built from the store's namespace and the item's relative
        /// path, then looked up in the store's assembly.
        /// </summary>
        public bool Exists => _assemblyResourceStoreItem != null
            ? AssemblyResourceHelper.FindResourceName(_assemblyResourceStoreItem.Store.Assembly,
                  AssemblyResourceHelper.ConstructResourceName(_assemblyResourceStoreItem.Store.Namespace, _assemblyResourceStoreItem.RelativeFilePath)) != null
            : File.Exists(_physicalFilePath);

        public Stream GetStream()
        {
            // The caller owns the returned stream and must dispose it.
            return _assemblyResourceStoreItem != null ? _assemblyResourceStoreItem.GetStream() : File.OpenRead(_physicalFilePath);
        }

        /// <summary>
        /// An embedded file is as new as its assembly.
        /// </summary>
        public DateTime GetLastModifiedTimeUtc()
        {
            return File.GetLastWriteTimeUtc(_assemblyResourceStoreItem != null ? _assemblyResourceStoreItem.Store.Assembly.Location : _physicalFilePath);
        }
    }
}
