namespace GleamTech.Web
{
    /// <summary>
    /// Texts of the HTTP errors FileResponse answers with.
    /// </summary>
    internal static class LocText
    {
        internal const string FileResponse_InvalidRange = "The requested range is not valid.";
        internal const string FileResponse_PreconditionFailed = "The precondition of the {0} header failed.";
    }
}
