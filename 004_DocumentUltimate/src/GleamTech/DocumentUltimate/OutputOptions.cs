namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Provides options for converting a <see cref="Document"/>.
    /// </summary>
    public class OutputOptions
    {
        /// <summary>
        /// Left at the enum's default (zero) when the parameterless constructor is used, so Format
        /// must be set before converting.
        /// </summary>
        private DocumentFormat _format;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputOptions"/> class.
        /// </summary>
        public OutputOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputOptions"/> class with the specified format.
        /// </summary>
        /// <param name="format">Required output format.</param>
        public OutputOptions(DocumentFormat format)
        {
            // Assigned through the property, so any logic later added to the setter also applies
            // here.
            Format = format;
        }
        
        /// <summary>
        /// Get or set the output format.
        /// <para>
        /// Not all options should be changed for every conversion, <see cref="Format"/> option however should be specified for every conversion.
        /// </para>
        /// </summary>
        public DocumentFormat Format { get { return _format; } set { _format = value; } }
    }
}
