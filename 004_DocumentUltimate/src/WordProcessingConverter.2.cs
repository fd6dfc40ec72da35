/*
 * Converts word-processing documents from one format to another through a WordDocument engine
 * object. Load creates the shared ConversionContext and the document, so Save2 must run after
 * Load; it adds the output to that context, builds save options for the target format and writes
 * the result. Bmp, Gif, Jpg, Png and Emf output is written one page per file, and every other
 * format is written in a single pass. HTML written to a file sends its images and stylesheet
 * through the nested callbacks into a sibling "_files" folder.
 */
using System.IO;
using System.Text.RegularExpressions;
using GleamTech.DocumentUltimate;
using GleamTech.IO;
using WordProcessingEngine;

[Engine(DocumentEngine.WordProcessing)]
internal class WordProcessingConverter : ConversionEngine
{
    /// <summary>
    /// The engine document created by Load, read by Save2 and released by Dispose.
    /// </summary>
    private WordDocument _engineWordProcessing;
    /// <summary>
    /// Created in Load with the input, then given the output in Save2; both calls share this one
    /// instance.
    /// </summary>
    private ConversionContext conversionContext;

    /// <summary>
    /// Accepts the same twelve formats that GetLoadFormat maps to a value other than Unknown.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Docx:
            case DocumentFormat.Docm:
            case DocumentFormat.Dotx:
            case DocumentFormat.Dotm:
            case DocumentFormat.Doc:
            case DocumentFormat.Dot:
            case DocumentFormat.Rtf:
            case DocumentFormat.Odt:
            case DocumentFormat.Ott:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
            case DocumentFormat.Txt:

                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Accepts the same twenty-four formats that GetSaveFormat maps to a value other than Unknown.
    /// </summary>
    public override bool CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Docx:
            case DocumentFormat.Docm:
            case DocumentFormat.Dotx:
            case DocumentFormat.Dotm:
            case DocumentFormat.Doc:
            case DocumentFormat.Dot:
            case DocumentFormat.Rtf:
            case DocumentFormat.Odt:
            case DocumentFormat.Ott:
            case DocumentFormat.Epub:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
            case DocumentFormat.Txt:
            case DocumentFormat.Tif:
            case DocumentFormat.Ps:
            case DocumentFormat.Svg:
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:

                return true;

            default:
                return false;
        }
    }

    public override void Load(InputContext inputContext)
    {
        conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };

        // The base Load gets two factories, one taking a file path and one taking a stream; either
        // one assigns the engine document with the same format and password options.
        Load(conversionContext, path => _engineWordProcessing = new WordDocument(path, CreateLoadOptions(inputContext)), stream => _engineWordProcessing = new WordDocument(stream, CreateLoadOptions(inputContext)));

        // The field file name is copied only when the caller passed WordProcessingInputOptions;
        // otherwise the engine keeps its default.
        var options = inputContext.Options as WordProcessingInputOptions;
        if (options != null)
        {
            _engineWordProcessing.FieldOptions.FileName = options.FieldFileName;
        }
    }

    public override string[] Save2(OutputContext outputContext)
    {
        // Relies on Load having created conversionContext; calling Save2 first would dereference
        // null.
        conversionContext.OutputContext = outputContext;

        var saveOptions = CreateSaveOptions(outputContext);

        // The input-side UpdateFields setting is carried into the save options, so the choice made
        // at load time affects field updating at save time.
        var options = conversionContext.InputContext.Options as WordProcessingInputOptions;
        if (options != null)
        {
            saveOptions.UpdateFields = options.UpdateFields;
        }

        // Tif is not in this list, so it goes to the single-output path below and the whole
        // document lands in one file.
        switch (outputContext.Format)
        {
            case DocumentFormat.Bmp:
            case DocumentFormat.Gif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Emf:
                {
                    // For these five formats CreateSaveOptions returns ImageSaveOptions2 with
                    // PageCount 1, which this cast relies on.
                    var pagesSaveOptions = (PageSaveOptions)saveOptions;

                    // Every page is selected, and PageCount sets how many outputs SavePages
                    // produces.
                    return SavePages(conversionContext, new PageRange("all"), _engineWordProcessing.PageCount, (pageNumber, path) =>
                    {
                        // Page numbers are 1-based and PageIndex is 0-based, so page 3 renders
                        // with index 2; the one options object is changed before each save.
                        pagesSaveOptions.PageIndex = pageNumber - 1;
                        _engineWordProcessing.Save(path, pagesSaveOptions);
                    }, (pageNumber, stream) =>
                    {
                        pagesSaveOptions.PageIndex = pageNumber - 1;
                        _engineWordProcessing.Save(stream, pagesSaveOptions);
                    });
                }
        }

        // Falls back to saving by plain format value when CreateSaveOptions gave no options
        // object.
        return Save3(conversionContext, path =>
        {
            if (saveOptions != null)
                _engineWordProcessing.Save(path, saveOptions);
            else
                _engineWordProcessing.Save(path, GetSaveFormat(outputContext));
        }, stream =>
        {
            if (saveOptions != null)
                _engineWordProcessing.Save(stream, saveOptions);
            else
                _engineWordProcessing.Save(stream, GetSaveFormat(outputContext));
        });
    }

    /// <summary>
    /// Drops only the reference to the document; no close or dispose call is made on it here.
    /// </summary>
    public override void Dispose()
    {
        _engineWordProcessing = null;
    }

    /// <summary>
    /// Used only for HTML written to a file; the engine calls it once for each image it exports.
    /// </summary>
    private class ImageFileSaver : IImageSavingCallback
    {
        private readonly BackSlashPath _externalPath;

        public ImageFileSaver(BackSlashPath externalPath)
        {
            _externalPath = externalPath;
        }

        public void ImageSaving(ImageSavingEventArgs args)
        {
            // The name is shortened to its last numeric part plus extension, so "report.001.png"
            // becomes "image-001.png"; a name without a dotted digit run stays unchanged.
            args.ImageFileName = Regex.Replace(
                args.ImageFileName,
                @".+\.(\d+\..+)$",
                "image-$1");

            var filePath = _externalPath.Append(args.ImageFileName);

            // The folder has to exist before File.Create, which creates the file or overwrites one
            // already there.
            Directory.CreateDirectory(
                (string) filePath.Parent());

            // The engine writes the image bytes into the stream given here rather than choosing
            // its own location.
            args.ImageStream = File.Create((string) filePath);
        }
    }

    private class CssFileSaver : ICssSavingCallback
    {
        private readonly BackSlashPath _externalPath;

        public CssFileSaver(BackSlashPath externalPath)
        {
            _externalPath = externalPath;
        }

        public void CssSaving(CssSavingEventArgs args)
        {
            // The fixed name matches CssStyleSheetFileName in CreateSaveOptions, so the HTML link
            // points at this file.
            var filePath = _externalPath.Append("stylesheet.css");
            Directory.CreateDirectory((string) filePath.Parent());

            args.CssStream = File.Create((string) filePath);
        }
    }

    /// <summary>
    /// Any format outside the twelve loadable ones maps to Unknown.
    /// </summary>
    private static LoadFormat GetLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Docx: return LoadFormat.Docx;
            case DocumentFormat.Docm: return LoadFormat.Docm;
            case DocumentFormat.Dotx: return LoadFormat.Dotx;
            case DocumentFormat.Dotm: return LoadFormat.Dotm;
            case DocumentFormat.Doc: return LoadFormat.Doc;
            case DocumentFormat.Dot: return LoadFormat.Dot;
            case DocumentFormat.Rtf: return LoadFormat.Rtf;
            case DocumentFormat.Txt: return LoadFormat.Text;
            case DocumentFormat.Odt: return LoadFormat.Odt;
            case DocumentFormat.Ott: return LoadFormat.Ott;
            case DocumentFormat.Html: return LoadFormat.Html;
            case DocumentFormat.Mht: return LoadFormat.Mhtml;
            default: return LoadFormat.Unknown;
        }
    }

    /// <summary>
    /// The switch has only a default branch, so every format gets the same options: the mapped load
    /// format and the caller's password.
    /// </summary>
    private static WordLoadOptions CreateLoadOptions(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            default:
                return new WordLoadOptions { LoadFormat = GetLoadFormat(inputContext), Password = inputContext.Options.Password };
        }
    }

    /// <summary>
    /// Formats outside the twenty-four savable ones map to Unknown.
    /// </summary>
    private static WordSaveFormat GetSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Docx: return WordSaveFormat.Docx;
            case DocumentFormat.Docm: return WordSaveFormat.Docm;
            case DocumentFormat.Dotx: return WordSaveFormat.Dotx;
            case DocumentFormat.Dotm: return WordSaveFormat.Dotm;
            case DocumentFormat.Doc: return WordSaveFormat.Doc;
            case DocumentFormat.Dot: return WordSaveFormat.Dot;
            case DocumentFormat.Rtf: return WordSaveFormat.Rtf;
            case DocumentFormat.Txt: return WordSaveFormat.Text;
            case DocumentFormat.Odt: return WordSaveFormat.Odt;
            case DocumentFormat.Ott: return WordSaveFormat.Ott;
            case DocumentFormat.Pdf: return WordSaveFormat.Pdf;
            case DocumentFormat.Xps: return WordSaveFormat.Xps;
            case DocumentFormat.Oxps: return WordSaveFormat.OpenXps;
            case DocumentFormat.Epub: return WordSaveFormat.Epub;
            case DocumentFormat.Html: return WordSaveFormat.Html;
            case DocumentFormat.Mht: return WordSaveFormat.Mhtml;
            case DocumentFormat.Tif: return WordSaveFormat.Tiff;
            case DocumentFormat.Ps: return WordSaveFormat.Ps;
            case DocumentFormat.Svg: return WordSaveFormat.Svg;
            case DocumentFormat.Emf: return WordSaveFormat.Emf;
            case DocumentFormat.Jpg: return WordSaveFormat.Jpg;
            case DocumentFormat.Png: return WordSaveFormat.Png;
            case DocumentFormat.Gif: return WordSaveFormat.Gif;
            case DocumentFormat.Bmp: return WordSaveFormat.Bmp;


            default: return WordSaveFormat.Unknown;
        }
    }

    /// <summary>
    /// Returns options tuned to the target format; Save2 also sets UpdateFields on the result and
    /// casts it for page-by-page images.
    /// </summary>
    private static SaveOptions2 CreateSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Svg:
                return new SvgSaveOptions2
                {
                    ExportEmbeddedImages = true
                };

            case DocumentFormat.Html:
                // With no handler the output is a file, so images and CSS can live beside it: for
                // "out\report.html" the folder is "out\report_files", images are referenced as
                // "report_files" and the stylesheet as "report_files/stylesheet.css".
                if (outputContext.Handler == null)
                {
                    // If the caller gave no HTML options, the defaults decide whether images and
                    // CSS are external.
                    var htmlOutputOptions = outputContext.Options as HtmlOutputOptions ?? new HtmlOutputOptions();

                    var externalPath = new BackSlashPath(outputContext.File);
                    var externalFilesPath = externalPath.Parent().Append(externalPath.FileNameWithoutExtension + "_files");

                    return new HtmlSaveOptions3
                               {
                                   ExportImagesAsBase64 = !htmlOutputOptions.ExternalImages,
                                   CssStyleSheetType = htmlOutputOptions.ExternalCss ? CssStyleSheetType.External : CssStyleSheetType.Embedded,
                                   ImageSavingCallback = new ImageFileSaver(externalFilesPath),
                                   ImagesFolder = externalFilesPath.FileName,
                                   CssSavingCallback = new CssFileSaver(externalFilesPath),
                                   CssStyleSheetFileName = externalFilesPath.FileName + "/stylesheet.css"
                               };
                }
                else
                {
                    // With a handler there is no output folder for side files, so images are
                    // embedded as base64.
                    return new HtmlSaveOptions3
                               {
                                   ExportImagesAsBase64 = true
                               };
                }

            case DocumentFormat.Pdf:
                // Headings of levels 1 to 9 go into the document outline, and bookmarks default to
                // the top level.
                return new PdfSaveOptions
                           {
                               OutlineOptions =
                                   {
                                       HeadingsOutlineLevels = 9,
                                       DefaultBookmarksOutlineLevel = 1,
                                   }
                           };

            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
                // The options are built from the mapped save format, so one case covers both Xps
                // and Oxps.
                return new XpsSaveOptions(GetSaveFormat(outputContext))
                           {
                               OutlineOptions =
                                   {
                                       HeadingsOutlineLevels = 9,
                                       DefaultBookmarksOutlineLevel = 1,
                                   }
                           };
            case DocumentFormat.Tif:
                {
                    // Resolution comes from the caller's image options, or from a default
                    // ImageOutputOptions when none were given.
                    var options = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                    // No PageCount is set here, unlike the single-image formats, so the whole
                    // document goes into one TIFF.
                    return new ImageSaveOptions2(GetSaveFormat(outputContext))
                    {
                        Resolution = options.Resolution
                    };
                }
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                {
                    var options = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                    // PageCount 1 makes each save write only the page chosen by PageIndex in
                    // Save2.
                    return new ImageSaveOptions2(GetSaveFormat(outputContext))
                           {
                               PageCount = 1,
                               Resolution = options.Resolution
                           };
                }
            default:
                // Other formats get generic options built from the mapped save format.
                return SaveOptions2.CreateSaveOptions(GetSaveFormat(outputContext));
        }
    }
}
