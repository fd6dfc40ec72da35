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
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            FileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version is string fileVersion ? new Version(fileVersion) : Version;
            InformationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? Version.ToString();
            ProductUrl = GetMetadata("ProductUrl");
            LicenseVersion = GetMetadata("LicenseVersion") is string licenseVersion ? new Version(licenseVersion) : null;
            DbSchemaVersion = GetMetadata("DbSchemaVersion") is string dbSchemaVersion ? new Version(dbSchemaVersion) : null;
        }

        public Assembly Assembly { get; }

        public string Product { get; }

        public Version Version { get; }

        public string Copyright { get; }

        public Version FileVersion { get; }

        public string InformationalVersion { get; }

        /// <summary>
        /// The product's web address (AssemblyMetadata "ProductUrl").
        /// </summary>
        public string ProductUrl { get; }

        /// <summary>
        /// The oldest licence version this build accepts (AssemblyMetadata "LicenseVersion").
        /// </summary>
        public Version LicenseVersion { get; }

        /// <summary>
        /// The database schema version this build works with (AssemblyMetadata "DbSchemaVersion").
        /// </summary>
        public Version DbSchemaVersion { get; }

        private string GetMetadata(string key)
        {
            return Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value;
        }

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
