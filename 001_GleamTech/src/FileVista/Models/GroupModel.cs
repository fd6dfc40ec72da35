/*
 * Data models for groups and for the memberships linking users to groups. Each persisted property
 * carries a Field attribute stating its DbType, an optional Size and whether it is the primary
 * key.
 */
using System.Data;
using GleamTech.Data;

namespace GleamTech.FileVista.Models
{
    public class GroupModel
    {
        [Field(PrimaryKey = true, Type = DbType.Int32)]
        public int Id { get; set; }

        [Field(Type = DbType.String, Size = 50)]
        public string Name { get; set; }

        [Field(Type = DbType.String, Size = 100)]
        public string Description { get; set; }

        [Field(Type = DbType.Int32)]
        public int? MaximumMembers { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime CreationTime { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime? LastModifiedTime { get; set; }

        /// <summary>
        /// Has no Field attribute, so unlike the properties above it is not declared as a column.
        /// </summary>
        public int MemberCount { get; set; }
    }

    public class MembershipModel
    {
        [Field(Type = DbType.Int32)]
        public int UserId { get; set; }

        [Field(Type = DbType.Int32)]
        public int GroupId { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool IsGroupManager { get; set; }

        /// <summary>
        /// Object references with no Field attribute, held beside the two id fields.
        /// </summary>
        public UserModel UserModel { get; set; }

        public GroupModel GroupModel { get; set; }
    }
}
