namespace GleamTech.Resources
{
    /// <summary>
    /// Messages of the library's exceptions.
    /// </summary>
    internal static class Strings
    {
        internal static string Arguments_ParameterNull => "Value cannot be null.";

        internal static string Arguments_ParameterEmptyString => "Value cannot be an empty string.";

        internal static string Arguments_ParameterEmptyArray => "Value cannot be an empty array.";

        internal static string FileSystemException_Security => "The operation is not allowed by the security policy.";
    }
}
