/*
 * Keeps the notification entry lists of one root, keyed case-insensitively by path. It finds the
 * list that governs a path by walking up toward the root.
 */
using System;
using System.Collections.Generic;
using GleamTech.AspNet;
using GleamTech.FileVista.Models;
using GleamTech.Security;

namespace GleamTech.FileVista
{
    public class NotificationTree
    {
        #region Properties

        public InheritanceTree<NotificationEntryList> InheritanceTree { get; private set; }

        public Dictionary<string, NotificationEntryList> EntryLists { get; private set; }

        #endregion

        #region Constructors

        public NotificationTree()
        {
            InheritanceTree = new InheritanceTree<NotificationEntryList>();
            EntryLists = new Dictionary<string, NotificationEntryList>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Example: for a path two segments below the root, it tries the full path, then its
        /// parent, then the first segment, and last the RootPath key. The first hit wins, and null
        /// means none of these keys is in EntryLists.
        /// </summary>
        public NotificationEntryList GetEntryList(string path)
        {
            string currentPath = path;
            while (true)
            {
                NotificationEntryList entryList;
                if (EntryLists.TryGetValue(currentPath, out entryList))
                    return entryList;

                int lastIndexOfDirectorySeparatorChar = currentPath.LastIndexOf(AccessControlListModel.Separator);

                // A path with no separator is tried only as itself.
                if (lastIndexOfDirectorySeparatorChar < 0)
                    break;

                if (lastIndexOfDirectorySeparatorChar == 0)
                {
                    // When path equals RootPath, it was already tried as the first key.
                    if (path != AccessControlListModel.RootPath
                        && EntryLists.TryGetValue(AccessControlListModel.RootPath, out entryList))
                        return entryList;

                    break;
                }

                currentPath = currentPath.Substring(0, lastIndexOfDirectorySeparatorChar);
            }

            return null;
        }

        #endregion
    }
}
