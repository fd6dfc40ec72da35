using System;
using System.Linq;
using System.Web;
using System.IO;

namespace GleamTech.Web
{
    public sealed class ResourceUrl
    {
        private const string ResourceUrlFormatClassic = "/{0}/{1}";
        private const string ResourceUrlFormatIntegrated = "?{0}/{1}";

        private long resourceTime;
        private string resourceStoreKey;
        private string resourceFilePath;
        private string resourceFileName;
        private string resourceIdentifier;

        public ResourceUrl(long resourceTime, string resourceStoreKey, string resourceFilePath)
        {
            this.ResourceTime = resourceTime;
            this.ResourceStoreKey = resourceStoreKey;
            this.ResourceFilePath = resourceFilePath;
            this.ResourceFileName = Path.GetFileName(resourceFilePath);
            // Joined the same way as in Format, so the identifier matches what Format put in the
            // URL.
            this.ResourceIdentifier = (resourceStoreKey == string.Empty)
                ? resourceFilePath
                : resourceStoreKey + '/' + resourceFilePath;
        }

        public long ResourceTime
        {
            get { return this.resourceTime; }
            private set { this.resourceTime = value; }
        }

        public string ResourceStoreKey
        {
            get { return this.resourceStoreKey; }
            private set { this.resourceStoreKey = value; }
        }

        public string ResourceFilePath
        {
            get { return this.resourceFilePath; }
            private set { this.resourceFilePath = value; }
        }

        public string ResourceFileName
        {
            get { return this.resourceFileName; }
            private set { this.resourceFileName = value; }
        }

        public string ResourceIdentifier
        {
            get { return this.resourceIdentifier; }
            private set { this.resourceIdentifier = value; }
        }

        public static ResourceUrl Parse(HttpContext context)
        {
            string parseString;

            if (!string.IsNullOrEmpty(context.Request.PathInfo))
            {
                // Classic-format requests carry the segments as path info; otherwise only the part
                // of the query before the first '&' is read.
                parseString = context.Request.PathInfo.TrimStart('/');
            }
            else
            {
                parseString = context
                    .Request
                    .Url
                    .Query
                    .TrimStart('?')
                    .Split('&')[0];
            }

            string[] parseParts = parseString.Split('/');

            // At least a time and one more segment are needed; a non-numeric time or an empty
            // second segment also rejects the request.
            if (parseParts.Length < 2)
            {
                throw new HttpException(string.Format(
                    Resources.ResourceHandler_InvalidResourceRequest,
                    context.Request.FilePath));
            }

            long resourceTime;
            
            if (!long
                    .TryParse(parseParts[0], out resourceTime))
            {
                throw new HttpException(string.Format(
                    Resources.ResourceHandler_InvalidResourceRequest,
                    context.Request.FilePath));
            }
            
            if (parseParts[1] == string.Empty)
            {
                throw new HttpException(string.Format(
                    Resources.ResourceHandler_InvalidResourceRequest,
                    context.Request.FilePath));
            }

            string resourceStoreKey;
            string resourceFilePath;

            // With two segments there is no store key; with three or more, the second is always
            // taken as the key. For "100/store/img/a.png", the key is "store" and the path is
            // "img/a.png"; "100/a.png" gives an empty key and the path "a.png".
            if (parseParts.Length < 3)
            {
                resourceStoreKey = string.Empty;
                resourceFilePath = string.Join("/", parseParts, 1, parseParts.Length - 1);
            }
            else
            {
                resourceStoreKey = parseParts[1];
                resourceFilePath = string.Join("/", parseParts, 2, parseParts.Length - 2);
            }

            return new ResourceUrl(resourceTime, resourceStoreKey, resourceFilePath);
        }

        public static string Format(DateTime resourceLastModifiedTimeUtc, string resourceStoreKey, string resourceFilePath)
        {
            string resourceIdentifier = (resourceStoreKey == string.Empty)
                ? resourceFilePath
                : resourceStoreKey + '/' + resourceFilePath;

            return Format(resourceLastModifiedTimeUtc, resourceIdentifier);
        }

        public static string Format(DateTime resourceLastModifiedTimeUtc, string resourceIdentifier)
        {
            // Backslashes become slashes so that Windows paths form URL segments; the lowercasing
            // below means parsed keys and paths come back in lowercase.
            resourceIdentifier = resourceIdentifier.Replace('\\', '/');

            string resourceUrlFormat = !HttpRuntime.UsingIntegratedPipeline
                ? ResourceUrlFormatClassic
                : ResourceUrlFormatIntegrated;

            string resourceUrlPart = string.Format(
                resourceUrlFormat,
                resourceLastModifiedTimeUtc.Ticks,
                resourceIdentifier.ToLowerInvariant());

            // The appended part starts with '/' in classic mode, so it becomes path info, or with
            // '?', so it becomes the query that Parse reads.
            return ConfigurationSettings.ResourceHandlerUrl + resourceUrlPart;
        }
    }
}
