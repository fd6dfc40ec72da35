using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GleamTech.Data
{
    /// <summary>
    /// What <see cref="DbProvider"/> needs to know about a model type, read once per type: the
    /// table (the type name without a "Model" suffix) and the properties marked with
    /// <see cref="FieldAttribute"/>.
    /// </summary>
    public sealed class ModelInfoCache<T>
    {
        public static readonly ModelInfoCache<T> Value = new ModelInfoCache<T>();

        private ModelInfoCache()
        {
            var name = typeof(T).Name;
            TableName = name.EndsWith("Model") ? name.Substring(0, name.Length - "Model".Length) : name;

            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.IsDefined(typeof(FieldAttribute), true))
                .ToList();
            Properties = properties.ToDictionary(p => p.Name);
            FieldAttributes = properties.ToDictionary(p => p.Name, p => p.GetCustomAttribute<FieldAttribute>(true));
        }

        public string TableName { get; }

        public IDictionary<string, FieldAttribute> FieldAttributes { get; }

        public IDictionary<string, PropertyInfo> Properties { get; }
    }
}
