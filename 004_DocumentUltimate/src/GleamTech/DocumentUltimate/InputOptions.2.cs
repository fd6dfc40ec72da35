namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Represents options to open a document.
    /// </summary>
    public class InputOptions
    {
        /// <summary>
        /// Until set, Format holds the enum's default value, which decides whether InputContext
        /// detects the format from the file name.
        /// </summary>
        private DocumentFormat _format;
        /// <summary>
        /// Null means no password was given for the input file.
        /// </summary>
        private string _password;

        public InputOptions()    
        {
        }

        public InputOptions(DocumentFormat format)
        {
            Format = format;
        }

        /// <summary>
        /// Gets or sets the document format of the input file.
        /// </summary>
        public DocumentFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }

        /// <summary>
        /// Gets or sets the password of the input file.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
