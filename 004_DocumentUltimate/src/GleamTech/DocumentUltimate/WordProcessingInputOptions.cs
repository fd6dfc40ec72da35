namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Specifies input options that will be applied when processing word processing document formats.
    /// </summary>
    /// <threadsafety instance="true" />
    public class WordProcessingInputOptions : InputOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref='WordProcessingInputOptions'/> class.
        /// </summary>
        public WordProcessingInputOptions()
        {
            // Both constructors enable field updating, so it is on by default whichever one is
            // used.
            UpdateFields = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref='WordProcessingInputOptions'/> class for the specified format.
        /// </summary>
        /// <param name='format'>
        /// Input format.
        /// </param>
        public WordProcessingInputOptions(DocumentFormat format) : base(format)
        {
            UpdateFields = true;
        }

        /// <summary>
        /// Gets or sets the merge field file name.
        /// </summary>
        /// <value>
        /// The merge field file name.
        /// </value>
        public string FieldFileName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the fields in the document should be updated (if merge fields are provided).
        /// </summary>
        /// <value>
        /// <c>true</c> if the fields in the document should be updated (if merge fields are provided); otherwise, <c>false</c>.
        /// </value>
        public bool UpdateFields { get; set; }
    }
}
