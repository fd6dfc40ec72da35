using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace GleamTech.Caching
{
    /// <summary>
    /// Names a cache file derived from a parent key: <c>base.extension</c>, where the base extends
    /// the parent's with a hash of the required variation keys (so each variation gets its own
    /// file). Expected variation keys are not part of the name: a cached file made for other
    /// expected keys counts as missing and is replaced. The string form is the name, followed by
    /// "|" and the hash of the expected keys when there are any.
    /// </summary>
    [JsonConverter(typeof(FileCacheKeyConverter))]
    public class FileCacheKey
    {
        internal FileCacheKey()
        {
        }

        public FileCacheKey(FileCacheKey parentKey, string extension, string[] requiredVariationKeys = null, string[] expectedVariationKeys = null)
        {
            if (parentKey == null)
                throw new ArgumentNullException(nameof(parentKey));

            BaseName = requiredVariationKeys == null || requiredVariationKeys.Length == 0
                ? parentKey.BaseName
                : parentKey.BaseName + "_" + Hash(requiredVariationKeys).Substring(0, 16);
            Extension = extension;
            ExpectedHash = expectedVariationKeys == null ? null : Hash(expectedVariationKeys);
        }

        protected string BaseName { get; set; }

        protected string Extension { get; set; }

        internal string ExpectedHash { get; private set; }

        public string Value => string.IsNullOrEmpty(Extension) ? BaseName : BaseName + "." + Extension;

        public static FileCacheKey Parse(string value)
        {
            return Parse(value, new FileCacheKey());
        }

        internal static FileCacheKey Parse(string value, FileCacheKey key)
        {
            var parts = (value ?? string.Empty).Split('|');
            var name = parts[0];
            if (string.IsNullOrWhiteSpace(name) || parts.Length > 2 || name.IndexOfAny(new[] { '/', '\\' }) > -1 || name.Contains(".."))
                throw new FormatException("The cache key is not valid.");

            var dotIndex = name.LastIndexOf('.');
            key.BaseName = dotIndex < 0 ? name : name.Substring(0, dotIndex);
            key.Extension = dotIndex < 0 ? null : name.Substring(dotIndex + 1);
            key.ExpectedHash = parts.Length == 2 ? parts[1] : null;
            return key;
        }

        public override string ToString()
        {
            return ExpectedHash == null ? Value : Value + "|" + ExpectedHash;
        }

        protected static string Hash(params string[] values)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", values.Select(v => v ?? string.Empty))));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
