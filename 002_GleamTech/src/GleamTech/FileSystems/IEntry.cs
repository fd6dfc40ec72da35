/*
 * Describes a file or folder entry by its names, parent, timestamps and attribute flags. Only
 * DateModified is non-nullable, so an entry can leave the other values unknown.
 */
using System;

namespace GleamTech.FileSystems
{
    public interface IEntry
    {
        String Name { get; }

        String RelativeName { get; }

        String Parent { get; }

        Boolean IsFolder { get; }

        DateTime? DateCreated { get; set; }

        DateTime? DateAccessed { get; set; }

        DateTime DateModified { get; set; }
        
        Boolean? IsHidden { get; }

        Boolean? IsReadOnly { get; }

        Boolean? IsSystem { get; }

        void BeginUpdate();

        void EndUpdate();
    }
}
