/*
 * Converts word-processing documents between formats through the engine's WordDocument. Load
 * builds a ConversionContext from the input and loads the document from a path or a stream. Save
 * reads that same context, so Load must run before it. Save first reshapes the document: it
 * narrows wide shapes and table rows when the source was HTML or MHT, and it strips trailing blank
 * paragraphs when the save options are PageSetSaveOptions. It then writes one file per page for
 * EMF and raster formats, or a single output for every other format. For HTML output, the nested
 * saver classes can send images and CSS to a sibling "_files" folder.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GleamTech.DocumentUltimate;
using GleamTech.IO;
using WPE = WordProcessingEngine;

[Engine(DocumentEngine.WordProcessing)]
internal class WordProcessingConverter : EngineProviderBase
{
    /// <summary>
    /// Created by Load, read and modified by Save, and set to null by Dispose.
    /// </summary>
    private WordDocument _document;
    /// <summary>
    /// Shared by Load and Save. Load creates it with the input context and Save adds the output
    /// context, so calling Save before Load fails on a null reference.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Every format accepted here has its own case in GetLoadFormat, so a supported input never
    /// falls through to LoadFormat.Auto.
    /// </summary>
    public override bool SupportsLoad(DocumentFormat format)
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
            case DocumentFormat.Txt:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Every format listed has a dedicated case in GetSaveFormat. The EMF and raster formats among
    /// them are written page by page in Save.
    /// </summary>
    public override bool SupportsSave(DocumentFormat format)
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

            default:
                return false;
        }
    }

    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };

        // Both the path and the stream callbacks build the document with the same load options, so
        // the load format, password and encoding apply whichever source LoadFromContext uses.
        LoadFromContext(_conversionContext, path => _document = new WordDocument(path, GetLoadOptions(inputContext)), stream => _document = new WordDocument(stream, GetLoadOptions(inputContext)));

        var options = inputContext.Options as WordProcessingInputOptions;
        if (options != null)
        {
            // This runs after the document is constructed, so the field file name is set on the
            // loaded instance, and only when the input options are WordProcessingInputOptions.
            _document.FieldOptions.FileName = options.FieldFileName;
        }
    }

    public override string[] Save(OutputContext outputContext)
    {
        // Stored before SavePages or SaveToContext run, because those helpers read the output
        // target from the shared context.
        _conversionContext.OutputContext = outputContext;

        var saveOptions = GetSaveOptions(outputContext);

        // Field updating is controlled by the input options, not the output options, and it is
        // copied onto whatever save options were built.
        var options = _conversionContext.InputContext.Options as WordProcessingInputOptions;
        if (options != null)
        {
            saveOptions.UpdateFields = options.UpdateFields;
        }

        // The width fixes below run only when the source format was HTML or MHT.
        switch (_conversionContext.InputContext.Format)
        {
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
                //Fit wide content to page
                PageSetup pageSetup =
                    _document.FirstSection.PageSetup;
                // This is the printable width of the first section. For example, a page 612 points
                // wide with 72-point margins on each side gives 468.
                double maxWidth = pageSetup.PageWidth -
                                  (pageSetup.LeftMargin +
                                   pageSetup.RightMargin);
                // A shape wider than the printable width is narrowed to that width; only Width is
                // assigned here.
                foreach (Node shapeNode
                    in _document.GetChildNodes(NodeType.Shape, true))
                {
                    var shape = (Shape)shapeNode;
                    if (shape.Width > maxWidth)
                        shape.Width = maxWidth;
                }
                foreach (Node row
                    in _document.GetChildNodes(NodeType.TableRow, true))
                {
                    var tableRow = (TableRow)row;
                    // The row's left indent is expressed as a share of the printable width. For
                    // example, an indent of 46.8 with a maxWidth of 468 gives 10 percent.
                    double treeLevel = tableRow.LeftIndent;
                    double treeLevelPercent = treeLevel / maxWidth * 100;
                    // A point-width row whose width plus indent would overflow becomes a
                    // percentage row. For example, 450 + 46.8 > 468, so the row becomes 100 − 10 =
                    // 90 percent.
                    if (tableRow.PreferredWidth.Type == PreferredWidthType.Points &&
                        tableRow.PreferredWidth.Value +
                        treeLevel > maxWidth)
                    {
                        tableRow.PreferredWidth =
                            PreferredWidth.FromPercent(
                                100 - treeLevelPercent);
                    }
                    // This check runs after the points check, so a row just converted is tested
                    // again. 90 + 10 is not over 100, so it stays. A row at 95 percent with a 10
                    // percent indent is cut to 90.
                    if (tableRow.PreferredWidth.Type == PreferredWidthType.Percent &&
                        tableRow.PreferredWidth.Value +
                        treeLevelPercent > 100)
                    {
                        tableRow.PreferredWidth =
                            PreferredWidth.FromPercent(
                                100 - treeLevelPercent);
                    }
                }
                break;
        }

        //Improve conversion for documents containing empty pages at the end
        if (saveOptions is PageSetSaveOptions)
        {
            // The loop removes trailing paragraphs that hold no shapes and whose text trims to
            // empty. It works backwards through sections until it meets a non-blank paragraph.
            Paragraph lastParagraph;
            while ((lastParagraph = _document.LastSection?.Body?.LastParagraph) != null &&
                   lastParagraph.GetChildNodes(NodeType.Shape, true).Count == 0 &&
                   lastParagraph.ToString(WPE.SaveFormat.Text).Trim().Length == 0)
            {
                var previousNode = lastParagraph.PreviousSibling;
                // It stops when the blank paragraph follows a non-paragraph node, such as a table,
                // so the paragraph after that node is kept.
                if (previousNode != null && previousNode.NodeType != NodeType.Paragraph)
                    break;
                lastParagraph.Remove();
                Section lastSection = _document.LastSection;
                // Removing an emptied section lets the next pass examine the previous section's
                // last paragraph.
                if (!lastSection.Body.HasChildNodes)
                    lastSection.Remove();
                // This ends the loop once every section has been removed.
                if (!_document.HasChildNodes)
                    break;
            }
        }

        // EMF and raster formats are written one file per page. Every other format, including
        // TIFF, goes to a single output.
        switch (outputContext.Format)
        {
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                {
                    // GetSaveOptions returns ImageSaveOptions for these formats, and this cast
                    // relies on them being PageSetSaveOptions.
                    var imageSaveOptions = (PageSetSaveOptions)saveOptions;
                    // Page numbers passed to the callbacks are 1-based, while PageSet takes a
                    // zero-based index, so page 1 renders index 0. Each call overwrites PageSet on
                    // the one shared options object before saving.
                    return SavePages(_conversionContext, new PageRange("all"), _document.PageCount,
                        (pageNumber, path) => {
                            imageSaveOptions.PageSet = new PageSet(pageNumber - 1);
                            _document.Save(path, imageSaveOptions);
                        },
                        (pageNumber, stream) => {
                            imageSaveOptions.PageSet = new PageSet(pageNumber - 1);
                            _document.Save(stream, imageSaveOptions);
                        });
                }

            default:
                // If no save options object exists, the save falls back to the plain SaveFormat
                // mapped from the output format.
                return SaveToContext(_conversionContext,
                    path =>
                    {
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
    }

    public override void Dispose()
    {
        // Only the reference is dropped; the context keeps its values.
        _document = null;
    }

    /// <summary>
    /// Maps the input format to the engine's load format; any format without a case falls back to
    /// Auto.
    /// </summary>
    private static WPE.LoadFormat GetLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Docx:
                return WPE.LoadFormat.Docx;

            case DocumentFormat.Docm:
                return WPE.LoadFormat.Docm;

            case DocumentFormat.Dotx:
                return WPE.LoadFormat.Dotx;

            case DocumentFormat.Dotm:
                return WPE.LoadFormat.Dotm;

            case DocumentFormat.Doc:
                return WPE.LoadFormat.Doc;

            case DocumentFormat.Dot:
                return WPE.LoadFormat.Dot;

            case DocumentFormat.Rtf:
                return WPE.LoadFormat.Rtf;

            case DocumentFormat.Txt:
                return WPE.LoadFormat.Text;

            case DocumentFormat.Odt:
                return WPE.LoadFormat.Odt;

            case DocumentFormat.Ott:
                return WPE.LoadFormat.Ott;

            case DocumentFormat.Html:
                return WPE.LoadFormat.Html;

            case DocumentFormat.Mht:
                return WPE.LoadFormat.MHtml;

            default:
                return WPE.LoadFormat.Auto;
        }
    }

    /// <summary>
    /// The password always comes from the base input options. The encoding is set only when those
    /// options are WordProcessingInputOptions.
    /// </summary>
    private static LoadOptions GetLoadOptions(InputContext inputContext)
    {
        var loadOptions = new LoadOptions
        {
            LoadFormat = GetLoadFormat(inputContext),
            Password = inputContext.Options.Password
        };

        var options = inputContext.Options as WordProcessingInputOptions;
        if (options != null)
        {
            loadOptions.Encoding = options.Encoding;
        }

        return loadOptions;
    }

    /// <summary>
    /// Maps the output format to the engine's save format; any format without a case returns Auto.
    /// </summary>
    private static WPE.SaveFormat GetSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Docx:
                return WPE.SaveFormat.Docx;

            case DocumentFormat.Docm:
                return WPE.SaveFormat.Docm;

            case DocumentFormat.Dotx:
                return WPE.SaveFormat.Dotx;

            case DocumentFormat.Dotm:
                return WPE.SaveFormat.Dotm;

            case DocumentFormat.Doc:
                return WPE.SaveFormat.Doc;

            case DocumentFormat.Dot:
                return WPE.SaveFormat.Dot;

            case DocumentFormat.Rtf:
                return WPE.SaveFormat.Rtf;

            case DocumentFormat.Txt:
                return WPE.SaveFormat.Text;

            case DocumentFormat.Odt:
                return WPE.SaveFormat.Odt;

            case DocumentFormat.Ott:
                return WPE.SaveFormat.Ott;

            case DocumentFormat.Pdf:
                return WPE.SaveFormat.Pdf;

            case DocumentFormat.Xps:
                return WPE.SaveFormat.Xps;

            case DocumentFormat.Oxps:
                return WPE.SaveFormat.OpenXps;

            case DocumentFormat.Epub:
                return WPE.SaveFormat.ePub;

            case DocumentFormat.Html:
                return WPE.SaveFormat.Html;

            case DocumentFormat.Mht:
                return WPE.SaveFormat.MHtml;

            case DocumentFormat.Tif:
                return WPE.SaveFormat.Tiff;

            case DocumentFormat.Ps:
                return WPE.SaveFormat.Ps;

            case DocumentFormat.Svg:
                return WPE.SaveFormat.Svg;

            case DocumentFormat.Emf:
                return WPE.SaveFormat.Emf;

            case DocumentFormat.Jpg:
                return WPE.SaveFormat.Jpeg;

            case DocumentFormat.Png:
                return WPE.SaveFormat.Png;

            case DocumentFormat.Gif:
                return WPE.SaveFormat.Gif;

            case DocumentFormat.Bmp:
                return WPE.SaveFormat.Bmp;

            default:
                return WPE.SaveFormat.Auto;
        }
    }

    /// <summary>
    /// Builds format-specific save options. Formats without their own case get the engine's default
    /// options for the mapped SaveFormat.
    /// </summary>
    private static SaveOptions GetSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Html:
                {
                    // When no HtmlOutputOptions were supplied, the defaults of a new instance
                    // decide how images and CSS are handled.
                    var options = outputContext.Options as HtmlOutputOptions ??
                                  new HtmlOutputOptions();
                    var htmlSaveOptions = new HtmlSaveOptions2();
                    // Images are either inlined as base64 or, with ExternalImages, written through
                    // HtmlImageSaver. The saver's constructor also sets ImagesFolder on this same
                    // options object.
                    htmlSaveOptions.ExportImagesAsBase64 = !options.ExternalImages;
                    htmlSaveOptions.ImageSavingCallback = options.ExternalImages
                        ? new HtmlImageSaver(outputContext, CreateOutputStream, htmlSaveOptions)
                        : null;
                    // CSS is either embedded or written through HtmlCssSaver, whose constructor
                    // sets CssStyleSheetFileName on this same options object.
                    htmlSaveOptions.CssStyleSheetType = options.ExternalCss
                        ? CssStyleSheetType.External
                        : CssStyleSheetType.Embedded;
                    htmlSaveOptions.CssSavingCallback = options.ExternalCss
                        ? new HtmlCssSaver(outputContext, CreateOutputStream, htmlSaveOptions)
                        : null;
                    return htmlSaveOptions;
                }

            case DocumentFormat.Svg:
                return new SvgSaveOptions
                {
                    ExportEmbeddedImages = true
                };

            // TIFF gets the same resolution-based options as the single-page formats below, but
            // Save writes it through SaveToContext rather than page by page.
            case DocumentFormat.Tif:
                {
                    var options = outputContext.Options as ImageOutputOptions ??
                                  new ImageOutputOptions();
                    return new ImageSaveOptions(GetSaveFormat(outputContext))
                    {
                        Resolution = (float)options.Resolution
                    };
                }

            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                {
                    var options = outputContext.Options as ImageOutputOptions ??
                                  new ImageOutputOptions();
                    return new ImageSaveOptions(GetSaveFormat(outputContext))
                    {
                        Resolution = (float)options.Resolution
                    };
                }

            // The PDF outline includes heading levels 1 to 9 and places bookmarks at level 1. XPS
            // and OXPS below use the same outline settings.
            case DocumentFormat.Pdf:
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
                return new XpsSaveOptions(GetSaveFormat(outputContext))
                {
                    OutlineOptions =
                    {
                        HeadingsOutlineLevels = 9,
                        DefaultBookmarksOutlineLevel = 1
                    }
                };

            default:
                return SaveOptions.CreateSaveOptions(GetSaveFormat(outputContext));
        }
    }

    /// <summary>
    /// Static, and independent of _document and _conversionContext. It inserts the HTML into a new
    /// builder document and writes PDF into the caller's stream.
    /// </summary>
    public static void ConvertHtmlToPdf(string html, Stream pdfStream)
    {
        var documentBuilder = new HtmlDocumentBuilder();
        documentBuilder.InsertHtml(html);
        documentBuilder.Document.Save(pdfStream, WPE.SaveFormat.Pdf);
    }

    /// <summary>
    /// Redirects each exported HTML image into a file inside a "_files" folder next to the output
    /// file.
    /// </summary>
    private class HtmlImageSaver : IImageSavingCallback
    {
        private readonly OutputContext _outputContext;
        private readonly PhysicalPath _folderPath;
        private readonly Func<OutputContext, string, Stream> _createFileCallback;

        public HtmlImageSaver(OutputContext outputContext,
            Func<OutputContext, string, Stream> createFileCallback,
            HtmlSaveOptions2 htmlSaveOptions)
        {
            _outputContext = outputContext;
            var outputPhysicalPath = new PhysicalPath(outputContext.File.File);
            var outputParentPath = outputPhysicalPath.Parent();
            var directory = outputPhysicalPath.FileNameWithoutExtension + "_files";
            // For an output "out/report.html" the folder is "out/report_files". With no parent
            // directory the folder name alone is used as a relative path.
            _folderPath = outputParentPath.ToString().Length == 0
                ? new PhysicalPath(directory)
                : outputParentPath.Append(directory);
            _createFileCallback = createFileCallback;
            // Only the bare folder name is given to the engine, so image references in the HTML
            // stay relative while the files go to the full folder path.
            htmlSaveOptions.ImagesFolder = directory;
        }

        public void ImageSaving(ImageSavingArgs args)
        {
            // Renames an image name that ends in a dot, digits, a dot and an extension. For
            // example, "a.b.3.png" becomes "image-3.png", because the greedy ".+" consumes "a.b".
            // Names without that pattern are left unchanged.
            args.ImageFileName =
                Regex.Replace(args.ImageFileName, @".+\.(\d+\..+)$", @"image-$1");
            PhysicalPath imagePhysicalPath = _folderPath.Append(args.ImageFileName);
            // The stream comes from the output-stream callback, and the engine writes the image
            // bytes into it.
            args.ImageStream = _createFileCallback(_outputContext, (string)imagePhysicalPath);
        }
    }

    /// <summary>
    /// Builds the same "_files" folder as HtmlImageSaver and writes the stylesheet there under a
    /// fixed name.
    /// </summary>
    private class HtmlCssSaver : ICssSavingCallback
    {
        private readonly OutputContext _outputContext;
        private readonly PhysicalPath _folderPath;
        private readonly Func<OutputContext, string, Stream> _createFileCallback;

        public HtmlCssSaver(OutputContext outputContext,
            Func<OutputContext, string, Stream> createFileCallback,
            HtmlSaveOptions2 htmlSaveOptions)
        {
            _outputContext = outputContext;
            var outputPhysicalPath = new PhysicalPath(outputContext.File.File);
            var outputParentPath = outputPhysicalPath.Parent();
            var directory = outputPhysicalPath.FileNameWithoutExtension + "_files";
            _folderPath = outputParentPath.ToString().Length == 0
                ? new PhysicalPath(directory)
                : outputParentPath.Append(directory);
            _createFileCallback = createFileCallback;
            // The HTML links to the stylesheet through a relative "folder/stylesheet.css" path
            // with a forward slash.
            htmlSaveOptions.CssStyleSheetFileName =
                directory + "/" + "stylesheet.css";
        }

        public void CssSaving(CssSavingArgs args)
        {
            // Every CssSaving call targets the same stylesheet.css path in that folder.
            PhysicalPath cssPhysicalPath = _folderPath.Append("stylesheet.css");
            args.CssStream = _createFileCallback(_outputContext, (string)cssPhysicalPath);
        }
    }
}
