using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using GleamTech.FileSystems;

namespace GleamTech.DocumentUltimate.AspNet
{
    /// <summary>
    /// Contains parameters that will be served to <see cref="GleamTech.DocumentUltimate.AspNet.IDocumentHandler">IDocumentHandler</see> components while processing a document.
    /// </summary>
    public class DocumentOptions
    {
        private readonly Collection<Watermark> _watermarks;
        private readonly Collection<InputOptions> _inputOptions;
        private string _document;
        private DocumentFormat _documentFormat;
        private Location _documentLocation;
        private System.Type _documentHandlerType;
        private DocumentHandlerParameters _documentHandlerParameters;

        private DocumentSource _documentSource;
        private string _password;
        private bool _highQualityEnabled;

        /// <summary>
        /// Constructs an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentOptions">DocumentOptions</see> class.
        /// </summary>
        public DocumentOptions()
        {
            // Assigned through the property so a fresh options object always starts with an empty,
            // non-null parameter set.
            DocumentHandlerParameters = new DocumentHandlerParameters();
            _watermarks = new Collection<Watermark>();
            _inputOptions = new Collection<InputOptions>();
        }

        /// <summary>
        /// A collection of watermarks to be added to output pages.
        /// </summary>
        public Collection<Watermark> Watermarks
        {
            get { return _watermarks; }
        }

        /// <summary>
        /// A collection of input options for processing a document
        /// </summary>
        public Collection<InputOptions> InputOptions
        {
            get { return _inputOptions; }
        }

        /// <summary>
        /// The file path of the document served to a default <see cref="GleamTech.DocumentUltimate.AspNet.IDocumentHandler">IDocumentHandler</see> component for processing.
        /// </summary>
        public string Document
        {
            get { return _document; }
            set { _document = value; }
        }
        
        /// <summary>
        /// The known input format of the document. Takes priority over the actual file extension at processing level.
        /// </summary>
        public DocumentFormat DocumentFormat
        {
            get { return _documentFormat; }
            set { _documentFormat = value; }
        }
        
        /// <see cref="GleamTech.DocumentUltimate.AspNet.DocumentOptions.Document">See the related remarks for supported file system locations</see>
        public Location DocumentLocation
        {
            get { return _documentLocation; }
            set { _documentLocation = value; }
        }

        /// <summary>
        /// The type of a custom document handler to use for processing the document
        /// </summary>
        public System.Type DocumentHandlerType
        {
            get { return _documentHandlerType; }

            set
            {
                // Null is allowed and clears the custom handler; anything else must be a class
                // implementing IDocumentHandler.
                if (value != null)
                    if (!value.IsClass || !typeof (IDocumentHandler).IsAssignableFrom(value))
                        throw ExceptionUtil.ParameterInvalid(nameof(value), "Type should be a class which implements IDocumentHandler interface.");

                _documentHandlerType = value;
            }
        }

        /// <summary>
        /// The document handler parameters will be served to <see cref="GleamTech.DocumentUltimate.AspNet.IDocumentHandler">IDocumentHandler</see> components while processing the document.
        /// </summary>
        public DocumentHandlerParameters DocumentHandlerParameters
        {
            get { return _documentHandlerParameters; }
            set { _documentHandlerParameters = value; }
        }

        /// <summary>
        /// The source of the document to be processed 
        /// </summary>
        public DocumentSource DocumentSource
        {
            get { return _documentSource; }
            set { _documentSource = value; }
        }
        
        /// <summary>
        /// A password to open a password protected document
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        
        /// <summary>
        /// Whether output options set explicitly for a high quality document processing
        /// </summary>
        public bool HighQualityEnabled
        {
            get { return _highQualityEnabled; }
            set { _highQualityEnabled = value; }
        }

        /// <summary>
        /// Gets the watermarks, including trial expiration watermark, if applicable.
        /// </summary>
        internal Watermark[] GetWatermarksWithTrial(bool isTrialExpired)
        {
            // Copies the collection so adding the trial watermark never changes Watermarks itself.
            var watermarks = new System.Collections.Generic.List<Watermark>(Watermarks);

            if (isTrialExpired)
                watermarks.Add(new TextWatermark
                {
                    Text = DocumentUltimateConfiguration.AssemblyInfo.Product,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    SizeIsPercentage = true,
                    Width = 50, /* 50% */
                    Height = 50, /* 50% */
                    FontColor = Color.Red,
                    Opacity = 50
                });

            return watermarks.ToArray();
        }

        /// <summary>
        /// Gets the specific input options for the specified input format, if applicable.
        /// </summary>
        internal InputOptions GetInputOptions(DocumentFormat inputFormat, DocumentFormat outputFormat, DocumentInfo documentInfo = null)
        {
            // The engine chosen for this input and output pair decides which specific input
            // options apply; with no engine, plain options are used.
            var documentEngine = DocumentConverter.GetEngine(inputFormat, outputFormat);

            InputOptions inputOptions;
            if (documentEngine != null)
                switch (documentEngine)
                {
                    case DocumentEngine.WordProcessing:
                        // Only the first matching options object in the collection is used; later
                        // ones of the same type are ignored.
                        var wordProcessingInputOptions =
                            InputOptions.OfType<WordProcessingInputOptions>().FirstOrDefault() ??
                            new WordProcessingInputOptions();

                        // Fills the field file name only when unset, and it stays null when no
                        // document info is given.
                        if (wordProcessingInputOptions.FieldFileName == null)
                            wordProcessingInputOptions.FieldFileName = documentInfo?.FileName;

                        inputOptions = wordProcessingInputOptions;
                        break;

                    case DocumentEngine.Spreadsheet:
                        var spreadsheetInputOptions =
                            InputOptions.OfType<SpreadsheetInputOptions>().FirstOrDefault();

                        if (spreadsheetInputOptions == null)
                        {
                            // Default when none supplied: only visible sheets, all columns fitted
                            // to one page width.
                            spreadsheetInputOptions = new SpreadsheetInputOptions
                            {
                                OutputSheetRange = new SheetRange("visible"),
                                RenderColumnsFitToPages = 1
                            };
                        }

                        inputOptions = spreadsheetInputOptions;
                        break;

                    case DocumentEngine.Cad:
                        var cadInputOptions =
                            InputOptions.OfType<CadInputOptions>().FirstOrDefault() ??
                            new CadInputOptions();

                        inputOptions = cadInputOptions;
                        break;

                    default:
                        inputOptions = new InputOptions();
                        break;
                }
            else
            {
                inputOptions = new InputOptions();
            }

            // The format is overwritten on every call, even on options taken from the user's
            // collection.
            inputOptions.Format = inputFormat;

            // The document-level password applies only when the specific options do not set their
            // own.
            if (inputOptions.Password == null)
                inputOptions.Password = Password;

            return inputOptions;
        }
    }
}
