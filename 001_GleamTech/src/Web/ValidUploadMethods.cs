namespace GleamTech.Web
{
    /// <summary>
    /// The values of the UploadMethod query string parameter that UploadModule accepts.
    /// </summary>
    public static class ValidUploadMethods
    {
        public const string Browser = "Browser";
        public const string Ajax = "Ajax";
        public const string Flash = "Flash";
    }
}
