/*
 * Converts spreadsheet documents: Load opens the input into a Workbook kept in a field, and Save2
 * later trims its sheets to the requested range and writes it in the target format. Save2 relies
 * on Load having run first, since it reads both the workbook and the conversion context that Load
 * stores. Native spreadsheet targets are written in one pass, CSV, TSV, DIF and HTML are written
 * once per kept sheet by switching the active sheet, and JPG, PNG, GIF, BMP and SVG are written
 * once per rendered page. PDF, XPS, MHT and TIFF get the render options applied to every sheet and
 * a single save.
 */
using GleamTech.IO;
using GleamTech.DocumentUltimate;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// CanLoad and CanSave must stay in step with GetLoadFormat, GetSaveFormat and the switches in
/// Save2. A format accepted here but not mapped there falls back to Auto on load or Unknown on
/// save.
/// </summary>
[Engine(DocumentEngine.Spreadsheet)]
internal class SpreadsheetDocumentConverter : ConversionEngine
{
    /// <summary>
    /// Set by Load and released by Dispose. Save2 removes sheets from it in place, so a second
    /// Save2 on the same instance sees only the sheets the first one kept.
    /// </summary>
    private Workbook _workbook;
    /// <summary>
    /// Created in Load with the input side only; Save2 fills in the output side before handing it
    /// to Save3 or SavePages.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// DIF, HTML, MHT, PDF, XPS and the image formats appear only in CanSave, so they are
    /// output-only for this engine.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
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
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:
                return true;

            default: return false;
        }
    }

    public override bool CanSave(DocumentFormat format)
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

            default: return false;
        }
    }

    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext { InputContext = inputContext };

        // Both callbacks build the workbook with the same load options; whichever of the two the
        // inherited Load invokes stores the result in _workbook.
        Load(_conversionContext, path => _workbook = new Workbook(path, GetLoadOptions(inputContext)), stream => _workbook = new Workbook(stream, GetLoadOptions(inputContext)));
    }

    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;

        // Falls back to default options for the input format when the caller passed none or
        // another option type, so OutputSheetRange and the Render settings can be read below.
        var options = _conversionContext.InputContext.Options as SpreadsheetInputOptions ?? new SpreadsheetInputOptions(_conversionContext.InputContext.Format);

        // Holds zero-based indexes of the sheets to keep. Enumerate yields one-based sheet
        // numbers, hence i - 1: a range of 1-2 on a three-sheet workbook keeps indexes 0 and 1.
        // Because it is a set, a sheet picked by the range and also by "active" or "visible" is
        // kept once.
        var keepIdxs = new HashSet<int>();

        //Keep pages in the input range only
        foreach (var i in options.OutputSheetRange.Enumerate(_workbook.Worksheets.Count))
            keepIdxs.Add(i - 1);

        //Keep active page
        if (options.OutputSheetRange.Contains("active"))
            keepIdxs.Add(_workbook.Worksheets.ActiveSheetIndex);

        //Keep visible pages
        if (options.OutputSheetRange.Contains("visible"))
            for (var i = 0; i < _workbook.Worksheets.Count; i++)
                if (_workbook.Worksheets[i].IsVisible)
                    keepIdxs.Add(i);

        //Remove pages in the file whose indexes are not in the keep indexes
        for (var i = _workbook.Worksheets.Count - 1; i >= 0; i--)
        {
            // The loop runs from the last sheet down, so RemoveAt does not shift the indexes of
            // sheets still to be checked. The sheet is fetched before removal so it can still be
            // disposed after it leaves the collection.
            var count = _workbook.Worksheets[i];

            if (!keepIdxs.Contains(i))
            {
                _workbook.Worksheets.RemoveAt(i);
                count.Dispose();
            }
        }

        // Null for the native spreadsheet formats and for CSV, TSV, DIF, PDF, XPS and MHT;
        // SaveWorkbook then falls back to the format from GetSaveFormat.
        var saveOptions = GetSaveOptions(outputContext);

        // Native spreadsheet targets skip all page-setup work and are saved straight away as one
        // file; every other savable format breaks out and continues below.
        switch (outputContext.Format)
        {
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            case DocumentFormat.Csv:
            case DocumentFormat.Tsv:
            case DocumentFormat.Dif:
                break;

            default: return Save3(_conversionContext, path => SaveWorkbook(path, saveOptions, outputContext), stream => SaveWorkbook(stream, saveOptions, outputContext));
        }

        // These targets are written one file per kept sheet: output page n makes sheet n-1 active
        // before saving, so what gets written rests on the active sheet, which for HTML matches
        // ExportActiveWorksheetOnly set in GetSaveOptions.
        if (outputContext.Format == DocumentFormat.Csv || outputContext.Format == DocumentFormat.Tsv || outputContext.Format == DocumentFormat.Dif || outputContext.Format == DocumentFormat.Html)
        {
            return SavePages(_conversionContext, new PageRange("all"), _workbook.Worksheets.Count, (pageNumber, path) =>
            {
                _workbook.Worksheets.ActiveSheetIndex = pageNumber - 1;

                SaveWorkbook(path, saveOptions, outputContext);
            }, (pageNumber, stream) =>
            {
                _workbook.Worksheets.ActiveSheetIndex = pageNumber - 1;

                SaveWorkbook(stream, saveOptions, outputContext);
            });
        }

        // Reached only for PDF, XPS, MHT, TIFF, SVG and the raster formats. Every kept sheet is
        // made visible, so a hidden sheet chosen by the range is still rendered, and its page
        // setup is overwritten with the render options.
        foreach (var worksheet in _workbook.Worksheets)
        {
            worksheet.IsVisible = true;

            worksheet.PageSetup.FitToPagesWide = options.RenderColumnsFitToPages;
            worksheet.PageSetup.FitToPagesTall = options.RenderRowsFitToPages;

            worksheet.PageSetup.PrintHeadings = options.RenderHeadings;
            worksheet.PageSetup.PrintGridlines = options.RenderGridlines;

            worksheet.PageSetup.PrintTitleColumns = options.RenderTitleColumns;
            worksheet.PageSetup.PrintTitleRows = options.RenderTitleRows;

            worksheet.PageSetup.PrintArea = options.RenderArea;
            worksheet.PageSetup.BlackAndWhite = options.RenderBlackAndWhite;
            worksheet.PageSetup.CenterHorizontally = options.RenderCenterHorizontally;
            worksheet.PageSetup.CenterVertically = options.RenderCenterVertically;

            // Indexes 0, 1 and 2 are the left, center and right sections, matching the option
            // passed to each.
            worksheet.PageSetup.SetHeader(0, options.RenderLeftHeader);
            worksheet.PageSetup.SetHeader(1, options.RenderCenterHeader);
            worksheet.PageSetup.SetHeader(2, options.RenderRightHeader);

            worksheet.PageSetup.SetFooter(0, options.RenderLeftFooter);
            worksheet.PageSetup.SetFooter(1, options.RenderCenterFooter);
            worksheet.PageSetup.SetFooter(2, options.RenderRightFooter);
        }

        // SVG also gets ImageSaveOptions from GetSaveOptions, so JPG, PNG, GIF, BMP and SVG take
        // the per-page path below; TIFF is excluded and goes to the single save at the end.
        var imageSaveOptions = saveOptions as ImageSaveOptions;

        if (imageSaveOptions != null && outputContext.Format != DocumentFormat.Tif)
        {
            // Flattens every sheet's rendered pages into one list of renderer and zero-based page
            // index pairs, in sheet order. Sheets rendering 2 and 3 pages give five entries, and
            // output page 4 maps to entry 3, the second sheet's page index 1.
            var multiPageList = new List<Tuple<PageRenderer, int>>();

            foreach (var worksheet in _workbook.Worksheets)
            {
                var multiPageRender = new PageRenderer(worksheet, imageSaveOptions.ImageOrPrintOptions);

                for (var i = 0; i < multiPageRender.PageCount; i++)
                    multiPageList.Add(new Tuple<PageRenderer, int>(multiPageRender, i));
            }

            // pageNumber is one-based, hence the minus one before indexing the list.
            return SavePages(_conversionContext, new PageRange("all"), multiPageList.Count, (pageNumber, path) =>
            {
                var index = pageNumber - 1;

                var tuple = multiPageList[index];

                var render = tuple.Item1;
                var pageIndex = tuple.Item2;

                render.ToImage(pageIndex, path);
            }, (pageNumber, stream) =>
            {
                var index = pageNumber - 1;

                var tuple = multiPageList[index];

                var render = tuple.Item1;
                var pageIndex = tuple.Item2;

                render.ToImage(pageIndex, stream);
            });
        }

        // Covers PDF, XPS, MHT and TIFF, each written as one file with the page setup applied
        // above.
        return Save3(_conversionContext, path => SaveWorkbook(path, saveOptions, outputContext), stream => SaveWorkbook(stream, saveOptions, outputContext));
    }

    /// <summary>
    /// The field is nulled after disposing, so a repeated call does nothing.
    /// </summary>
    public override void Dispose()
    {
        if (_workbook != null)
        {
            _workbook.Dispose();
            _workbook = null;
        }
    }

    /// <summary>
    /// With no SaveOptions for the target, the format value from GetSaveFormat alone decides the
    /// output type.
    /// </summary>
    private void SaveWorkbook(string path, SaveOptions saveOptions, OutputContext outputContext)
    {
        if (saveOptions != null)
            _workbook.Save(path, saveOptions);
        else
            _workbook.Save(path, GetSaveFormat(outputContext));
    }

    /// <summary>
    /// Stream counterpart of the path overload, with the same choice between options and format.
    /// </summary>
    private void SaveWorkbook(Stream stream, SaveOptions saveOptions, OutputContext outputContext)
    {
        if (saveOptions != null)
            _workbook.Save(stream, saveOptions);
        else
            _workbook.Save(stream, GetSaveFormat(outputContext));
    }

    /// <summary>
    /// Templates and add-ins are read as their base format; anything else falls back to Auto.
    /// </summary>
    private static LoadFormat2 GetLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xlsm:
            case DocumentFormat.Xltx:
            case DocumentFormat.Xltm:
            case DocumentFormat.Xlam:             return LoadFormat2.Xlsx;
            case DocumentFormat.Xlsb:             return LoadFormat2.Xlsb;
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:              return LoadFormat2.Xls;
            case DocumentFormat.Csv:              return LoadFormat2.Csv;
            case DocumentFormat.Tsv:              return LoadFormat2.Tsv;
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:              return LoadFormat2.Ods;
            default: return LoadFormat2.Auto;
        }
    }

    private static LoadOptions GetLoadOptions(InputContext inputContext)
    {
        var loadOptions = new LoadOptions(GetLoadFormat(inputContext));

        // Passes the caller's password through so protected input can be opened.
        loadOptions.Password = inputContext.Options.Password;
        return loadOptions;
    }

    /// <summary>
    /// JPG, PNG, GIF and BMP have no case and would yield Unknown; Save2 sends them through the
    /// per-page renderer, so they never reach SaveWorkbook. XLT and OTS are saved as XLS and ODS.
    /// </summary>
    private static SaveFormat GetSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Xlsx:             return SaveFormat.Xlsx;
            case DocumentFormat.Xlsm:             return SaveFormat.Xlsm;
            case DocumentFormat.Xltx:             return SaveFormat.Xltx;
            case DocumentFormat.Xltm:             return SaveFormat.Xltm;
            case DocumentFormat.Xlam:             return SaveFormat.Xlam;
            case DocumentFormat.Xlsb:             return SaveFormat.Xlsb;
            case DocumentFormat.Xls:
            case DocumentFormat.Xlt:              return SaveFormat.Xls;
            case DocumentFormat.Csv:              return SaveFormat.Csv;
            case DocumentFormat.Tsv:              return SaveFormat.Tsv;
            case DocumentFormat.Ods:
            case DocumentFormat.Ots:              return SaveFormat.Ods;
            case DocumentFormat.Pdf:              return SaveFormat.Pdf;
            case DocumentFormat.Xps:              return SaveFormat.Xps;
            case DocumentFormat.Html:             return SaveFormat.Html;
            case DocumentFormat.Mht:              return SaveFormat.Mhtml;
            case DocumentFormat.Tif:              return SaveFormat.Tiff;
            case DocumentFormat.Svg:              return SaveFormat.Svg;
            case DocumentFormat.Dif:              return SaveFormat.Dif;
            default: return SaveFormat.Unknown;
        }
    }

    private static SaveOptions GetSaveOptions(OutputContext outputContext)
    {
        SaveOptions options;

        switch (outputContext.Format)
        {
            case DocumentFormat.Html:
                // ExternalImages false embeds images as Base64; separately written resources go
                // through the stream provider, which places them beside the output file.
                var htmlOutputOptions = outputContext.Options as HtmlOutputOptions ?? new HtmlOutputOptions();
                options = new HtmlSaveOptions2
                {
                    ExportImagesAsBase64 = !htmlOutputOptions.ExternalImages,
                    ExportWorksheetCSSSeparately = htmlOutputOptions.ExternalCss,
                    ExportActiveWorksheetOnly = true,
                    StreamProvider = new OutputStreamProvider(outputContext)
                };
                break;

            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                var imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // Resolution is truncated to an int, so 96.7 becomes 96, and is used for both
                // axes.
                options = new ImageSaveOptions()
                {
                    ImageOrPrintOptions =
                    {
                        ImageFormat = ImageHelper.ToImageFormat(outputContext.Format),
                        HorizontalResolution = (int) imageOutputOptions.Resolution,
                        VerticalResolution = (int) imageOutputOptions.Resolution
                    }
                };

                break;

            case DocumentFormat.Svg:
                // Only the save format is set, so resolution from the caller's image options does
                // not apply to SVG.
                options = new ImageSaveOptions()
                {
                    ImageOrPrintOptions =
                    {
                        SaveFormat = SaveFormat.Svg
                    }
                };
                break;

            default: options = null; break;
        }

        return options;
    }

    /// <summary>
    /// Supplies a file stream for each resource the HTML export asks for, created under the folder
    /// of the output file, and reports the renamed relative path back to the export.
    /// </summary>
    private class OutputStreamProvider : IStreamProvider
    {
        private readonly BackSlashPath _baseDir;

        public OutputStreamProvider(OutputContext outputContext)
        {
            // Folder that holds the output file; every resource path is appended to it.
            _baseDir = new BackSlashPath(outputContext.File).Parent();
        }

        public void InitStream(StreamOptions options)
        {
            var relativePath = new ForwardSlashPath(options.DefaultPath);
            // A file name part such as book_sheet_2_5 is rewritten as sheet2-book-5 and given the
            // default path's extension; names without that pattern keep their name part.
            relativePath = ReplaceFileName(relativePath, string.Format("{0}.{1}",
                Regex.Replace(relativePath.FileName, @"(.+)_sheet_(\d+)_(\d+)", "sheet$2-$1-$3"),
                options.DefaultPath.Extension()));

            var fullPath = _baseDir.Append(relativePath);

            // Creates any missing folders on the relative path before the file is created; folders
            // that already exist are left as they are.
            Directory.CreateDirectory(fullPath.Parent());

            options.Stream = File.Create(fullPath);
            // Tells the export the renamed relative path, which differs from DefaultPath whenever
            // the rename applied.
            options.CustomPath = relativePath;
        }

        public void CloseStream(StreamOptions options)
        {
            // The stream is cleared after disposing, so a second close does not dispose it again.
            if (options.Stream != null) options.Stream.Dispose();

            options.Stream = null;
        }

        private ForwardSlashPath ReplaceFileName(ForwardSlashPath path, string newFileName)
        {
            var directory = path.Parent();

            // Only the last segment of the new name is kept, so it cannot add folders; with no
            // parent folder the bare name is returned.
            newFileName = new ForwardSlashPath(newFileName).FileName;

            return directory.ToString().Length > 0
                ? directory.Append(newFileName)
                : new ForwardSlashPath(newFileName);
        }
    }
}
