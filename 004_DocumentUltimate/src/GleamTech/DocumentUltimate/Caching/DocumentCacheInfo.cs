/*
 * Holds the record of one cached document: its cache keys, source provider, file names, conversion
 * options and discovered attachments. The document cache writes and reads this record as JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GleamTech.Caching;
using GleamTech.FileProviders;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GleamTech.DocumentUltimate.Caching
{
    public class DocumentCacheInfo
    {
        /// <summary>
        /// Collects the exceptions swallowed by RecordError during one serialization or
        /// deserialization, so the caller can check them afterwards and decide whether to throw.
        /// </summary>
        internal List<Exception> Errors = new List<Exception>();

        internal DocumentCacheInfo()
        {
        }
        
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

        [JsonProperty]
        internal FileProvider Document { get; set; }

        [JsonProperty]
        internal string DocumentFileName { get; set; }

        [JsonProperty]
        internal string DownloadFileName { get; set; }

        [JsonProperty]
        internal InputOptions InputOptions { get; set; }

        [JsonProperty]
        internal PdfOutputOptions PdfOutputOptions { get; set; }

        [JsonProperty]
        internal XpzOutputOptions XpzOutputOptions { get; set; }

        [JsonProperty]
        internal AttachmentInfo[] Attachments { get; set; }

        /// <summary>
        /// Ignored by JSON, so a loaded record always has it false.
        /// </summary>
        [JsonIgnore]
        internal bool PendingCopy { get; set; }

        /// <summary>
        /// Marking each error as handled lets Json.NET skip the failing member and carry on instead
        /// of aborting.
        /// </summary>
        [OnError]
        internal void RecordError(StreamingContext context, ErrorContext errorContext)
        {
            Errors.Add(errorContext.Error);
            errorContext.Handled = true;
        }
    }
}
