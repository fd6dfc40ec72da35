/*
 * Plain constant message texts, grouped by the class that raises them through the prefix before
 * the underscore. The entries with {0} or {1} are composite format strings whose slots the
 * throwing code fills.
 */
namespace GleamTech.Web
{
    /// <summary>
    /// Texts of the exceptions thrown by JsonMethodHandler and the Ajax upload progress.
    /// </summary>
    internal static class Exceptions
    {
        internal const string JsonMethodHandler_InvalidHttpMethod = "Only POST requests are accepted.";
        internal const string JsonMethodHandler_MethodNotFound = "The requested method does not exist.";
        /// <summary>
        /// One slot: the name of the missing parameter goes inside the quotes.
        /// </summary>
        internal const string JsonMethodHandler_MissingParameter = "The parameter \"{0}\" is missing.";
        internal const string JsonMethodHandler_InvalidMethodRequest = "Invalid method request: {0}";
        internal const string JsonMethodHandler_RequestParsingError = "The request could not be read.";
        internal const string JsonMethodHandler_InvalidContentType = "The content type must be {0} or {1}.";
        internal const string UploadProgress_DuplicateID = "An upload with this progress ID is already in progress.";
    }
}
