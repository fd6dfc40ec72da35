/*
 * Converts between Location objects and key=value strings, and creates file systems from them.
 * Parse reads the string with DbConnectionStringBuilder, finds the Location subclass named by Type
 * among the loaded assemblies, and sets each matching public read-write property through its
 * TypeDescriptor converter; Format builds the string the other way. The three string forms share
 * Format and differ only in what they do to secured values: keep them, encrypt them with a key, or
 * replace them with asterisks. ParseSecured reverses the encrypted form, so it needs the same key
 * that ToSecuredString used.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using GleamTech.Cryptography;
using GleamTech.FileSystems.Physical;
using GleamTech.Providers;
using GleamTech.Reflection;

namespace GleamTech.FileSystems
{
    /// <summary>
    /// Where a file system is, written as a string like <c>Type=Physical; Path=C:\Files; UserName=u</c>:
    /// Type names the class (its name without "Location") and each other pair one of its properties.
    /// A string without pairs is a physical path. Secured properties (ProviderProperty.IsSecured)
    /// are encrypted in the secured string form and hidden in the censored one.
    /// </summary>
    public abstract class Location
    {
        private const string TypeKey = "Type";
        private const string CensoredValue = "********";

        public string Path { get; set; }

        public FileSystem GetFileSystem(string displayPath = null)
        {
            return DoCreateFileSystem(displayPath);
        }

        protected abstract FileSystem DoCreateFileSystem(string displayPath);

        public static Location Parse(string value)
        {
            return Parse(value, null);
        }

        public static Location ParseSecured(string value, string key)
        {
            return Parse(value, key);
        }

        public override string ToString()
        {
            return Format(value => value);
        }

        public string ToSecuredString(string key)
        {
            return Format(value => CryptoManager.Encrypt(value, key));
        }

        public string ToCensoredString()
        {
            return Format(value => CensoredValue);
        }

        public static implicit operator Location(string value)
        {
            // A null string converts to a null Location instead of throwing in Parse.
            return value == null ? null : Parse(value);
        }

        public static implicit operator string(Location value)
        {
            return value?.ToString();
        }

        private static Location Parse(string value, string key)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // A string with no '=' at all is a bare path, so "C:\Files" parses to a
            // PhysicalLocation with that Path.
            if (value.IndexOf('=') < 0)
                return new PhysicalLocation { Path = value };

            // DbConnectionStringBuilder handles quoting and looks keys up without regard to case,
            // so "type=Physical" is found as well.
            var builder = new DbConnectionStringBuilder { ConnectionString = value };
            if (!builder.TryGetValue(TypeKey, out var typeName))
                throw new FormatException(CommonResources.LocationInvalid);

            // "Physical" is matched against class names as "PhysicalLocation", ignoring case.
            var type = FindLocationType((string)typeName) ?? throw new FormatException(CommonResources.LocationTypeNotFound);
            var location = (Location)Activator.CreateInstance(type);

            // Keys with no matching property are ignored, and properties with no key keep their
            // defaults, such as UseHttps staying true.
            foreach (var property in GetProperties(type))
            {
                if (!builder.TryGetValue(property.Name, out var text))
                    continue;

                var propertyValue = (string)text;
                // Values are decrypted only when a key is given; plain Parse takes a secured value
                // as written, so parsing a censored string sets it to "********".
                if (key != null && IsSecured(property))
                    propertyValue = CryptoManager.Decrypt(propertyValue, key);

                // The converter turns the invariant text back into the property's type, for
                // example "False" into a bool.
                property.SetValue(location, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(propertyValue));
            }

            return location;
        }

        private string Format(Func<string, string> securedValue)
        {
            var type = GetType();
            // "PhysicalLocation" minus the eight letters of "Location" gives "Physical", the name
            // FindLocationType looks for.
            var builder = new DbConnectionStringBuilder { { TypeKey, type.Name.Substring(0, type.Name.Length - nameof(Location).Length) } };

            foreach (var property in GetProperties(type))
            {
                var value = property.GetValue(this);
                // Null properties are left out of the string, so Parse later leaves them at their
                // defaults.
                if (value == null)
                    continue;

                var text = TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
                builder[property.Name] = IsSecured(property) ? securedValue(text) : text;
            }

            return builder.ConnectionString;
        }

        private static PropertyInfo[] GetProperties(Type type)
        {
            // Read-write public properties take part, except indexers and those marked IsExcluded.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && p.GetCustomAttribute<ProviderPropertyAttribute>()?.IsExcluded != true)
                .ToArray();
        }

        private static bool IsSecured(PropertyInfo property)
        {
            return property.GetCustomAttribute<ProviderPropertyAttribute>()?.IsSecured == true;
        }

        private static Type FindLocationType(string typeName)
        {
            // Dynamic assemblies are skipped; when two assemblies have classes with the same
            // matching name, the first one found wins.
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => TypeCache.Get(assembly).FindInheritedClasses(typeof(Location), true))
                .FirstOrDefault(type => type.Name.Equals(typeName + nameof(Location), StringComparison.OrdinalIgnoreCase));
        }
    }
}
