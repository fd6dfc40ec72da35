namespace GleamTech.Web
{
    /// <summary>
    /// Texts of the exceptions ResourceUrl throws for a malformed resource address.
    /// </summary>
    internal static class Resources
    {
        internal const string ResourceHandler_InvalidResourceRequest = "The resource request \"{0}\" is not valid.";
    }
}
