/*
 * Enumerates raw entries as Object by search pattern. CreateEntry turns each one into an IEntry
 * under a base path, and IsVisited holds traversal state.
 */
using System;
using System.Collections.Generic;

namespace GleamTech.FileSystems
{
    public interface ITraversable
    {
        IEnumerable<Object> EnumerateEntries(String searchPattern);

        IEnumerable<Object> EnumerateFiles(String searchPattern);

        IEnumerable<Object> EnumerateFolders(String searchPattern);

        IEntry CreateEntry(Object source, String basePath);

        Boolean IsVisited { get; set; }
    }
}
