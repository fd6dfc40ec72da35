namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Represents the output options used while converting a document to an HTML.
    /// </summary>
    public class HtmlOutputOptions : OutputOptions
    {
        /// <summary>
        /// Both flags default to false, so images and CSS are embedded in the single HTML output.
        /// </summary>
        private bool _externalImages;
        private bool _externalCss;

        public HtmlOutputOptions()
            : base(DocumentFormat.Html)
        {
        }

        /// <summary>
        /// Instructs the conversion of images to be saved in separate files,
        /// instead of being embedded in the same HTML file.
        /// </summary>
        public bool ExternalImages
        {
            get { return _externalImages; }
            set { _externalImages = value; }
        }

        /// <summary>
        /// Instructs the conversion of CSS to be saved in a separate file,
        /// instead of being embedded in the same HTML file.
        /// </summary>
        public bool ExternalCss
        {
            get { return _externalCss; }
            set { _externalCss = value; }
        }
    }
}
