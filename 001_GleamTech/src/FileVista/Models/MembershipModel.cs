using System.Data;
using GleamTech.Data;

namespace GleamTech.FileVista.Models
{
    /// <summary>
    /// A user's membership of a group ([Membership]), with the user or group it joins when a query
    /// reads them.
    /// </summary>
    public class MembershipModel
    {
        [Field(Type = DbType.Int32)]
        public int UserId { get; set; }

        [Field(Type = DbType.Int32)]
        public int GroupId { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool IsGroupManager { get; set; }

        public UserModel UserModel { get; set; }

        public GroupModel GroupModel { get; set; }
    }
}
