using GleamTech.Providers;

namespace GleamTech.FileSystems.AzureBlob
{
    /// <summary>
    /// A container of Azure Blob storage, or a folder (blob name prefix) in it when Path is set. The
    /// account's blob endpoint is made from AccountName, UseHttps and EndpointSuffix, unless
    /// BlobEndpoint gives it whole (for example the account URL of a local storage emulator).
    /// </summary>
    public class AzureBlobLocation : Location
    {
        public string Container { get; set; }

        public string AccountName { get; set; }

        [ProviderProperty(IsSecured = true)]
        public string AccountKey { get; set; }

        public bool UseHttps { get; set; } = true;

        /// <summary>
        /// Empty or null for the SDK's default, the public cloud.
        /// </summary>
        public string EndpointSuffix { get; set; }

        public string BlobEndpoint { get; set; }

        protected override FileSystem DoCreateFileSystem(string displayPath)
        {
            return new AzureBlobFileSystem(this, displayPath);
        }
    }
}
