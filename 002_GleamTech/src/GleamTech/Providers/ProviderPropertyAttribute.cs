using System;

namespace GleamTech.Providers
{
    /// <summary>
    /// Marks how a provider property is written in the provider's string form: a secured one is
    /// encrypted in the secured form and hidden in the censored form, an excluded one is not written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ProviderPropertyAttribute : Attribute
    {
        public bool IsSecured { get; set; }

        public bool IsExcluded { get; set; }
    }
}
