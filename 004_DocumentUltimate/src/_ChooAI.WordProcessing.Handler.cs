/*
 * Converts word-processing documents between formats through one loaded engine document. LoadInput
 * builds a conversion context and loads the document from a path or a stream. SaveOutput then
 * reuses that context and document to write the requested format, so LoadInput has to run first.
 * GetSaveOptions maps each output format to an engine options object. EMF, JPG, PNG, GIF and BMP
 * are written one output per page, and every other format is written as a single output. For HTML
 * with no handler, two nested callbacks put images and the stylesheet in a folder beside the
 * output file.
 */
using System;
using System.IO;
using GleamTech.DocumentUltimate;
using GleamTech.IO;
using WordProcessingEngine;

internal class WordProcessingConverter : ConverterBase
{
    /// <summary>
    /// Set by LoadInput and read by every save; Dispose only drops this reference.
    /// </summary>
    private WordDocument _document;
    /// <summary>
    /// Shared between load and save: SaveOutput reads the input options from it and adds the output
    /// context, so calling SaveOutput before LoadInput fails on the null field.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Each format listed here has a matching case in GetLoadFormat; any other format gives false.
    /// </summary>
    public override bool IsInputFormatSupported(DocumentFormat format)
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
            case DocumentFormat.Txt:
            case DocumentFormat.Odt:
            case DocumentFormat.Ott:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Adds fixed-layout, e-book, vector and raster outputs to the editable formats; every entry
    /// has its own case in GetSaveFormat rather than falling through to Unknown.
    /// </summary>
    public override bool IsPageExportFormat(DocumentFormat format)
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
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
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
        }

        return false;
    }

    public override void LoadInput(InputContext inputContext)
    {
        _conversionContext = new ConversionContext {InputContext = inputContext};

        // The base class chooses between the path and stream callbacks; both build the document
        // with the same load options, so format and password apply either way.
        LoadInput(_conversionContext,
            path => _document = new WordDocument(path, GetLoadOptions(inputContext)),
            stream => _document = new WordDocument(stream, GetLoadOptions(inputContext)));

        // The field file name applies only when the caller passed word-specific input options;
        // other option types leave the document's field settings as loaded.
        var wordInputOptions = inputContext.Options as WordProcessingInputOptions;
        if (wordInputOptions != null)
        {
            _document.FieldOptions.FileName = wordInputOptions.FieldFileName;
        }
    }

    public override string[] SaveOutput(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;
        var saveOptions = GetSaveOptions(outputContext);

        // Field updating is an input option but takes effect on save, so it is copied onto the
        // save options built for this output.
        var wordInputOptions = _conversionContext.InputContext.Options as WordProcessingInputOptions;
        if (wordInputOptions != null)
        {
            saveOptions.UpdateFields = wordInputOptions.UpdateFields;
        }

        switch (outputContext.Format)
        {
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                // The cast depends on GetSaveOptions returning ImageSaveOptions with PageCount 1
                // for exactly these formats, so each save writes one page.
                var pageSaveOptions = (PageSaveOptions) saveOptions;

                // Every page becomes its own output: with 5 pages the callbacks run for page
                // numbers 1 to 5.
                return SavePagedOutput(_conversionContext, new PageRange("all"),
                    _document.PageCount,
                    (pageNumber, path) =>
                    {
                        // Page numbers here start at 1 while PageIndex starts at 0, so page 3
                        // saves index 2; the same options object is reused and changed for each
                        // page.
                        pageSaveOptions.PageIndex = pageNumber - 1;
                        _document.Save(path, pageSaveOptions);
                    },
                    (pageNumber, stream) =>
                    {
                        pageSaveOptions.PageIndex = pageNumber - 1;
                        _document.Save(stream, pageSaveOptions);
                    });
        }
        // All remaining formats, including multi-page TIFF, go out as one output through the path
        // or stream callback.
        return SaveOutput(_conversionContext,
            path =>
            {
                // With an options object the format is taken from it; without one, the format
                // value from GetSaveFormat is passed directly.
                if (saveOptions != null)
                    _document.Save(path, saveOptions);
                else
                    _document.Save(path, GetSaveFormat(outputContext));
            },
            stream =>
            {
                if (saveOptions != null)
                    _document.Save(stream, saveOptions);
                else
                    _document.Save(stream, GetSaveFormat(outputContext));
            });
    }

    public override void Dispose()
    {
        _document = null;
    }

    /// <summary>
    /// Input formats outside this list fall back to Auto.
    /// </summary>
    private static LoadFormat GetLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Docx:
                return LoadFormat.Docx;
            case DocumentFormat.Docm:
                return LoadFormat.Docm;
            case DocumentFormat.Dotx:
                return LoadFormat.Dotx;
            case DocumentFormat.Dotm:
                return LoadFormat.Dotm;
            case DocumentFormat.Doc:
                return LoadFormat.Doc;
            case DocumentFormat.Dot:
                return LoadFormat.Dot;
            case DocumentFormat.Rtf:
                return LoadFormat.Rtf;
            case DocumentFormat.Txt:
                return LoadFormat.Text;
            case DocumentFormat.Odt:
                return LoadFormat.Odt;
            case DocumentFormat.Ott:
                return LoadFormat.Ott;
            case DocumentFormat.Html:
                return LoadFormat.Html;
            case DocumentFormat.Mht:
                return LoadFormat.Mhtml;
            default:
                return LoadFormat.Auto;
        }
    }

    /// <summary>
    /// Every format takes the same branch: the mapped load format plus the password from the input
    /// options.
    /// </summary>
    private static WordLoadOptions GetLoadOptions(InputContext inputContext)
    {
        var loadFormat = GetLoadFormat(inputContext);

        switch (inputContext.Format)
        {
            default:
                {
                   var loadOptions = new WordLoadOptions{LoadFormat =  loadFormat};
                   loadOptions.Password = inputContext.Options.Password;
                   return loadOptions;
                }
        }
    }

    /// <summary>
    /// The case list matches IsPageExportFormat; anything else yields Unknown.
    /// </summary>
    private static WordSaveFormat GetSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Docx:
                return WordSaveFormat.Docx;
            case DocumentFormat.Docm:
                return WordSaveFormat.Docm;
            case DocumentFormat.Dotx:
                return WordSaveFormat.Dotx;
            case DocumentFormat.Dotm:
                return WordSaveFormat.Dotm;
            case DocumentFormat.Doc:
                return WordSaveFormat.Doc;
            case DocumentFormat.Dot:
                return WordSaveFormat.Dot;
            case DocumentFormat.Rtf:
                return WordSaveFormat.Rtf;
            case DocumentFormat.Txt:
                return WordSaveFormat.Text;
            case DocumentFormat.Odt:
                return WordSaveFormat.Odt;
            case DocumentFormat.Ott:
                return WordSaveFormat.Ott;
            case DocumentFormat.Pdf:
                return WordSaveFormat.Pdf;
            case DocumentFormat.Xps:
                return WordSaveFormat.Xps;
            case DocumentFormat.Oxps:
                return WordSaveFormat.OpenXPS;
            case DocumentFormat.Epub:
                return WordSaveFormat.Epub;
            case DocumentFormat.Html:
                return WordSaveFormat.Html;
            case DocumentFormat.Mht:
                return WordSaveFormat.Mhtml;
            case DocumentFormat.Tif:
                return WordSaveFormat.Tiff;
            case DocumentFormat.Ps:
                return WordSaveFormat.PostScript;
            case DocumentFormat.Svg:
                return WordSaveFormat.Svg;
            case DocumentFormat.Emf:
                return WordSaveFormat.Emf;
            case DocumentFormat.Jpg:
                return WordSaveFormat.Jpeg;
            case DocumentFormat.Png:
                return WordSaveFormat.Png;
            case DocumentFormat.Gif:
                return WordSaveFormat.Gif;
            case DocumentFormat.Bmp:
                return WordSaveFormat.Bmp;
            default:
                return WordSaveFormat.Unknown;
        }
    }

    /// <summary>
    /// Formats without a case get generic options from the engine's factory for the mapped save
    /// format.
    /// </summary>
    private static DocumentSaveOptions GetSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Html:
                // Without a handler, outputContext.File is used to place images and CSS beside the
                // output; with a handler, images are embedded as Base64 in the markup.
                if (outputContext.Handler == null)
                {
                    var htmlOptions = outputContext.Options as HtmlOutputOptions ?? new HtmlOutputOptions();
                    var externalPath = new BackSlashPath(outputContext.File);
                    externalPath = externalPath.Parent().Append(externalPath.FileNameWithoutExtension + "_files");

                    // Images and CSS go external only when the HTML output options ask for it. The
                    // callbacks write the files, while ImagesFolder and CssStyleSheetFileName give
                    // relative names such as report_files and report_files/stylesheet.css.
                    return new HtmlSaveOptions
                    {
                        ExportImagesAsBase64 = !htmlOptions.ExternalImages,
                        CssStyleSheetType = htmlOptions.ExternalCss
                            ? CssStyleSheetType.External
                            : CssStyleSheetType.Embedded,
                        ImageSavingCallback = new ExternalImageSaver(externalPath),
                        ImagesFolder = externalPath.FileName,
                        CssSavingCallback = new ExternalCssSaver(externalPath),
                        CssStyleSheetFileName = $"{externalPath.FileName}/stylesheet.css",
                    };
                }

                return new HtmlSaveOptions
                {
                    ExportImagesAsBase64 = true
                };

            case DocumentFormat.Svg:
                return new SvgSaveOptions
                {
                    ExportEmbeddedImages = true
                };

            case DocumentFormat.Tif:
            {
                // Missing or differently typed options fall back to defaults, so Resolution always
                // has a value; TIFF sets no PageCount, unlike the single-page raster case below.
                var imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                return new ImageSaveOptions(GetSaveFormat(outputContext))
                {
                    Resolution = (float) imageOutputOptions.Resolution
                };
            }

            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            {
                var imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // PageCount 1 limits each save to the page that SaveOutput sets in PageIndex.
                return new ImageSaveOptions(GetSaveFormat(outputContext))
                {
                    PageCount = 1,
                    Resolution = (float) imageOutputOptions.Resolution
                };
            }

            case DocumentFormat.Pdf:
                // Headings up to level 9 go into the outline, and bookmarks get the default
                // outline level 1.
                return new PdfSaveOptions
                {
                    OutlineOptions =
                    {
                        HeadingsOutlineLevels = 9,
                        DefaultBookmarksOutlineLevel = 1
                    }
                };

            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
                // XPS and OpenXPS share one options type and are told apart by the save format
                // passed in; the outline settings match PDF.
                return new XpsSaveOptions(GetSaveFormat(outputContext))
                {
                    OutlineOptions =
                    {
                        HeadingsOutlineLevels = 9,
                        DefaultBookmarksOutlineLevel = 1
                    }
                };

            default:
                return DocumentSaveOptions.CreateSaveOptions(GetSaveFormat(outputContext));
        }
    }

    /// <summary>
    /// Called for each image during HTML export; it renames the image and writes it to a file under
    /// the external folder.
    /// </summary>
    private class ExternalImageSaver : IImageSavingCallback
    {
        readonly BackSlashPath _externalPath;

        public ExternalImageSaver(BackSlashPath externalPath)
        {
            _externalPath = externalPath;
        }
        
        public void ImageSaving(ImageSavingArgs args)
        {
            // Keeps only the trailing number and extension: doc.001.png becomes image-001.png,
            // while a name like photo.png, with no numbered part before the extension, is left
            // unchanged.
            args.ImageFileName =
                System.Text.RegularExpressions.Regex.Replace(args.ImageFileName, @".+\.(\d+\..+)$", "image-$1");

            var path = _externalPath.Append(args.ImageFileName);

            // The folder is created for the first image, and CreateDirectory does nothing when it
            // already exists; File.Create overwrites an existing image of the same name.
            System.IO.Directory.CreateDirectory(path.Parent());
            args.ImageStream = System.IO.File.Create(path);
        }
    }

    /// <summary>
    /// Counterpart for the stylesheet: it always writes stylesheet.css in the external folder,
    /// matching the CssStyleSheetFileName set in GetSaveOptions.
    /// </summary>
    private class ExternalCssSaver : ICssSavingCallback
    {
        readonly BackSlashPath _externalPath;

        public ExternalCssSaver(BackSlashPath externalPath)
        {
            _externalPath = externalPath;
        }
        
        public void CssSaving(CssSavingArgs args)
        {
            var path = _externalPath.Append("stylesheet.css");

            System.IO.Directory.CreateDirectory(path.Parent());
            args.CssStream = System.IO.File.Create(path);
        }
    }
}
