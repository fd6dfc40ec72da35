/*
 * Adapts a word-processing engine to the ConversionEngine contract: it reports which formats it
 * can read and write, loads one document, and saves it to the requested output. Load must run
 * before Save2, because Save2 uses the document and the conversion context that Load stores.
 * CreateLoadFormat and CreateSaveFormat map DocumentFormat values to engine formats.
 * CreateSaveOptions chooses format-specific options such as PDF outline levels, image resolution
 * and external HTML resources. For single-image formats, Save2 writes one file per page by
 * changing the page index on a shared options object. The nested callback classes redirect HTML
 * images and the stylesheet into a "_files" folder next to the output file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GleamTech.DocumentUltimate;
using GleamTech.IO;

[EngineName(DocumentEngine.WordProcessing)]
internal class WordProcessingEngineAdapter : ConversionEngine
{
    private WordDocument _document;
    private ConversionContext _conversionContext;

    /// <summary>
    /// The save list is broader than the load list. It also includes fixed-layout, image and e-book
    /// formats, so this engine can turn word-processing input into those outputs but cannot read
    /// them.
    /// </summary>
    public override bool CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Doc:
            case DocumentFormat.Dot:
            case DocumentFormat.Docx:
            case DocumentFormat.Docm:
            case DocumentFormat.Dotx:
            case DocumentFormat.Dotm:
            case DocumentFormat.Rtf:
            case DocumentFormat.Odt:
            case DocumentFormat.Ott:
            case DocumentFormat.Ps:
            case DocumentFormat.Svg:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            case DocumentFormat.Emf:
            case DocumentFormat.Epub:
            case DocumentFormat.Tif:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
            case DocumentFormat.Txt:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only formats that also have a non-Unknown mapping in CreateLoadFormat return true here.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Doc:
            case DocumentFormat.Dot:
            case DocumentFormat.Docx:
            case DocumentFormat.Docm:
            case DocumentFormat.Dotx:
            case DocumentFormat.Dotm:
            case DocumentFormat.Rtf:
            case DocumentFormat.Txt:
            case DocumentFormat.Odt:
            case DocumentFormat.Ott:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
                return true;
        }

        return false;
    }

    public override void Load(InputContext inputContext)
    {
        // A new context is created on every load; Save2 later adds the output side to this same
        // object.
        _conversionContext = new ConversionContext { InputContext = inputContext };

        // LoadInput decides whether the input is read from a local path or from a stream. Both
        // callbacks build the document with identical load options.
        ConversionEngine.LoadInput(_conversionContext,
            localPath => _document = new WordDocument(localPath, LoadOptions(inputContext)),
            stream => _document = new WordDocument(stream, LoadOptions(inputContext)));

        // The field file name is applied only when the input options are the word-processing
        // subtype; other option types leave the document's field options unchanged.
        var wordProcessingInputOptions = inputContext.Options as WordProcessingInputOptions;
        if (wordProcessingInputOptions != null)
            _document.FieldOptions.FileName = wordProcessingInputOptions.FieldFileName;
    }

    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;

        var saveOptions = CreateSaveOptions(outputContext);

        // Input options are read back from the context saved in Load, so UpdateFields from the
        // input side controls how fields are refreshed at save time.
        var wordProcessingInputOptions = _conversionContext.InputContext.Options as WordProcessingInputOptions;
        if (wordProcessingInputOptions != null)
            saveOptions.UpdateFields = wordProcessingInputOptions.UpdateFields;

        switch (outputContext.Format)
        {
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                // Each page is saved separately through the same options object, relying on the
                // PageCount of 1 set in CreateSaveOptions. Only the page index changes between
                // pages.
                var bitmapSaveOptions = (PagedImageSaveOptions)saveOptions;
                return ConversionEngine.SavePages(_conversionContext, new PageRange("all"), _document.PageCount,
                    (index, path) =>
                    {
                        // The index passed to the callback is converted to the zero-based
                        // PageIndex; for example, index 1 saves page index 0.
                        bitmapSaveOptions.PageIndex = index - 1;
                        _document.Save(path, bitmapSaveOptions);
                    },
                    (index, stream) =>
                    {
                        bitmapSaveOptions.PageIndex = index - 1;
                        _document.Save(stream, bitmapSaveOptions);
                    });
            default:
                return ConversionEngine.SaveOutput(_conversionContext,
                    path =>
                    {
                        // Without an options object, the document is saved by format alone, using
                        // the mapping in CreateSaveFormat.
                        if (saveOptions != null)
                            _document.Save(path, saveOptions);
                        else
                            _document.Save(path, CreateSaveFormat(outputContext));
                    },
                    stream =>
                    {
                        if (saveOptions != null)
                            _document.Save(stream, saveOptions);
                        else
                            _document.Save(stream, CreateSaveFormat(outputContext));
                    });
        }
    }

    public override void Dispose()
    {
        _document = null;
    }

    private static WordProcessingEngine.LoadFormat CreateLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Docx:
                return WordProcessingEngine.LoadFormat.OpenXml;
            case DocumentFormat.Docm:
                return WordProcessingEngine.LoadFormat.MacroEnabledOpenXml;
            case DocumentFormat.Dotx:
                return WordProcessingEngine.LoadFormat.OpenXmlTemplate;
            case DocumentFormat.Dotm:
                return WordProcessingEngine.LoadFormat.MacroEnabledOpenXmlTemplate;
            case DocumentFormat.Doc:
                return WordProcessingEngine.LoadFormat.Word97To2003;
            case DocumentFormat.Dot:
                return WordProcessingEngine.LoadFormat.Word97To2003Template;
            case DocumentFormat.Rtf:
                return WordProcessingEngine.LoadFormat.Rtf;
            case DocumentFormat.Txt:
                return WordProcessingEngine.LoadFormat.Text;
            case DocumentFormat.Odt:
                return WordProcessingEngine.LoadFormat.Odt;
            case DocumentFormat.Ott:
                return WordProcessingEngine.LoadFormat.OdtTemplate;
            case DocumentFormat.Html:
                return WordProcessingEngine.LoadFormat.Html;
            case DocumentFormat.Mht:
                return WordProcessingEngine.LoadFormat.Mhtml;
            default:
                return WordProcessingEngine.LoadFormat.Unknown;
        }
    }

    /// <summary>
    /// Besides the load format derived from the input format, only the password from the input
    /// options is passed to the engine.
    /// </summary>
    private static LoadOptions2 LoadOptions(InputContext inputContext)
    {
        var loadOptions = new LoadOptions2();
        loadOptions.LoadFormat = CreateLoadFormat(inputContext);

        loadOptions.Password = inputContext.Options.Password;

        return loadOptions;
    }

    /// <summary>
    /// Any DocumentFormat not listed maps to Unknown.
    /// </summary>
    private static WordProcessingEngine.SaveFormat CreateSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Docx:
                return WordProcessingEngine.SaveFormat.OpenXml;
            case DocumentFormat.Docm:
                return WordProcessingEngine.SaveFormat.MacroEnabledOpenXml;
            case DocumentFormat.Dotx:
                return WordProcessingEngine.SaveFormat.OpenXmlTemplate;
            case DocumentFormat.Dotm:
                return WordProcessingEngine.SaveFormat.MacroEnabledOpenXmlTemplate;
            case DocumentFormat.Doc:
                return WordProcessingEngine.SaveFormat.Word97To2003;
            case DocumentFormat.Dot:
                return WordProcessingEngine.SaveFormat.Word97To2003Template;
            case DocumentFormat.Rtf:
                return WordProcessingEngine.SaveFormat.Rtf;
            case DocumentFormat.Txt:
                return WordProcessingEngine.SaveFormat.Text;
            case DocumentFormat.Odt:
                return WordProcessingEngine.SaveFormat.Odt;
            case DocumentFormat.Ott:
                return WordProcessingEngine.SaveFormat.OdtTemplate;
            case DocumentFormat.Pdf:
                return WordProcessingEngine.SaveFormat.Pdf;
            case DocumentFormat.Xps:
                return WordProcessingEngine.SaveFormat.Xps;
            case DocumentFormat.Oxps:
                return WordProcessingEngine.SaveFormat.Oxps;
            case DocumentFormat.Epub:
                return WordProcessingEngine.SaveFormat.Epub;
            case DocumentFormat.Html:
                return WordProcessingEngine.SaveFormat.Html;
            case DocumentFormat.Mht:
                return WordProcessingEngine.SaveFormat.Mhtml;
            case DocumentFormat.Tif:
                return WordProcessingEngine.SaveFormat.Tiff;
            case DocumentFormat.Ps:
                return WordProcessingEngine.SaveFormat.PostScript;
            case DocumentFormat.Svg:
                return WordProcessingEngine.SaveFormat.Svg;
            case DocumentFormat.Emf:
                return WordProcessingEngine.SaveFormat.Emf;
            case DocumentFormat.Jpg:
                return WordProcessingEngine.SaveFormat.Jpeg;
            case DocumentFormat.Png:
                return WordProcessingEngine.SaveFormat.Png;
            case DocumentFormat.Gif:
                return WordProcessingEngine.SaveFormat.Gif;
            case DocumentFormat.Bmp:
                return WordProcessingEngine.SaveFormat.Bmp;
            default:
                return WordProcessingEngine.SaveFormat.Unknown;
        }
    }

    private static SaveOptions4 CreateSaveOptions(OutputContext outputContext)
    {
        SaveOptions4 saveOptions;
        ImageOutputOptions imageOutputOptions;

        switch (outputContext.Format)
        {
            case DocumentFormat.Html:
                // External images and CSS are only configured when there is no output handler,
                // because the folder paths are derived from outputContext.File.
                if (outputContext.Handler == null)
                {
                    var htmlOutputOptions = outputContext.Options as HtmlOutputOptions ?? new HtmlOutputOptions();

                    var baseFile = new BackSlashPath(outputContext.File);
                    // The resource folder sits next to the output file and is named after it. For
                    // example, "out\report.html" gives "out\report_files".
                    var externalDir = baseFile.Parent().Append(string.Concat(baseFile.FileNameWithoutExtension, "_files"));

                    // ImagesFolder and CssStyleSheetFileName use only the folder name, so
                    // references in the HTML are relative to the HTML file, such as
                    // "report_files/stylesheet.css". The callbacks write the actual files under
                    // the full path.
                    saveOptions = new HtmlSaveOptions2()
                    {
                        ExportImagesAsBase64 = !htmlOutputOptions.ExternalImages,

                        CssStyleSheetType =
                            htmlOutputOptions.ExternalCss ?
                                CssStyleSheetType.External : CssStyleSheetType.Embedded,

                        ImageSavingCallback = new ExternalImageSaver(externalDir),
                        ImagesFolder = externalDir.FileName,

                        CssSavingCallback = new ExternalCssSaver(externalDir),
                        CssStyleSheetFileName = externalDir.FileName + "/stylesheet.css"
                    };
                }
                else
                {
                    // With a handler, there is no output path to place files beside, so images are
                    // embedded as Base64.
                    saveOptions = new HtmlSaveOptions2() { ExportImagesAsBase64 = true };
                }
                break;

            case DocumentFormat.Svg:
                saveOptions = new SvgSaveOptions { ExportEmbeddedImages = true };
                break;

            // TIFF gets the resolution but no PageCount limit, unlike the single-image formats
            // below.
            case DocumentFormat.Tif:
                imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                saveOptions = new ImageSaveOptions2(CreateSaveFormat(outputContext))
                {
                    Resolution = imageOutputOptions.Resolution
                };
                break;

            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // PageCount of 1 makes each save produce exactly one page, which the per-page loop
                // in Save2 depends on.
                saveOptions = new ImageSaveOptions2(CreateSaveFormat(outputContext))
                {
                    PageCount = 1,
                    Resolution = imageOutputOptions.Resolution
                };
                break;

            case DocumentFormat.Pdf:
                // Headings down to level 9 become PDF outline entries, and bookmarks without an
                // explicit level are placed at level 1.
                saveOptions = new PdfSaveOptions
                {
                    OutlineOptions =
                    {
                        HeadingsOutlineLevels = 9,
                        DefaultBookmarksOutlineLevel = 1
                    }
                };
                break;

            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
                // XPS and OXPS share one options class, told apart by the save format passed in.
                saveOptions = new XpsSaveOptions(CreateSaveFormat(outputContext))
                {
                    OutlineOptions =
                    {
                        HeadingsOutlineLevels = 9,
                        DefaultBookmarksOutlineLevel = 1
                    }
                };
                break;

            default:
                saveOptions = SaveOptions4.CreateSaveOptions(CreateSaveFormat(outputContext));
                break;
        }

        return saveOptions;
    }

    private class ExternalImageSaver : IImageSavingCallback
    {
        private readonly BackSlashPath _externalPath;

        public ExternalImageSaver(BackSlashPath externalPath)
        {
            _externalPath = externalPath;
        }

        public void ImageSaving(ImageSavingArgs args)
        {
            // The image name is shortened to "image-" plus its trailing number and extension. For
            // example, "report.003.png" becomes "image-003.png". A name without a dot-separated
            // numeric part is left as it is.
            args.ImageFileName = Regex.Replace(args.ImageFileName, @".+\.(\d+\..+)$", "image-$1");

            var imagePath = _externalPath.Append(args.ImageFileName);
            // The folder is created before the file, because File.Create fails when the parent
            // directory does not exist.
            Directory.CreateDirectory(imagePath.Parent());
            // The engine writes the image into the stream returned here instead of choosing its
            // own location.
            args.ImageStream = File.Create(imagePath);
        }
    }

    private class ExternalCssSaver : ICssSavingCallback
    {
        private readonly BackSlashPath _externalPath;

        public ExternalCssSaver(BackSlashPath externalPath)
        {
            _externalPath = externalPath;
        }

        public void CssSaving(CssSavingArgs args)
        {
            // The stylesheet name is fixed, which matches the "/stylesheet.css" suffix set in
            // CssStyleSheetFileName.
            var cssPath = _externalPath.Append("stylesheet.css");
            Directory.CreateDirectory(cssPath.Parent());
            args.CssStream = File.Create(cssPath);
        }
    }
}
