using System;
using System.Collections.Generic;
using System.Linq;
using Amazon;
using GleamTech.Providers;

namespace GleamTech.FileSystems.AmazonS3
{
    /// <summary>
    /// A bucket of Amazon S3, or a folder (key prefix) in it when Path is set. ServiceUrl, when set,
    /// points the location at another S3 endpoint (for example a local S3-compatible server) instead
    /// of the endpoint of Region; buckets are then addressed in the URL path.
    /// </summary>
    public class AmazonS3Location : Location
    {
        public string BucketName { get; set; }

        /// <summary>
        /// The system name of a region, one of the values of GetRegions.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// With no access key id the SDK's own credential search (environment, profile, instance
        /// role) is used.
        /// </summary>
        public string AccessKeyId { get; set; }

        [ProviderProperty(IsSecured = true)]
        public string SecretAccessKey { get; set; }

        public string ServiceUrl { get; set; }

        /// <summary>
        /// The regions the SDK knows, as (display name, system name) pairs.
        /// </summary>
        public static IEnumerable<Tuple<string, string>> GetRegions()
        {
            return RegionEndpoint.EnumerableAllRegions.Select(region => Tuple.Create(region.DisplayName, region.SystemName));
        }

        protected override FileSystem DoCreateFileSystem(string displayPath)
        {
            return new AmazonS3FileSystem(this, displayPath);
        }
    }
}
