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
    /// expected keys counts as missing and is replaced.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FileCacheKey
    {
        [JsonConstructor]
        protected FileCacheKey()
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

        [JsonProperty]
        protected string BaseName { get; set; }

        [JsonProperty]
        protected string Extension { get; set; }

        [JsonProperty]
        internal string ExpectedHash { get; private set; }

        public string Value => string.IsNullOrEmpty(Extension) ? BaseName : BaseName + "." + Extension;

        public static FileCacheKey Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.IndexOfAny(new[] { '/', '\\' }) > -1 || value.Contains(".."))
                throw new FormatException("The cache key is not valid.");

            var dotIndex = value.LastIndexOf('.');
            return new FileCacheKey
            {
                BaseName = dotIndex < 0 ? value : value.Substring(0, dotIndex),
                Extension = dotIndex < 0 ? null : value.Substring(dotIndex + 1)
            };
        }

        public override string ToString()
        {
            return Value;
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
