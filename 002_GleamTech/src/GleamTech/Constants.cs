namespace GleamTech
{
    /// <summary>
    /// Values shared by the whole library.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The XML namespace of the library's data contracts.
        /// </summary>
        public const string XmlNamespace = "urn:GleamTech";
    }
}
