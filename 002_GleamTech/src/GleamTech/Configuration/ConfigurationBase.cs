using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml;
using GleamTech.Reflection;
using Newtonsoft.Json;

namespace GleamTech.Configuration
{
    /// <summary>
    /// Base of a component's configuration. Every instance is numbered in creation order (InstanceId)
    /// and can be found again by that number; Current is created on first use and initialised by
    /// InitCurrent.
    /// </summary>
    public abstract class ConfigurationBase<T> where T : ConfigurationBase<T>, new()
    {
        private static readonly List<T> InstanceList = new List<T>();
        private static readonly Lazy<T> LazyCurrent = new Lazy<T>(() =>
        {
            var current = new T();
            current.InitCurrent();
            return current;
        });

        protected ConfigurationBase()
        {
            lock (InstanceList)
            {
                InstanceId = InstanceList.Count;
                InstanceList.Add((T)this);
            }
        }

        protected int InstanceId { get; }

        protected static T CurrentInternal => LazyCurrent.Value;

        private static readonly Lazy<AssemblyInfo> LazyAssemblyInfo = new Lazy<AssemblyInfo>(() => new AssemblyInfo(typeof(T).Assembly));

        /// <summary>
        /// The descriptive data of the assembly that holds the configuration class (the product's).
        /// </summary>
        protected static AssemblyInfo AssemblyInfoInternal => LazyAssemblyInfo.Value;

        protected static IReadOnlyList<T> Instances => InstanceList;

        protected virtual void InitCurrent()
        {
        }

        /// <summary>
        /// Sets properties from the application's appSettings, whose keys are the class name without
        /// "Configuration", a colon and the property name (e.g. <c>DocumentUltimate:LicenseKey</c>).
        /// </summary>
        public void Load(bool ignoreErrors = false)
        {
            var name = typeof(T).Name;
            var prefix = (name.EndsWith("Configuration") ? name.Substring(0, name.Length - "Configuration".Length) : name) + ":";

            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                if (!key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                try
                {
                    var property = typeof(T).GetProperty(key.Substring(prefix.Length), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null || !property.CanWrite)
                        throw new ConfigurationErrorsException("\"" + key + "\" does not name a setting.");

                    property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(ConfigurationManager.AppSettings[key]));
                }
                catch (Exception) when (ignoreErrors)
                {
                }
            }
        }

        /// <summary>
        /// Sets properties from a configuration file: in XML, the children of the root element are
        /// the properties (a nested object is an element with its own children).
        /// </summary>
        public void Load(string filePath, ConfigurationFileFormat format = ConfigurationFileFormat.Xml, bool ignoreErrors = false)
        {
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(stream);
                if (xmlDocument.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                    xmlDocument.RemoveChild(xmlDocument.FirstChild);

                try
                {
                    JsonConvert.PopulateObject(JsonConvert.SerializeXmlNode(xmlDocument, Newtonsoft.Json.Formatting.None, true), this);
                }
                catch (Exception) when (ignoreErrors)
                {
                }
            }
        }

        /// <summary>
        /// Writes the properties to a configuration file in the form <see cref="Load(string, ConfigurationFileFormat, bool)"/>
        /// reads, under a root element named after the class; properties at their default value are
        /// left out unless they say otherwise.
        /// </summary>
        public void Save(string filePath, ConfigurationFileFormat format = ConfigurationFileFormat.Xml)
        {
            var xmlDocument = JsonConvert.DeserializeXmlNode(
                JsonConvert.SerializeObject(this, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }),
                typeof(T).Name,
                true);
            xmlDocument.InsertBefore(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null), xmlDocument.FirstChild);

            using (var stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(true)))
                xmlDocument.Save(writer);
        }

        /// <summary>
        /// Sets every property back to its type's default value.
        /// </summary>
        public void Clear()
        {
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                property.SetValue(this, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
        }

        /// <summary>
        /// Sets properties from name/value pairs whose names are the key prefix (if any) and the
        /// property name; a value is read with the property type's converter, or its Parse/TryParse
        /// method, and an empty value sets a property of a reference type other than string to null.
        /// </summary>
        public void Load(NameValueCollection values, string keyPrefix, bool ignoreErrors)
        {
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var value = values[(keyPrefix ?? string.Empty) + property.Name];
                if (value == null)
                    continue;

                try
                {
                    property.SetValue(this, ConvertFromString(property.PropertyType, value));
                }
                catch (Exception) when (ignoreErrors)
                {
                }
            }
        }

        /// <summary>
        /// Writes the given properties (all when none are given) as name/value pairs that
        /// <see cref="Load(NameValueCollection, string, bool)"/> reads; a null property gives a null value.
        /// </summary>
        public void Save(NameValueCollection values, string keyPrefix, bool ignoreErrors, params Expression<Func<T, object>>[] propertyExpressions)
        {
            var properties = propertyExpressions.Length == 0
                ? typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                : propertyExpressions.Select(e => typeof(T).GetProperty(GetMemberName(e)));

            foreach (var property in properties)
            {
                try
                {
                    var value = property.GetValue(this);
                    var converter = TypeDescriptor.GetConverter(property.PropertyType);
                    // A type that its converter can not read back (a list such as UploadMethodList) is
                    // written with ToString, the form its Parse reads.
                    values[(keyPrefix ?? string.Empty) + property.Name] = value == null ? null
                        : converter.CanConvertFrom(typeof(string)) ? converter.ConvertToInvariantString(value) : value.ToString();
                }
                catch (Exception) when (ignoreErrors)
                {
                }
            }
        }

        private static object ConvertFromString(Type type, string value)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (value.Length == 0 && type != typeof(string) && (!type.IsValueType || underlyingType != null))
                return null;
            type = underlyingType ?? type;

            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(value);

            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
                return parse.Invoke(null, new object[] { value });

            var tryParse = type.GetMethod("TryParse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), type.MakeByRefType() }, null);
            var arguments = new object[] { value, null };
            if (tryParse != null && (bool)tryParse.Invoke(null, arguments))
                return arguments[1];

            throw new FormatException("\"" + value + "\" is not a valid " + type.Name + ".");
        }

        private static string GetMemberName(Expression<Func<T, object>> expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
