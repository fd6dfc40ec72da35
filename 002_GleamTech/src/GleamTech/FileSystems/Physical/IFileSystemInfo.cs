/*
 * Members shared by files and directories: existence, names, extension, attributes, deletion, and
 * each timestamp in both local and UTC form. Attributes can be read through the property or
 * through GetAttributesWithException, and RemoveAttributes takes a FileAttributes flag set.
 */
using System;
using System.IO;

namespace GleamTech.FileSystems.Physical
{
    public interface IFileSystemInfo
    {
        Boolean Exists { get; }

        String Name { get; }

        String Extension { get; }
        
        String FullName { get; }

        FileAttributes Attributes { get; set; }

        System.DateTime CreationTime { get; set; }

        System.DateTime CreationTimeUtc { get; set; }

        System.DateTime LastAccessTime { get; set; }

        System.DateTime LastAccessTimeUtc { get; set; }

        System.DateTime LastWriteTime { get; set; }

        System.DateTime LastWriteTimeUtc { get; set; }

        void Delete();

        FileAttributes GetAttributesWithException();

        void RemoveAttributes(FileAttributes attributes);
    }
}
