/*
 * Data model for a user account: identity and contact details, display and format cultures,
 * password state and flags, login and sign-up tracking, and timestamps, with Field attributes
 * giving each stored property's DbType and size.
 */
using System.Data;
using GleamTech.Data;

namespace GleamTech.FileVista.Models
{
    public class UserModel
    {
        [Field(PrimaryKey = true, Type = DbType.Int32)]
        public int Id { get; set; }

        [Field(Type = DbType.String, Size = 50)]
        public string Name { get; set; }

        [Field(Type = DbType.String, Size = 50)]
        public string FullName { get; set; }

        [Field(Type = DbType.String, Size = 50)]
        public string Email { get; set; }

        [Field(Type = DbType.String, Size = 100)]
        public string Description { get; set; }

        /// <summary>
        /// The UserType enum is marked DbType.Int32 rather than as a string.
        /// </summary>
        [Field(Type = DbType.Int32)]
        public UserType Type { get; set; }

        /// <summary>
        /// Both culture fields allow at most 16 characters.
        /// </summary>
        [Field(Type = DbType.String, Size = 16)]
        public string DisplayCulture { get; set; }

        [Field(Type = DbType.String, Size = 16)]
        public string FormatCulture { get; set; }

        /// <summary>
        /// Size 64, the same as the Password column in PublicLinkModel.
        /// </summary>
        [Field(Type = DbType.String, Size = 64)]
        public string Password { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool PasswordNeverExpires { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool CannotChangePassword { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool ForceChangePassword { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool IsDisabled { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool IsLockedOut { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime CreationTime { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime? LastModifiedTime { get; set; }

        /// <summary>
        /// Nullable, unlike LoginCount, which is a plain int.
        /// </summary>
        [Field(Type = DbType.DateTime)]
        public System.DateTime? LastLoginTime { get; set; }

        [Field(Type = DbType.Int32)]
        public int LoginCount { get; set; }

        /// <summary>
        /// DidSignUp, SignUpCode and SignUpConfirmed together hold the sign-up state.
        /// </summary>
        [Field(Type = DbType.Boolean)]
        public bool DidSignUp { get; set; }

        [Field(Type = DbType.String, Size = 32)]
        public string SignUpCode { get; set; }

        [Field(Type = DbType.Boolean)]
        public bool SignUpConfirmed { get; set; }

        /// <summary>
        /// Not nullable, unlike LastModifiedTime and LastLoginTime, so a UserModel always holds a
        /// value here.
        /// </summary>
        [Field(Type = DbType.DateTime)]
        public System.DateTime PasswordModifiedTime { get; set; }
    }
}
