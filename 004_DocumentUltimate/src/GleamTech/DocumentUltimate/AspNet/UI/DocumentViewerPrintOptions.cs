namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <summary>
    /// Represents the document print options.
    /// </summary>
    public class DocumentViewerPrintOptions
    {
        /// <summary>
        /// Defaults are high quality at level 100 and an empty page range. Grayscale, comments and
        /// skipping the dialog start as false.
        /// </summary>
        private bool _highQuality;
        private int _highQualityLevel;
        private bool _grayscale;
        private bool _includeComments;
        private bool _skipDialog;
        private string _pageRange;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewerPrintOptions"/> class.
        /// </summary>
        public DocumentViewerPrintOptions()
        {
            HighQuality = true;
            HighQualityLevel = 100;
            // Starts as an empty string, not null.
            PageRange = "";
        }

        /// <summary>
        /// Gets or sets whether to print the document in high quality.
        /// </summary>
        public bool HighQuality
        {
            get
            {
                return _highQuality;
            }
            set
            {
                _highQuality = value;
            }
        }

        /// <summary>
        /// Quality level in percentage. Between 0-100.
        /// </summary>
        public int HighQualityLevel
        {
            get
            {
                return _highQualityLevel;
            }
            set
            {
                _highQualityLevel = value;
            }
        }

        /// <summary>
        /// Whether the document should be printed in grayscale settings or not.
        /// </summary>
        public bool Grayscale
        {
            get
            {
                return _grayscale;
            }

            set
            {
                _grayscale = value;
            }
        }

        /// <summary>
        /// Whether to print annotations or not.
        /// </summary>
        public bool IncludeComments
        {
            get
            {
                return _includeComments;
            }

            set
            {
                _includeComments = value;
            }
        }

        /// <summary>
        /// Whether to skip the print dialog when printing the document.
        /// </summary>
        public bool SkipDialog
        {
            get
            {
                return _skipDialog;
            }

            set
            {
                _skipDialog = value;
            }
        }

        /// <summary>
        /// Gets or sets the generally accepted format for specifying the pages to be printed.
        /// For example: "1,3,5-12"
        /// </summary>
        public string PageRange
        {
            get
            {
                return _pageRange;
            }

            set
            {
                _pageRange = value;
            }
        }
    }
}
