/*
 * Name-value pair for a setting, keyed by its 50-character Name, with a Value of up to 255
 * characters.
 */
using System.Data;
using GleamTech.Data;

namespace GleamTech.FileVista.Models
{
    public class SettingModel
    {
        [Field(PrimaryKey = true, Type = DbType.String, Size = 50)]
        public string Name { get; set; }

        [Field(Type = DbType.String, Size = 255)]
        public string Value { get; set; }
    }
}
