/*
 * Provides cached, strongly typed helpers for any enum type T: name and value checks, parsing,
 * name lookup and flag splitting and combining. Every lookup table is built once per T from the
 * member list in `_Enumeration` when the static fields initialize, and all methods only read those
 * tables. The tables depend on `_Enumeration`, so it must stay declared above them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GleamTech.Util
{
    public static class Enum<T> where T : System.Enum
    {
        private static readonly IEnumerable<T> _Enumeration = System.Enum.GetValues(typeof (T)).Cast<T>();

        /// <summary>
        /// Keys are upper-cased with the invariant culture, so the ignore-case parse methods must
        /// upper-case their input the same way. Two member names that differ only in case would
        /// collide here and make type initialization throw.
        /// </summary>
        private static readonly Dictionary<string, T> _ParsingFastIgnoreCase = _Enumeration.ToDictionary(k => System.Enum.GetName(typeof (T), k).ToUpperInvariant());
        private static readonly Dictionary<string, T> _ParsingFast = _Enumeration.ToDictionary(k => System.Enum.GetName(typeof(T), k));

        /// <summary>
        /// `ToDictionary` throws on duplicate keys, so two members sharing one value make type
        /// initialization fail. `Convert.ToInt32` throws for values outside the int range.
        /// </summary>
        private static readonly Dictionary<int, T> _GetFlagsFast = _Enumeration.ToDictionary(k => Convert.ToInt32(k));

        private static readonly Dictionary<T, string> _CachedEnumToString = _Enumeration.ToDictionary(k => k, v => v.ToString());

        public static bool IsDefined(T value)
        {
            return _CachedEnumToString.Keys.Contains(value);
        }

        public static bool IsDefined(string value)
        {
            return _ParsingFast.Keys.Contains(value);
        }

        public static bool IsDefined(int value)
        {
            return _GetFlagsFast.Keys.Contains(value);
        }

        public static IEnumerable<T> GetValues()
        {
            return _Enumeration;
        }

        public static string[] GetNames()
        {
            // For a defined member, `ToString` gives its name, so the cached strings double as the
            // member names.
            return _CachedEnumToString.Values.ToArray();
        }

        public static string GetName(T value)
        {
            string name;
            // An undefined value leaves `name` null, and that null is returned.
            _CachedEnumToString.TryGetValue(value, out name);
            return name;
        }

        public static T Parse(string value)
        {
            if (value == null)
                throw ExceptionUtil.ParameterNull("value");

            T result;
            // The lookup is exact and case-sensitive against member names only, so numeric strings
            // or comma-separated lists throw.
            if (!_ParsingFast.TryGetValue(value, out result))
                throw new ArgumentException("Value is not one of the named constants defined for the enumeration", "value");

            return result;
        }

        public static T Parse(string value, bool ignoreCase)
        {
            if (value == null)
                throw ExceptionUtil.ParameterNull("value");

            if (!ignoreCase)
                return Parse(value);

            T result;
            if (!_ParsingFastIgnoreCase.TryGetValue(value.ToUpperInvariant(), out result))
                throw new ArgumentException("Value is not one of the named constants defined for the enumeration", "value");

            return result;
        }

        public static bool TryParse(string value, out T returnValue)
        {
            if (value == null)
            {
                returnValue = default(T);
                return false;
            }

            // An unknown name also returns false with `returnValue` left as `default(T)`.
            return _ParsingFast.TryGetValue(value, out returnValue);
        }

        public static bool TryParse(string value, bool ignoreCase, out T returnValue)
        {
            if (value == null)
            {
                returnValue = default(T);
                return false;
            }

            if (!ignoreCase)
                return TryParse(value, out returnValue);
            
            return _ParsingFastIgnoreCase.TryGetValue(value.ToUpperInvariant(), out returnValue);
        }

        public static IEnumerable<T> GetFlags(T flagEnum)
        {
            var flagValue = Convert.ToInt32(flagEnum);
            // This returns every member that shares any bit with the input, composite members
            // included, but never a member with value zero. For example, with Read=1, Write=2 and
            // ReadWrite=3, `GetFlags(Write)` yields Write and ReadWrite.
            return _Enumeration.Where(e => (Convert.ToInt32(e) & flagValue) != 0);
        }

        public static T SetFlags(IEnumerable<T> flags)
        {
            // The flags are OR-ed into one int, so {Read=1, Write=2} gives 3. An empty sequence
            // gives 0.
            var flagValue = flags.Aggregate(0, (current, flag) => current | Convert.ToInt32(flag));
            T result;
            // The combined value comes back only if it equals a defined member, such as
            // ReadWrite=3. Otherwise the result is `default(T)`.
            if (!_GetFlagsFast.TryGetValue(flagValue, out result))
                return default(T);

            return result;
        }
    }
}
