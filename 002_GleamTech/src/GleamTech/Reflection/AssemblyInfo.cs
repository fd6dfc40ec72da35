using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GleamTech.Reflection
{
    /// <summary>
    /// Descriptive data of an assembly: its product name and version, read from its attributes.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly assembly)
        {
            Assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));

            var assemblyName = assembly.GetName();
            // Without an AssemblyProduct attribute the assembly's simple name stands for the product.
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assemblyName.Name;
            Version = assemblyName.Version;
        }

        public Assembly Assembly { get; }

        public string Product { get; }

        public Version Version { get; }

        /// <summary>
        /// The build date recorded in the assembly (AssemblyMetadata "BuildDateUtc", round-trip
        /// format), or null when none is.
        /// </summary>
        public DateTime? BuildDateUtc
        {
            get
            {
                var value = Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "BuildDateUtc")?.Value;
                return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
            }
        }

        public DateTime LastModifiedTimeUtc => File.GetLastWriteTimeUtc(Assembly.Location);
    }
}
