/*
 * Extends IEntry with a byte size for file entries.
 */
using System;

namespace GleamTech.FileSystems
{
    public interface IFile : IEntry
    {
        Int64 Size { get; }
    }
}
