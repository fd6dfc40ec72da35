using System;

namespace GleamTech.Util
{
    /// <summary>
    /// Defines a custom company url attribute that can be applied to an assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyCompanyUrlAttribute : Attribute
    {
        /// <summary>
        /// Gets the company url for this assembly.
        /// </summary>
        /// <value>
        /// The company url for this assembly.
        /// </value>
        public virtual string CompanyUrl
        {
            get { return companyUrl; }
        }

        private string companyUrl;
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyCompanyUrlAttribute"/> class.
        /// </summary>
        /// <param name="companyUrl">The company url.</param>
        public AssemblyCompanyUrlAttribute(string companyUrl)
        {
            // Set only here, so the URL is fixed once the attribute is created. The value is
            // stored as given, including null.
            this.companyUrl = companyUrl;
        }
    }

}
