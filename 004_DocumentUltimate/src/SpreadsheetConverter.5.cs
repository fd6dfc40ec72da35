/*
 * Converts a spreadsheet from one format to another. LoadInput must run first: it creates _context
 * and loads _document from a path or a stream. SaveOutput then adds the output settings to
 * _context and removes every worksheet outside the requested sheet range. Depending on the target
 * format, it either saves one sheet at a time or applies the render settings and saves the whole
 * workbook once. Dispose releases _document. The static helpers map DocumentFormat values to the
 * spreadsheet library's load and save settings.
 */
using System.Collections.Generic;
using System.IO;
using GleamTech.DocumentUltimate;

[DocumentEngine(DocumentEngine.Spreadsheet)]
internal class SpreadsheetConverter : ConverterBase
{
    /// <summary>
    /// Assigned by a load callback in LoadInput, then changed in place by SaveOutput (sheets
    /// removed, active index and page setup altered), and set to null by Dispose.
    /// </summary>
    private SpreadsheetDocument _document;
    /// <summary>
    /// Created anew by each LoadInput call; SaveOutput writes its output fields into this object,
    /// so it needs LoadInput to have run first.
    /// </summary>
    private ConversionContext _context;

    /// <summary>
    /// Output targets are the input formats plus Pdf, Xps, Dif, Html, Mht and Tif, which
    /// IsInputFormat rejects.
    /// </summary>
    public override bool CanConvertDirectly(DocumentFormat format)
    {
        switch (format)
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
            case DocumentFormat.Xml:
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Dif:
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
            case DocumentFormat.Tif:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Every format here also has a case in GetFileType, so loading never falls to
    /// SpreadsheetFileType.Unknown for an accepted input.
    /// </summary>
    public override bool IsInputFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xlsm:
            case DocumentFormat.Xltx:
            case DocumentFormat.Xltm:
            case DocumentFormat.Xlam:
            case DocumentFormat.Xlsb:
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:
            case DocumentFormat.Xml:
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
                return true;
            default:
                return false;
        }
    }

    public override void LoadInput(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        _context = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // _dqH gets the context plus a path-based and a stream-based constructor; whichever one it
        // invokes assigns _document, and both use the same load options built from inputOptions.
        _dqH(_context, path => _document = new SpreadsheetDocument(path, GetLoadOptions(inputOptions)),
            stream => _document = new SpreadsheetDocument(stream, GetLoadOptions(inputOptions)));
    }

    public override string[] SaveOutput(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        _context.OutputFile = outputFile;
        _context.OutputOptions = outputOptions;
        _context.OutputHandler = outputHandler;

        // When the caller passed plain InputOptions, a default SpreadsheetInputOptions for the
        // same format supplies the sheet range and every Render setting used below.
        var inputOptions = _context.InputOptions as SpreadsheetInputOptions ?? new SpreadsheetInputOptions(_context.InputOptions.Format);

        // The range yields 1-based sheet numbers, but the set holds 0-based indices: a range of
        // 2-3 on a five-sheet workbook keeps indices 1 and 2. The set also merges duplicates from
        // the numeric, "active" and "visible" sources.
        var sheetsToKeep = new HashSet<int>();
        foreach (var sheetNumber in inputOptions.OutputSheetRange.Enumerate(_document.Worksheets.Count))
        {
            sheetsToKeep.Add(sheetNumber - 1);
        }

        // When the range contains "active", the workbook's current active sheet index is kept as
        // well as any numbered sheets.
        if (inputOptions.OutputSheetRange.Contains("active"))
        {
            sheetsToKeep.Add(_document.Worksheets.ActiveSheetIndex);
        }

        if (inputOptions.OutputSheetRange.Contains("visible"))
        {
            for (var i = 0; i < _document.Worksheets.Count; i++)
            {
                if (_document.Worksheets[i].IsVisible)
                    sheetsToKeep.Add(i);
            }
        }

        // Removal runs from the last index down, so each removal leaves the lower indices in
        // sheetsToKeep pointing at the same sheets. For example, with three sheets and {1} kept,
        // index 2 is removed, then 1 is kept, then 0 is removed. Counting upward would shift later
        // sheets under their recorded indices.
        for (var i = _document.Worksheets.Count - 1; i >= 0; i--)
        {
            var worksheet = _document.Worksheets[i];
            if (!sheetsToKeep.Contains(i))
            {
                _document.Worksheets.RemoveAt(i);
                // The worksheet is disposed only after it has been taken out of the collection.
                worksheet.Dispose();
            }
        }

        // Computed once and shared by both local functions and the final save; null means the save
        // uses the bare format from GetSaveFormat.
        var saveOptions = GetSaveOptions(outputOptions);

        // Converts the 1-based page number into the active sheet index before saving. Html's
        // options set ExportActiveWorksheetOnly, so for Html each call writes just that sheet.
        void SavePageToPath(int pageNumber, string path)
        {
            _document.Worksheets.ActiveSheetIndex = pageNumber - 1;
            if (saveOptions != null)
                _document.Save(path, saveOptions);
            else
                _document.Save(path, GetSaveFormat(outputOptions));
        }

        void SavePageToStream(int pageNumber, Stream stream)
        {
            _document.Worksheets.ActiveSheetIndex = pageNumber - 1;
            if (saveOptions != null)
                _document.Save(stream, saveOptions);
            else
                _document.Save(stream, GetSaveFormat(outputOptions));
        }

        // Csv, Tsv, Dif and Html go to _eAG with an "all" range over the remaining sheet count and
        // the per-page savers. Its result is returned directly, so the final save below is not
        // reached for these formats.
        switch (outputOptions.Format)
        {
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Dif:
            case DocumentFormat.Html:
                return _eAG(_context, new PageRange("all"), _document.Worksheets.Count, SavePageToPath, SavePageToStream);

            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Mht:
            case DocumentFormat.Tif:
                // For the rendered formats, every remaining sheet is made visible and gets its
                // page setup from the input options before the single save below.
                for (var i = 0; i < _document.Worksheets.Count; i++)
                {
                    var worksheet = _document.Worksheets[i];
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
                }
                break;
        }

        // Every format not returned above ends here, including the rendered group after its break.
        // The whole workbook is saved once through the path or stream callback given to _d2H,
        // whose result is returned.
        return _d2H(_context, path =>
        {
            if (saveOptions != null)
                _document.Save(path, saveOptions);
            else
                _document.Save(path, GetSaveFormat(outputOptions));
        }, stream =>
        {
            if (saveOptions != null)
                _document.Save(stream, saveOptions);
            else
                _document.Save(stream, GetSaveFormat(outputOptions));
        });
    }

    /// <summary>
    /// The null check and reset make a second call do nothing; _context is left as it is.
    /// </summary>
    public override void Dispose()
    {
        if (_document != null)
        {
            _document.Dispose();
            _document = null;
        }
    }

    /// <summary>
    /// Loading collapses template and macro variants: Xlsx through Xlam all read as Xlsx, Xlt as
    /// Xls, Ots as Ods. Formats without a case map to Unknown.
    /// </summary>
    private static SpreadsheetFileType GetFileType(InputOptions inputOptions)
    {
        switch (inputOptions.Format)
        {
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xlsm:
            case DocumentFormat.Xltx:
            case DocumentFormat.Xltm:
            case DocumentFormat.Xlam:
                return SpreadsheetFileType.Xlsx;
            case DocumentFormat.Xlsb:
                return SpreadsheetFileType.Xlsb;
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:
                return SpreadsheetFileType.Xls;
            case DocumentFormat.Xml:
                return SpreadsheetFileType.XmlSpreadsheet2003;
            case DocumentFormat.Csv:
                return SpreadsheetFileType.Csv;
            case DocumentFormat.Tsv:
                return SpreadsheetFileType.Tsv;
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
                return SpreadsheetFileType.Ods;
            default:
                return SpreadsheetFileType.Unknown;
        }
    }

    /// <summary>
    /// Unlike loading, saving keeps Xlsm, Xltx, Xltm and Xlam distinct, but Xlt still saves as Xls
    /// and Ots as Ods. Unlisted formats map to Unknown.
    /// </summary>
    private static SpreadsheetSaveFormat GetSaveFormat(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Xlsx:
                return SpreadsheetSaveFormat.Xlsx;
            case DocumentFormat.Xlsm:
                return SpreadsheetSaveFormat.Xlsm;
            case DocumentFormat.Xltx:
                return SpreadsheetSaveFormat.Xltx;
            case DocumentFormat.Xltm:
                return SpreadsheetSaveFormat.Xltm;
            case DocumentFormat.Xlam:
                return SpreadsheetSaveFormat.Xlam;
            case DocumentFormat.Xlsb:
                return SpreadsheetSaveFormat.Xlsb;
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:
                return SpreadsheetSaveFormat.Xls;
            case DocumentFormat.Xml:
                return SpreadsheetSaveFormat.XmlSpreadsheet2003;
            case DocumentFormat.Csv:
                return SpreadsheetSaveFormat.Csv;
            case DocumentFormat.Tsv:
                return SpreadsheetSaveFormat.Tsv;
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
                return SpreadsheetSaveFormat.Ods;
            case DocumentFormat.Pdf:
                return SpreadsheetSaveFormat.Pdf;
            case DocumentFormat.Xps:
                return SpreadsheetSaveFormat.Xps;
            case DocumentFormat.Html:
                return SpreadsheetSaveFormat.Html;
            case DocumentFormat.Mht:
                return SpreadsheetSaveFormat.Mht;
            case DocumentFormat.Tif:
                return SpreadsheetSaveFormat.Tiff;
            case DocumentFormat.Dif:
                return SpreadsheetSaveFormat.Dif;
            default:
                return SpreadsheetSaveFormat.Unknown;
        }
    }

    /// <summary>
    /// The load options carry the file type from GetFileType and the password from the input
    /// options.
    /// </summary>
    private static SpreadsheetLoadOptions GetLoadOptions(InputOptions inputOptions)
    {
        var result = new SpreadsheetLoadOptions(GetFileType(inputOptions));

        result.Password = inputOptions.Password;
        return result;
    }

    /// <summary>
    /// Only Html and Tif get explicit options: Html embeds images as Base64 and exports only the
    /// active sheet, and Tif sets both resolutions from one value. Every other format gets null.
    /// </summary>
    private static SaveOptions GetSaveOptions(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Html:
                return new HtmlSaveOptions
                {
                    ExportImagesAsBase64 = true,
                    ExportActiveWorksheetOnly = true
                };
            case DocumentFormat.Tif:
                // Falls back to a default ImageOutputOptions when the caller's options are not of
                // that type, so Resolution is always read from some object.
                var imageOutputOptions = outputOptions as ImageOutputOptions ?? new ImageOutputOptions();
                return new ImageSaveOptions
                {
                    ImageOrPrintOptions =
                    {
                        HorizontalResolution = (int)imageOutputOptions.Resolution,
                        VerticalResolution = (int)imageOutputOptions.Resolution
                    }
                };
            default:
                return null;
        }
    }
}
