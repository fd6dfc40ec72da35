using System;

namespace GleamTech.Configuration
{
    /// <summary>
    /// Licensing data of a product's configuration class: the length of its trial, the id its trial
    /// is remembered by, and other products' assemblies (comma-separated) whose licence also covers it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProductConfigurationAttribute : Attribute
    {
        public int TrialDays { get; set; }

        public string TrialGuid { get; set; }

        public string KnownAssemblies { get; set; }
    }
}
