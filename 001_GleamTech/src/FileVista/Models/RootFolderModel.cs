/*
 * Data model for a root folder: a named location with a description and creation and modification
 * times, each stored property typed by its Field attribute.
 */
using System.Data;
using GleamTech.Data;

namespace GleamTech.FileVista.Models
{
    public class RootFolderModel
    {
        [Field(PrimaryKey = true, Type = DbType.Int32)]
        public int Id { get; set; }

        [Field(Type = DbType.String, Size = 50)]
        public string Name { get; set; }

        /// <summary>
        /// Size 500, larger than any other string column in these models.
        /// </summary>
        [Field(Type = DbType.String, Size = 500)]
        public string Location { get; set; }

        [Field(Type = DbType.String, Size = 100)]
        public string Description { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime CreationTime { get; set; }

        [Field(Type = DbType.DateTime)]
        public System.DateTime? LastModifiedTime { get; set; }
    }
}
