namespace GleamTech.Web
{
    /// <summary>
    /// Fixed strings of the upload protocol.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The parameter of a multipart Content-Type header that gives the part delimiter.
        /// </summary>
        internal const string BoundaryToken = "boundary=";
    }
}
