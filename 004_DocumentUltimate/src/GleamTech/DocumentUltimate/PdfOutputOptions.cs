namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Provides options for converting a <see cref="Document"/> to <see cref="DocumentFormat.Pdf"/>.
    /// </summary>
    public class PdfOutputOptions : OutputOptions
    {
        private Watermark[] _watermarks;
        private bool _fastWebViewEnabled;
        private string password;
        private Attachment[] _attachments;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfOutputOptions"/> class with the <see cref="OutputOptions.Format"/> property set to <see cref="DocumentFormat.Pdf"/>.
        /// </summary>
        public PdfOutputOptions()
            : base(DocumentFormat.Pdf)
        {
        }
        
        /// <summary>
        /// Get or set watermarks to be applied on all the pages.
        /// </summary>
        public Watermark[] Watermarks { get { return _watermarks; } set { _watermarks = value; } }

        /// <summary>
        /// Get or set whether Fast Web View should be enabled, which is a flag that defines the page layout is optimized for download from a web server.
        /// </summary>
        public bool FastWebViewEnabled { get { return _fastWebViewEnabled; } set { _fastWebViewEnabled = value; } }

        /// <summary>
        /// Get or set an open password for the document, which is required to open the document to be able to view contents. Null or empty string results with no open password.
        /// </summary>
        public string Password { get { return password; } set { password = value; } }

        /// <summary>
        /// Get or set attachments, which are extra files that travel with the PDF document. Attachments may not be visible to a reader of the document, but can be extracted using a specific software.
        /// </summary>
        public Attachment[] Attachments { get { return _attachments; } set { _attachments = value; } }

        /// <summary>
        /// Reports only watermarks, attachments and Fast Web View; Password is not checked, so a
        /// password alone returns false.
        /// </summary>
        internal bool HasExtendedFeatures()
        {
            // A null array and an empty array both count as no watermarks.
            if (Watermarks != null && Watermarks.Length > 0)
                return true;

            // Treated the same way as Watermarks: null or zero-length means nothing requested.
            if (Attachments != null && Attachments.Length > 0)
                return true;

            if (FastWebViewEnabled)
                return true;

            return false;
        }
    }
}
