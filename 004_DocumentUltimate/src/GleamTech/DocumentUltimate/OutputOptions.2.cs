namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Base output options class to be used during document conversion.
    /// </summary>
    public class OutputOptions
    {
        /// <summary>
        /// Stays at the default DocumentFormat value when the parameterless constructor is used and
        /// Format is never set.
        /// </summary>
        private DocumentFormat _format;

        /// <summary>
        /// Initializes a new instance of the OutputOptions class.
        /// </summary>
        public OutputOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OutputOptions class with the desired DocumentFormat.
        /// </summary>
        /// <param name="format">The desired output document format.</param>
        public OutputOptions(DocumentFormat format)
        {
            // Routes through the property setter, so any rule added to the setter also covers
            // values passed to this constructor.
            Format = format;
        }

        /// <summary>
        /// Gets or sets the output format.
        /// </summary>
        public DocumentFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }
    }
}
