namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Inherited from OutputOptions, defines the output options for the user Xpz based formats
    /// like XPS and OpenXPS.
    /// </summary>
    /// <threadsafety instance="true" />
    public class XpzOutputOptions : OutputOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref='XpzOutputOptions'/> class.
        /// </summary>
        public XpzOutputOptions() : base(DocumentFormat.Xpz)
        {

        }

        /// <summary>
        /// Gets or sets the password used while encrypting the document.
        /// </summary>
        /// <value>
        /// The password used while encrypting the document.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is high quality enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is high quality enabled; otherwise, <c>false</c>.
        /// </value>
        public bool HighQualityEnabled { get; set; }
    }
}
