/*
 * Groups the notification entries, keyed by integer id, that apply at one access control list,
 * together with that list's inherit flag. InheritFrom merges a parent list into this one, and for
 * each type this list's own entries win over the parent's.
 */
using System.Collections.Generic;
using GleamTech.FileVista.Models;

namespace GleamTech.FileVista
{
    public class NotificationEntryList : IInheritable
    {
        #region Properties

        public bool Inherit { get; private set; }

        public Dictionary<int, NotificationEntry> Entries { get; private set; }

        #endregion

        #region Constructors

        public NotificationEntryList(AccessControlEntryModel sourceModel)
        {
            // The flag comes from the source entry's parent list. Entries starts empty, and the
            // source entry itself is not added here.
            Inherit = sourceModel.ParentAccessControlListModel.Inherit;
            Entries = new Dictionary<int, NotificationEntry>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Ids present in both lists are combined; ids found only in the parent are added to this
        /// list as the parent has them.
        /// </summary>
        public void InheritFrom(IInheritable parent)
        {
            // Throws InvalidCastException if the parent is any other IInheritable type.
            var parentEntryList = (NotificationEntryList)parent;

            foreach (KeyValuePair<int, NotificationEntry> entryPair in Entries)
            {
                int entryId = entryPair.Key;
                NotificationEntry entry = entryPair.Value;

                NotificationEntry parentEntry;
                if (parentEntryList.Entries.TryGetValue(entryId, out parentEntry))
                    entry.CombineInherited(parentEntry);
            }

            foreach (KeyValuePair<int, NotificationEntry> parentEntryPair in parentEntryList.Entries)
            {
                if (!Entries.ContainsKey(parentEntryPair.Key))
                    Entries.Add(parentEntryPair.Key, parentEntryPair.Value);
            }
        }

        #endregion
    }
}
