namespace GleamTech.Configuration
{
    /// <summary>
    /// The form of a configuration file: XML, one element per property under a root element named
    /// after the configuration class.
    /// </summary>
    public enum ConfigurationFileFormat
    {
        Xml
    }
}
