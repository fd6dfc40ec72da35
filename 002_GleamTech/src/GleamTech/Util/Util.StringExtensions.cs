/*
 * String helpers for removing whitespace, truncating, joining non-empty parts and stripping a
 * prefix or suffix, plus trimming every writable public string property of an object by
 * reflection, optionally walking into nested objects with a shared visited set that stops cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GleamTech.Util
{
    public static class StringExtensions
    {
        public static string RemoveWhiteSpace(this string self)
        {
            // char.IsWhiteSpace covers tabs, line breaks and Unicode spaces, so "a b\tc" becomes
            // "abc".
            return new string(self.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        public static string Truncate(this string value, int maxLength)
        {
            // A null value yields null; "abcdef" with maxLength 3 gives "abc", a shorter string
            // comes back whole, and a negative maxLength makes Substring throw.
            return value?.Substring(0, Math.Min(value.Length, maxLength));
        }

        /// <summary>
        /// Changes the object in place and returns the same instance. Only public instance
        /// properties of the runtime type count; indexers and read-only strings are skipped, and
        /// a nested object already visited is not trimmed again.
        /// </summary>
        public static TSelf TrimStringProperties<TSelf>(this TSelf self, bool includeNested = false, HashSet<object> visited = null) where TSelf : class
        {
            if (self == null)
                return default(TSelf);

            if (includeNested)
            {
                // The same set is passed down every recursive call, so an object reached twice,
                // including through a cycle, is processed once; the set compares objects with
                // their own Equals.
                visited = visited ?? new HashSet<object>();
                if (!visited.Add(self))
                    return self;
            }

            var bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

            foreach (var propertyInfo in self.GetType().GetProperties(bindingFlags))
            {
                // Write-only properties and indexers are skipped; because indexers are skipped,
                // strings stored as elements of a list or array are not reached.
                if (!propertyInfo.CanRead || propertyInfo.GetIndexParameters().Length > 0)
                    continue;

                var propertyType = propertyInfo.PropertyType;

                if (propertyType == typeof(string))
                {
                    if (!propertyInfo.CanWrite)
                        continue;

                    var stringValue = (string)propertyInfo.GetValue(self, null);

                    if (stringValue != null)
                        propertyInfo.SetValue(self, stringValue.Trim(), null);
                }
                else if (includeNested)
                {
                    // A property declared as object is skipped even when it holds a nested object.
                    if (propertyType == typeof(object))
                        continue;

                    //only trim string fields in nested objects, not the nested objects themselves
                    switch (Type.GetTypeCode(propertyType))
                    {
                        case TypeCode.Object:
                            var propertyValue = propertyInfo.GetValue(self, null);

                            if (propertyValue != null)
                                TrimStringProperties(propertyValue, true, visited);

                            break;
                    }
                }
            }

            return self;
        }


        public static string JoinIgnoreEmpty(string separator, params string[] values)
        {
            // Null and empty entries are dropped but whitespace-only ones are kept: ("-", "a", "",
            // null, "b") gives "a-b".
            return string.Join(separator, values.Where(s => !string.IsNullOrEmpty(s)));
        }

        public static string JoinIgnoreEmpty(string separator, IEnumerable<string> values)
        {
            return string.Join(separator, values.Where(s => !string.IsNullOrEmpty(s)));
        }

        public static string StripPrefix(this string value, string prefix, bool ignoreCase = true)
        {
            // The prefix must be strictly shorter than the value, so a value equal to its prefix
            // comes back unchanged; with the default case-insensitive ordinal match, ("FooBar",
            // "foo") gives "Bar".
            if (
                string.IsNullOrEmpty(value) || 
                string.IsNullOrEmpty(prefix) ||
                prefix.Length >= value.Length)
                return value;

            if (!value.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                return value;

            return value.Substring(prefix.Length, value.Length - prefix.Length);
        }

        public static string StripSuffix(this string value, string suffix, bool ignoreCase = true)
        {
            // Same rules as StripPrefix but at the end: ("file.TXT", ".txt") gives "file".
            if (string.IsNullOrEmpty(value) ||
                string.IsNullOrEmpty(suffix) ||
                suffix.Length >= value.Length)
                return value;

            if (!value.EndsWith(suffix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                return value;

            return value.Substring(0, value.Length - suffix.Length);
        }
    }

}
