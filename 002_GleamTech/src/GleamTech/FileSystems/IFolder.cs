/*
 * Extends IEntry with whether a folder entry has subfolders.
 */
using System;

namespace GleamTech.FileSystems
{
    public interface IFolder : IEntry
    {
        Boolean HasFolders { get; }
    }
}
