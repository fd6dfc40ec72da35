/*
 * Carries the per-document settings for caching and rendering: output format, password, quality
 * flag, download details and collections of watermarks, attachments and input options.
 * GetRenderWatermarks and GetInputOptionsFor turn these settings into the values used for one
 * render. A picked input options object gets its Format written, and also its password and field
 * file name when those are null.
 */
using System.Linq;
using System.Collections.ObjectModel;

namespace GleamTech.DocumentUltimate.Caching
{
    public class DocumentCacheOptions
    {
        /// <summary>
        /// Starts every collection empty, not null, so the internal methods can enumerate them.
        /// </summary>
        public DocumentCacheOptions()
        {
            Watermarks = new Collection<Watermark>();
            Attachments = new Collection<Attachment>();
            InputOptions = new Collection<InputOptions>();
        }

        #region Properties
        public DocumentFormat Format { get; set; }
        public string Password { get; set; }
        public bool HighQualityEnabled { get; set; }
        public string DownloadUrl { get; set; }
        public string DownloadFileName { get; set; }
        public Collection<Watermark> Watermarks { get; set; }
        public Collection<Attachment> Attachments { get; set; }
        public Collection<InputOptions> InputOptions { get; set; }
        #endregion

        #region Internal methods
        /// <summary>
        /// Copies Watermarks into a new list, so the trial watermark goes only into the returned
        /// array and never into the configured collection. When isTrialExpired is true, the product
        /// name is added, centred, in red, at 50 by 50 percent size and opacity 50.
        /// </summary>
        internal Watermark[] GetRenderWatermarks(bool isTrialExpired)
        {
            var watermarkList = new System.Collections.Generic.List<Watermark>(Watermarks);

            if (isTrialExpired)
            {
                watermarkList.Add(new TextWatermark
                {
                    Text = DocumentUltimateConfiguration.AssemblyInfo.Product,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    SizeIsPercentage = true,
                    Width = 50,
                    Height = 50,
                    FontColor = System.Drawing.Color.Red,
                    Opacity = 50
                });
            }

            return watermarkList.ToArray();
        }

        /// <summary>
        /// Chooses the options type from the engine that converts inputFormat to outputFormat, and
        /// takes the first matching entry in InputOptions or else a new default. The chosen object
        /// is changed in place, so values written here stay on an entry taken from the collection.
        /// Example: if the engine is WordProcessing and the collection has no
        /// WordProcessingInputOptions, a new one gets FieldFileName = documentFileName, Format =
        /// inputFormat and this object's Password.
        /// </summary>
        internal InputOptions GetInputOptionsFor(DocumentFormat inputFormat, DocumentFormat outputFormat, string documentFileName)
        {
            InputOptions inputOptions;

            switch (DocumentConverter.GetEngine(inputFormat, outputFormat))
            {
                case DocumentEngine.WordProcessing:

                    var wordProcessingInputOptions = InputOptions.OfType<WordProcessingInputOptions>().FirstOrDefault();

                    if (wordProcessingInputOptions == null)
                        wordProcessingInputOptions = new WordProcessingInputOptions();

                    if (wordProcessingInputOptions.FieldFileName == null)
                        wordProcessingInputOptions.FieldFileName = documentFileName;

                    inputOptions = wordProcessingInputOptions;
                    break;

                case DocumentEngine.Spreadsheet:

                    var spreadsheetInputOptions = InputOptions.OfType<SpreadsheetInputOptions>().FirstOrDefault();

                    if (spreadsheetInputOptions == null)
                    {
                        // Used only when no spreadsheet options are configured: the visible sheet
                        // range with RenderColumnsFitToPages set to 1.
                        spreadsheetInputOptions = new SpreadsheetInputOptions
                        {
                            OutputSheetRange = new SheetRange("visible"),
                            RenderColumnsFitToPages = 1
                        };
                    }

                    inputOptions = spreadsheetInputOptions;
                    break;

                case DocumentEngine.Cad:
                    inputOptions = InputOptions.OfType<CadInputOptions>().FirstOrDefault() ?? new CadInputOptions();
                    break;

                // Other engines ignore the collection and get a plain InputOptions.
                default:
                    inputOptions = new InputOptions();
                    break;
            }

            inputOptions.Format = inputFormat;

            // A password already set on the input options takes priority over the document-level
            // Password.
            if (inputOptions.Password == null)
                inputOptions.Password = Password;

            return inputOptions;
        }

        #endregion
    }
}
