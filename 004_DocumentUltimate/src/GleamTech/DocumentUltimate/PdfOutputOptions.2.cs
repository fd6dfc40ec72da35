namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Pdf specific shared options of file converter.
    /// </summary>
    public class PdfOutputOptions : OutputOptions
    {
        private Watermark[] _watermarks;
        private bool _fastWebViewEnabled;
        private string _password;

        /// <summary>
        /// Initializes a new instance of the PdfOutputOptions class.
        /// </summary>
        public PdfOutputOptions() : base(DocumentFormat.Pdf)
        {
        }

        /// <summary>
        /// Gets or sets the value of watermarks.
        /// </summary>
        public Watermark[] Watermarks
        {
            get { return _watermarks; }
            set { _watermarks = value; }
        }

        /// <summary>
        /// Gets or sets the value which enables or disables the feature fastWebViewEnabled.
        /// </summary>
        public bool FastWebViewEnabled
        {
            get { return _fastWebViewEnabled; }
            set { _fastWebViewEnabled = value; }
        }


        /// <summary>
        /// Gets or sets the value which encrypts the pdf with the provided password.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// True only when watermarks exist or fast web view is on; an empty watermark array counts
        /// as no watermarks.
        /// </summary>
        internal bool NeedsPostProcessing()
        {
            // Password plays no part in this decision, so setting only a password never triggers
            // post-processing here.
            if (Watermarks != null && Watermarks.Length > 0)
                return true;

            if (FastWebViewEnabled)
                return true;

            return false;
        }
    }
}
