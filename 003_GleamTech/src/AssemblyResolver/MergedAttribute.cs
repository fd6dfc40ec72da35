using System;

namespace GleamTech.AssemblyResolver
{
    /// <summary>
    /// Specifies the name of the configuration resource in the primary assembly.
    /// </summary>
    public class MergedAttribute : Attribute
    {
        public MergedAttribute(String configurationResourceName, String configurationVersion)
        {
            ConfigurationResourceName = configurationResourceName;
            // Throws at attribute construction if the version text cannot be parsed as a Version.
            ConfigurationVersion = new Version(configurationVersion);
        }

        public string ConfigurationResourceName { get; }
        public Version ConfigurationVersion { get; }
    }
}
