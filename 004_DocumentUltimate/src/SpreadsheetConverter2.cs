/*
 * Converts spreadsheet documents between the formats listed in its Supports methods. It loads a
 * workbook from an input context and writes it to one or several outputs. Load must run before
 * Save, because it creates the shared conversion context and workbook that Save then trims to the
 * selected sheets, configures and writes. Save picks one of three paths by output format: one
 * output per sheet by switching the active sheet, one image per rendered page across all sheets,
 * or a single output of the whole workbook. The private helpers map document formats to load and
 * save formats and build format-specific save options, including a stream provider that puts HTML
 * side files in a folder next to the output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GleamTech.DocumentUltimate;
using GleamTech.IO;

/// <summary>
/// Engine provider for spreadsheet documents; one instance holds one loaded workbook across Load,
/// Save and Dispose.
/// </summary>
[Engine(DocumentEngine.Spreadsheet)]
internal class SpreadsheetConverter2 : EngineProviderBase
{
    /// <summary>
    /// The loaded workbook; Load sets it, Save reduces it in place, and Dispose releases it and
    /// sets it to null.
    /// </summary>
    private Workbook _spreadsheet;
    /// <summary>
    /// Load creates this with the input context; Save adds the output context and passes it to the
    /// base save helpers.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Formats accepted as input; each has a mapping in ToFileFormat(InputContext), so none of them
    /// reaches InputFormatKind.Unknown.
    /// </summary>
    public override bool SupportsLoad(DocumentFormat format)
    {
        switch(format)
        {
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xlsm:
            case DocumentFormat.Xltx:
            case DocumentFormat.Xltm:
            case DocumentFormat.Xlam:
            case DocumentFormat.Xlsb:
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Formats accepted as output. Jpg, Png, Gif and Bmp have no SaveFormat2 mapping in
    /// ToFileFormat(OutputContext); they are written through the image options from ToSaveOptions
    /// instead.
    /// </summary>
    public override bool SupportsSave(DocumentFormat format)
    {
        switch(format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xlsm:
            case DocumentFormat.Xltx:
            case DocumentFormat.Xltm:
            case DocumentFormat.Xlam:
            case DocumentFormat.Xlsb:
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Dif:
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Both callbacks build the workbook with the same load options, one from a file path and one
    /// from a stream. The context is kept because Save reads the input format and options from it.
    /// </summary>
    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext { InputContext = inputContext };
        LoadFromContext(_conversionContext, s => _spreadsheet = new Workbook(s, ToLoadOptions(inputContext)), st => _spreadsheet = new Workbook(st, ToLoadOptions(inputContext)));
    }

    /// <summary>
    /// Returns what the base save helpers return for the written outputs. Sheets not selected by
    /// the input options are removed from the workbook first, so a later Save on the same instance
    /// works only with the sheets left.
    /// </summary>
    public override string[] Save(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;

        // Without spreadsheet input options, defaults built from the input format are used.
        var inputOptions = (_conversionContext.InputContext.Options as SpreadsheetInputOptions) ?? new SpreadsheetInputOptions(_conversionContext.InputContext.Format);

        // Determine the sheets to output
        var outputSheets = new HashSet<int>();

        // Range values are treated as 1-based sheet numbers and stored as 0-based indexes; a range
        // covering sheets 1 and 3 of a 4-sheet workbook gives the set {0, 2}.
        foreach (var sheet in inputOptions.OutputSheetRange.Enumerate(_spreadsheet.Worksheets.Count))
            outputSheets.Add(sheet - 1);

        // The keyword "active" adds the workbook's active sheet; the set ignores it if the range
        // already named that sheet.
        if (inputOptions.OutputSheetRange.Contains("active"))
            outputSheets.Add(_spreadsheet.Worksheets.ActiveSheetIndex);

        // The keyword "visible" adds every sheet whose IsVisible is true.
        if (inputOptions.OutputSheetRange.Contains("visible"))
        {
            for (var i = 0; i < _spreadsheet.Worksheets.Count; i++)
            {
                if (_spreadsheet.Worksheets[i].IsVisible)
                    outputSheets.Add(i);
            }
        }

        // Walks backwards so that removing sheet i leaves the indexes of the sheets still to be
        // checked unchanged, since the set holds indexes from before any removal. With 3 sheets
        // and {1}, index 2 and then index 0 are removed, and the old sheet 1 stays.
        for (var i = _spreadsheet.Worksheets.Count - 1; i >= 0; i--)
        {
            var worksheet = _spreadsheet.Worksheets[i];
            if (!outputSheets.Contains(i))
            {
                // A sheet that fails to be removed or disposed stays in place, and the loop goes
                // on with the next one.
                try
                {
                    _spreadsheet.Worksheets.RemoveAt(i);
                    worksheet.Dispose();
                }
                catch
                {
                    // Ignored
                }
            }
        }

        // Null for formats without special options; the save callbacks then fall back to the
        // SaveFormat2 mapping.
        var saveOptions = ToSaveOptions(outputContext);
        switch (outputContext.Format)
        {
            // These formats produce one output per remaining sheet: page number n makes sheet n-1
            // active before saving, and the HTML options export only the active sheet.
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Dif:
            case DocumentFormat.Html:
                return SavePages(_conversionContext, new PageRange("all"), _spreadsheet.Worksheets.Count, 
                    (pageNumber, path) =>
                    {
                        // Page numbers are 1-based while ActiveSheetIndex is 0-based.
                        _spreadsheet.Worksheets.ActiveSheetIndex = pageNumber - 1;

                        if (saveOptions != null)
                            _spreadsheet.Save(path, saveOptions);
                        else
                            _spreadsheet.Save(path, ToFileFormat(outputContext));
                    }, 
                    (pageNumber, stream) =>
                    {
                        _spreadsheet.Worksheets.ActiveSheetIndex = pageNumber - 1;

                        if (saveOptions != null)
                            _spreadsheet.Save(stream, saveOptions);
                        else
                            _spreadsheet.Save(stream, ToFileFormat(outputContext));
                    });
            
            // For rendered formats, every remaining sheet is made visible and gets its page setup
            // from the input options before rendering.
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Mht:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                foreach (var worksheet in _spreadsheet.Worksheets)
                {
                    // A sheet kept because it was selected by number can still be hidden; it is
                    // shown so that it renders.
                    worksheet.IsVisible = true;
                    worksheet.PageSetup.FitToPagesWide = inputOptions.RenderColumnsFitToPages;
                    worksheet.PageSetup.FitToPagesTall = inputOptions.RenderRowsFitToPages;
                    worksheet.PageSetup.PrintHeadings = inputOptions.RenderHeadings;
                    worksheet.PageSetup.PrintGridlines = inputOptions.RenderGridlines;
                    worksheet.PageSetup.PrintTitleColumns = inputOptions.RenderTitleColumns;
                    worksheet.PageSetup.PrintTitleRows = inputOptions.RenderTitleRows;
                    worksheet.PageSetup.PrintArea = inputOptions.RenderArea;
                    worksheet.PageSetup.BlackAndWhite = inputOptions.RenderBlackAndWhite;
                    worksheet.PageSetup.CenterHorizontally = inputOptions.RenderCenterHorizontally;
                    worksheet.PageSetup.CenterVertically = inputOptions.RenderCenterVertically;
                    // Header and footer text is replaced only when the option is set; indexes 0, 1
                    // and 2 match the left, center and right options.
                    if (inputOptions.RenderLeftHeader != null)
                        worksheet.PageSetup.SetHeader(0, inputOptions.RenderLeftHeader);
                    if (inputOptions.RenderCenterHeader != null)
                        worksheet.PageSetup.SetHeader(1, inputOptions.RenderCenterHeader);
                    if (inputOptions.RenderRightHeader != null)
                        worksheet.PageSetup.SetHeader(2, inputOptions.RenderRightHeader);
                    if (inputOptions.RenderLeftFooter != null)
                        worksheet.PageSetup.SetFooter(0, inputOptions.RenderLeftFooter);
                    if (inputOptions.RenderCenterFooter != null)
                        worksheet.PageSetup.SetFooter(1, inputOptions.RenderCenterFooter);
                    if (inputOptions.RenderRightFooter != null)
                        worksheet.PageSetup.SetFooter(2, inputOptions.RenderRightFooter);
                }

                // Jpg, Png, Gif, Bmp and Svg get image options and are not Tif, so they take this
                // per-page branch. Tif keeps its image options but falls through to a single
                // output below, as do Pdf, Xps and Mht with null options.
                var imageSaveOptions = saveOptions as ImageSaveOptions3;
                if (imageSaveOptions != null && outputContext.Format != DocumentFormat.Tif)
                {
                    // Flattens the pages of all sheets into one list of (renderer, page index)
                    // pairs. With a first sheet of 2 pages and a second of 1 page, it holds
                    // (first, 0), (first, 1), (second, 0).
                    var worksheetZeroBasedQueue = new List<Tuple<PageImageRenderer, int>>();

                    foreach (var worksheet in _spreadsheet.Worksheets)
                    {
                        var imageExporter = new PageImageRenderer(worksheet, imageSaveOptions.ImageOrPrintOptions);
                        for (var pageIndex = 0; pageIndex < imageExporter.PageCount; pageIndex++)
                            worksheetZeroBasedQueue.Add(new Tuple<PageImageRenderer, int>(imageExporter, pageIndex));
                    }

                    // The list count is the total page count, so page number n maps to list entry
                    // n-1; page 3 in the example above renders page 0 of the second sheet.
                    return SavePages(_conversionContext, new PageRange("all"), worksheetZeroBasedQueue.Count,
                        (pageNumber, path) =>
                        {
                            var tuple = worksheetZeroBasedQueue[pageNumber - 1];
                            var imageExporter = tuple.Item1;
                            var pageIndex = tuple.Item2;
                            imageExporter.ToImage(pageIndex, path);
                        },
                        (pageNumber, stream) =>
                        {
                            var tuple = worksheetZeroBasedQueue[pageNumber - 1];
                            var imageExporter = tuple.Item1;
                            var pageIndex = tuple.Item2;
                            imageExporter.ToImage(pageIndex, stream);
                        });
                }

                // One output holding every remaining sheet.
                return SaveToContext(_conversionContext, 
                    path =>
                    {
                        if (saveOptions != null)
                            _spreadsheet.Save(path, saveOptions);
                        else
                            _spreadsheet.Save(path, ToFileFormat(outputContext));
                    }, 
                    stream =>
                    {
                        if (saveOptions != null)
                            _spreadsheet.Save(stream, saveOptions);
                        else
                            _spreadsheet.Save(stream, ToFileFormat(outputContext));
                    });
            
            // Spreadsheet formats other than Csv and Tsv are saved whole with their SaveFormat2
            // mapping, because ToSaveOptions returns null for them.
            default:
                return SaveToContext(_conversionContext, 
                    path =>
                    {
                        if (saveOptions != null)
                            _spreadsheet.Save(path, saveOptions);
                        else
                            _spreadsheet.Save(path, ToFileFormat(outputContext));
                    }, 
                    stream =>
                    {
                        if (saveOptions != null)
                            _spreadsheet.Save(stream, saveOptions);
                        else
                            _spreadsheet.Save(stream, ToFileFormat(outputContext));
                    });
        }
    }

    /// <summary>
    /// Setting the field to null makes a repeated call do nothing.
    /// </summary>
    public override void Dispose()
    {
        if (_spreadsheet != null)
        {
            _spreadsheet.Dispose();
            _spreadsheet = null;
        }
    }

    #region Private Methods

    /// <summary>
    /// Supplies streams for the side files of an HTML save. Each file goes into an "&lt;output
    /// name&gt;_files" folder beside the output file and is recorded with a forward-slash path
    /// relative to the output's folder.
    /// </summary>
    private class ExternalFileStreamProvider : IStreamProvider
    {
        private readonly OutputContext _outputContext;
        private readonly string _saveFilesPath;
        private readonly PhysicalPath _saveFolderAsPhysicalPath;
        private readonly Func<OutputContext, string, Stream> _createFileCallback;

        public ExternalFileStreamProvider(OutputContext outputContext, Func<OutputContext, string, Stream> createFileCallback)
        {
            _outputContext = outputContext;

            var outputFileAsPhysicalPath = new PhysicalPath(outputContext.File.File);
            var outputFolderAsPhysicalPath = outputFileAsPhysicalPath.Parent();

            // For an output file "out/report.html" this is "report_files", and the folder below
            // becomes "out/report_files".
            _saveFilesPath = outputFileAsPhysicalPath.FileNameWithoutExtension + "_files";

            // An output file with no parent folder gives an empty parent string, so the folder
            // name is used on its own as a relative path.
            _saveFolderAsPhysicalPath = outputFolderAsPhysicalPath.ToString().Length == 0 ?
                new PhysicalPath(_saveFilesPath) :
                outputFolderAsPhysicalPath.Append(_saveFilesPath);

            _createFileCallback = createFileCallback;
        }

        public void InitStream(StreamProviderOptions options)
        {
            // Only the file name of the default path is kept; "img/a.png" becomes "a.png".
            var relativeTargetFilePath = new ForwardSlashPath(options.DefaultPath).FileName;
            var wholeRelativeTargetFilePath = new ForwardSlashPath(_saveFilesPath).Append(relativeTargetFilePath);
            var targetFilePath = _saveFolderAsPhysicalPath.Append(relativeTargetFilePath);

            // The callback opens the stream at the physical path, for example
            // "out/report_files/a.png", while CustomPath gets "report_files/a.png".
            options.Stream = _createFileCallback(_outputContext, (string)targetFilePath);
            options.CustomPath = (string)wholeRelativeTargetFilePath;
        }

        public void CloseStream(StreamProviderOptions options)
        {
            // Disposes the stream opened in InitStream, if there is one, and clears it.
            options.Stream?.Dispose();
            options.Stream = null;
        }
    }

    /// <summary>
    /// Any format not listed maps to InputFormatKind.Unknown.
    /// </summary>
    private static InputFormatKind ToFileFormat(InputContext inputContext)
    {
        switch(inputContext.Format)
        {
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xlsm:
            case DocumentFormat.Xltx:
            case DocumentFormat.Xltm:
            case DocumentFormat.Xlam:
                return InputFormatKind.XlsxXml;
            case DocumentFormat.Xlsb:
                return InputFormatKind.XlsbBinaryBasedOnOpenXml;
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:
                return InputFormatKind.Biff;
            case DocumentFormat.Csv:
                return InputFormatKind.Csv;
            case DocumentFormat.Tsv:
                return InputFormatKind.TabSeperated;
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
                return InputFormatKind.OdfSpreadsheet;
            default:
                return InputFormatKind.Unknown;
        }
    }

    /// <summary>
    /// Combines the input format kind with the password from the input options.
    /// </summary>
    private static LoadOptions2 ToLoadOptions(InputContext inputContext)
    {
        return new LoadOptions2(ToFileFormat(inputContext))
        {
            Password = inputContext.Options.Password
        };
    }
    
    /// <summary>
    /// Xlt maps to Xls and Ots maps to Ods; image formats other than Tif and Svg map to Unknown.
    /// </summary>
    private static SaveFormat2 ToFileFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Xlsx:
                return SaveFormat2.Xlsx;
            case DocumentFormat.Xlsm:
                return SaveFormat2.Xlsm;
            case DocumentFormat.Xltx:
                return SaveFormat2.Xltx;
            case DocumentFormat.Xltm:
                return SaveFormat2.Xltm;
            case DocumentFormat.Xlam:
                return SaveFormat2.Xlam;
            case DocumentFormat.Xlsb:
                return SaveFormat2.Xlsb;
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:
                return SaveFormat2.Xls;
            case DocumentFormat.Csv:
                return SaveFormat2.Csv;
            case DocumentFormat.Tsv:
                return SaveFormat2.Tsv;
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
                return SaveFormat2.Ods;
            case DocumentFormat.Pdf:
                return SaveFormat2.Pdf;
            case DocumentFormat.Xps:
                return SaveFormat2.Xps;
            case DocumentFormat.Html:
                return SaveFormat2.Html;
            case DocumentFormat.Mht:
                return SaveFormat2.Mhtml;
            case DocumentFormat.Tif:
                return SaveFormat2.Tiff;
            case DocumentFormat.Svg:
                return SaveFormat2.Svg;
            case DocumentFormat.Dif:
                return SaveFormat2.Dif;
            default:
                return SaveFormat2.Unknown;
        }
    }

    /// <summary>
    /// Returns null for every format not listed, and Save then uses the SaveFormat2 mapping.
    /// </summary>
    private static SaveOptions3 ToSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Html:
                // Images are embedded as Base64 unless external images are requested. The stream
                // provider, with CreateOutputStream as its callback, places any separate files in
                // the side folder.
                var htmlOptions = (outputContext.Options as HtmlOutputOptions) ?? new HtmlOutputOptions();
                return new HtmlSaveOptions4
                {
                    ExportImagesAsBase64 = !htmlOptions.ExternalImages,
                    ExportWorksheetCSSSeparately = htmlOptions.ExternalCss,
                    ExportActiveWorksheetOnly = true,
                    StreamProvider = new ExternalFileStreamProvider(outputContext, CreateOutputStream)
                };
            
            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                // Both resolutions take the same value from the image options, converted to int.
                var imageOptions = (outputContext.Options as ImageOutputOptions) ?? new ImageOutputOptions();
                return new ImageSaveOptions3
                {
                    ImageOrPrintOptions =
                    {
                        ImageType = ToImageType(outputContext.Format),
                        HorizontalResolution = (int)imageOptions.Resolution,
                        VerticalResolution = (int)imageOptions.Resolution
                    }
                };

            // Svg sets only the save format, with no image type or resolution.
            case DocumentFormat.Svg:
                return new ImageSaveOptions3
                {
                    ImageOrPrintOptions =
                    {
                        SaveFormat = SaveFormat2.Svg
                    }
                };

            default:
                return null;
        }
    }

    /// <summary>
    /// Emf and Wmf are mapped here, but ToSaveOptions calls this only for Tif, Jpg, Png, Gif and
    /// Bmp.
    /// </summary>
    private static ImageKind ToImageType(DocumentFormat documentFormat)
    {
        switch (documentFormat)
        {
            case DocumentFormat.Tif:
                return ImageKind.Tiff;
            case DocumentFormat.Jpg:
                return ImageKind.Jpeg;
            case DocumentFormat.Png:
                return ImageKind.Png;
            case DocumentFormat.Gif:
                return ImageKind.Gif;
            case DocumentFormat.Bmp:
                return ImageKind.Bmp;
            case DocumentFormat.Emf:
                return ImageKind.Emf;
            case DocumentFormat.Wmf:
                return ImageKind.Wmf;
            default:
                return ImageKind.Unknown;
        }
    }

    #endregion
}
