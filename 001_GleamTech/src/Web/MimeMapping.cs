namespace GleamTech.Web
{
    /// <summary>
    /// Content types for responses: by file extension through the framework's table, or the generic
    /// type that makes a browser save the data.
    /// </summary>
    public static class MimeMapping
    {
        private const string GenericMimeType = "application/octet-stream";

        public static string GetMimeType(string fileName)
        {
            return System.Web.MimeMapping.GetMimeMapping(fileName);
        }

        public static string GetGenericMimeType()
        {
            return GenericMimeType;
        }
    }
}
