/*
 * Bundles the cache keys for a document's source, PDF, XPZ, info and copy outputs with the inputs
 * that produced them, so that Newtonsoft.Json can round-trip all of it as one object.
 */
using GleamTech.Caching;
using Newtonsoft.Json;

namespace GleamTech.DocumentUltimate.AspNet
{
    public class DocumentCacheInfo
    {
        /// <summary>
        /// The attribute lets deserialization assign these keys through their internal setters.
        /// </summary>
        [JsonProperty]
        public FileCacheSourceKey CacheSourceKey { get; internal set; }

        [JsonProperty]
        public FileCacheKey CachePdfKey { get; internal set; }

        [JsonProperty]
        public FileCacheKey CacheXpzKey { get; internal set; }

        [JsonProperty]
        public FileCacheKey CacheInfoKey { get; internal set; }

        [JsonProperty]
        public FileCacheKey CacheCopyKey { get; internal set; }

        /// <summary>
        /// Newtonsoft.Json skips non-public members unless they are marked, so the attribute keeps
        /// these document details in the JSON.
        /// </summary>
        [JsonProperty]
        internal string Document { get; set; }

        [JsonProperty]
        internal System.Type DocumentHandlerType { get; set; }

        /// <summary>
        /// Written as its raw JObject by the converter declared on its own class.
        /// </summary>
        [JsonProperty]
        internal DocumentHandlerParameters DocumentHandlerParameters { get; set; }

        [JsonProperty]
        internal GleamTech.FileSystems.Location DocumentLocation { get; set; }

        [JsonProperty]
        internal string DocumentFileName { get; set; }

        [JsonProperty]
        internal GleamTech.DocumentUltimate.InputOptions InputOptions { get; set; }

        [JsonProperty]
        internal GleamTech.DocumentUltimate.PdfOutputOptions PdfOutputOptions { get; set; }

        [JsonProperty]
        internal GleamTech.DocumentUltimate.XpzOutputOptions XpzOutputOptions { get; set; }
    }
}
