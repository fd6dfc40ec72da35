namespace GleamTech.Web
{
    /// <summary>
    /// Texts of the exceptions ResourceHandler throws when a resource cannot be found.
    /// </summary>
    internal static class Texts
    {
        internal const string ResourceHandler_ResourceIdentifierNotRegistered = "No resource is registered under \"{0}\".";
        internal const string ResourceHandler_AssemblyResourceNotFound = "The resource \"{0}\" is not embedded in {1}.";
        internal const string ResourceHandler_DiskResourceNotFound = "The resource file \"{0}\" was not found.";
    }
}
