using System;
using System.Data;

namespace GleamTech.Data
{
    /// <summary>
    /// Marks a model property as a column of the model's table, with the parameter type and size
    /// that <see cref="DbProvider"/> and <see cref="DbCommandExtension"/> give its values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FieldAttribute : Attribute
    {
        public bool PrimaryKey { get; set; }

        public DbType Type { get; set; }

        /// <summary>
        /// Zero leaves the provider's default size in place.
        /// </summary>
        public int Size { get; set; }
    }
}
