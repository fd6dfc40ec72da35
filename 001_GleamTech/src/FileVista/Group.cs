/*
 * Captures one group membership at construction, copying the group's id and name and the member's
 * manager flag from a MembershipModel, whose GroupModel must be non-null.
 */
using GleamTech.FileVista.Models;
using Newtonsoft.Json;

namespace GleamTech.FileVista
{
    public class Group
    {
        #region Properties

        public int ModelId { get; private set; }
        public string Name { get; private set; }

        public bool IsManager { get; private set; }

        #endregion

        #region Constructors

        public Group(MembershipModel sourceModel)
        {
            ModelId = sourceModel.GroupModel.Id;
            Name = sourceModel.GroupModel.Name;
            
            IsManager = sourceModel.IsGroupManager;
        }

        #endregion
    }
}
