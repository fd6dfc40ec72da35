// Stand-in for the commercial spreadsheet engine (Workbook, Worksheet, page setup, page image
// renderer, load and save options), called by SpreadsheetConverter2.cs. A worksheet is its rows of
// tab-separated cell texts, loaded and saved through the stand-ins' page model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIns;

public class Workbook : IDisposable
{
    public Workbook(string path, LoadOptions2 loadOptions)
    {
        using (var stream = File.OpenRead(path))
            Load(stream, loadOptions);
    }

    public Workbook(Stream stream, LoadOptions2 loadOptions)
    {
        Load(stream, loadOptions);
    }

    public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

    public void Save(string path, SaveOptions3 saveOptions)
    {
        using (var stream = File.Create(path))
            Save(stream, saveOptions);
    }

    public void Save(Stream stream, SaveOptions3 saveOptions)
    {
        switch (saveOptions)
        {
            case HtmlSaveOptions4 html:
                Writer.Write(Pages(html.ExportActiveWorksheetOnly ? new[] { Worksheets.Active } : Worksheets.ToArray()), "html", stream);
                break;
            case ImageSaveOptions3 image:
                var options = image.ImageOrPrintOptions;
                var format = options.SaveFormat == SaveFormat2.Svg ? "svg" : options.ImageType == ImageKind.Unknown ? "tif" : options.ImageType.ToString().ToLowerInvariant();
                Writer.Write(Pages(Worksheets.ToArray()), format == "tiff" ? "tif" : format, stream, options.HorizontalResolution);
                break;
            default:
                throw new NotSupportedException("The spreadsheet engine stand-in knows no such save options.");
        }
    }

    public void Save(string path, SaveFormat2 saveFormat)
    {
        using (var stream = File.Create(path))
            Save(stream, saveFormat);
    }

    /// <summary>
    /// Text formats hold the active worksheet; the others hold every worksheet.
    /// </summary>
    public void Save(Stream stream, SaveFormat2 saveFormat)
    {
        var format = saveFormat == SaveFormat2.Tiff ? "tif" : saveFormat == SaveFormat2.Mhtml ? "mht" : saveFormat.ToString().ToLowerInvariant();
        if (format == "csv" || format == "tsv")
            Writer.Write(new List<Page> { Worksheets.Active.AsPage() }, format, stream);
        else if (format.StartsWith("xl") || format == "ods")
            Writer.Write(Worksheets.Select(w => w.AsPage()).ToList(), format, stream);
        else
            Writer.Write(Pages(Worksheets.ToArray()), format, stream);
    }

    public void Dispose()
    {
    }

    internal static List<Page> Pages(IEnumerable<Worksheet> worksheets) => worksheets.SelectMany(w => w.RenderPages()).ToList();

    private void Load(Stream stream, LoadOptions2 loadOptions)
    {
        // Biff, XlsbBinaryBasedOnOpenXml and Unknown all fall through to xls in this stub, whereas
        // the engine reads a binary Open XML workbook as its own format.
        var format = loadOptions.Format == InputFormatKind.Csv ? "csv" : loadOptions.Format == InputFormatKind.TabSeperated ? "tsv" : loadOptions.Format == InputFormatKind.OdfSpreadsheet ? "ods" : loadOptions.Format == InputFormatKind.XlsxXml ? "xlsx" : "xls";
        var parts = Reader.ReadParts(stream, format);
        for (var i = 0; i < parts.Count; i++)
            Worksheets.Add(new Worksheet("Sheet" + (i + 1), parts[i]));
    }
}

public class WorksheetCollection : IEnumerable<Worksheet>
{
    private readonly List<Worksheet> _worksheets = new List<Worksheet>();

    public int Count => _worksheets.Count;

    public int ActiveSheetIndex { get; set; }

    public Worksheet this[int index] => _worksheets[index];

    internal Worksheet Active => _worksheets[Math.Min(ActiveSheetIndex, _worksheets.Count - 1)];

    public void RemoveAt(int index)
    {
        _worksheets.RemoveAt(index);
        if (ActiveSheetIndex >= _worksheets.Count)
            ActiveSheetIndex = Math.Max(0, _worksheets.Count - 1);
    }

    internal void Add(Worksheet worksheet) => _worksheets.Add(worksheet);

    public IEnumerator<Worksheet> GetEnumerator() => _worksheets.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Worksheet : IDisposable
{
    internal Worksheet(string name, List<string> rows)
    {
        Name = name;
        Rows = rows;
    }

    public string Name { get; }

    internal List<string> Rows { get; }

    public bool IsVisible { get; set; } = true;

    public WorksheetPageSetup PageSetup { get; } = new WorksheetPageSetup();

    internal Page AsPage()
    {
        var page = new Page();
        page.Lines.AddRange(Rows);
        return page;
    }

    /// <summary>
    /// The rows on pages, with the page setup's headers above and footers below them.
    /// </summary>
    internal List<Page> RenderPages()
    {
        var header = string.Join("    ", PageSetup.Headers.Where(h => !string.IsNullOrEmpty(h)));
        var footer = string.Join("    ", PageSetup.Footers.Where(f => !string.IsNullOrEmpty(f)));
        var lines = new List<string>();
        if (header.Length > 0)
            lines.AddRange(new[] { header, string.Empty });
        lines.AddRange(Rows);
        if (footer.Length > 0)
            lines.AddRange(new[] { string.Empty, footer });
        return Page.Paginate(lines);
    }

    public void Dispose()
    {
    }
}

public class WorksheetPageSetup
{
    internal readonly string[] Headers = new string[3], Footers = new string[3];

    /// <summary>
    /// The stub stores these fit, heading, gridline, colour, centring, title and print-area
    /// settings but never reads them, so only headers and footers change its pages, while the
    /// engine applies them when it pages a worksheet.
    /// </summary>
    public int FitToPagesWide { get; set; }
    public int FitToPagesTall { get; set; }
    public bool PrintHeadings { get; set; }
    public bool PrintGridlines { get; set; }
    public bool BlackAndWhite { get; set; }
    public bool CenterHorizontally { get; set; }
    public bool CenterVertically { get; set; }
    public string PrintTitleColumns { get; set; }
    public string PrintTitleRows { get; set; }
    public string PrintArea { get; set; }

    /// <summary>
    /// Section 0, 1 or 2 is the left, center or right part.
    /// </summary>
    public void SetHeader(int section, string text) => Headers[section] = text;

    public void SetFooter(int section, string text) => Footers[section] = text;
}

public class PageImageRenderer
{
    private readonly List<Page> _pages;
    private readonly ImageOrPrintOptions _options;

    public PageImageRenderer(Worksheet worksheet, ImageOrPrintOptions options)
    {
        _pages = worksheet.RenderPages();
        _options = options;
    }

    public int PageCount => _pages.Count;

    public void ToImage(int pageIndex, string path)
    {
        using (var stream = File.Create(path))
            ToImage(pageIndex, stream);
    }

    public void ToImage(int pageIndex, Stream stream)
    {
        Writer.Write(new[] { _pages[pageIndex] }, _options.SaveFormat == SaveFormat2.Svg ? "svg" : _options.ImageType.ToString().ToLowerInvariant(), stream, _options.HorizontalResolution);
    }
}

public enum InputFormatKind { XlsxXml, XlsbBinaryBasedOnOpenXml, Biff, Csv, TabSeperated, OdfSpreadsheet, Unknown }

public enum SaveFormat2 { Xlsx, Xlsm, Xltx, Xltm, Xlam, Xlsb, Xls, Csv, Tsv, Ods, Pdf, Xps, Html, Mhtml, Tiff, Svg, Dif, Unknown }

public enum ImageKind { Tiff, Jpeg, Png, Gif, Bmp, Emf, Wmf, Unknown }

public class LoadOptions2
{
    public LoadOptions2(InputFormatKind format) => Format = format;

    internal InputFormatKind Format { get; }

    /// <summary>
    /// The stub never reads the password, so a protected workbook cannot be opened as it can with
    /// the engine.
    /// </summary>
    public string Password { get; set; }
}

public abstract class SaveOptions3
{
}

public class HtmlSaveOptions4 : SaveOptions3
{
    /// <summary>
    /// Of these, the stub reads only ExportActiveWorksheetOnly, and InitStream and CloseStream are
    /// never called, while the engine uses these settings and the stream provider when it writes
    /// HTML resources.
    /// </summary>
    public bool ExportImagesAsBase64 { get; set; }
    public bool ExportWorksheetCSSSeparately { get; set; }
    public bool ExportActiveWorksheetOnly { get; set; }
    public IStreamProvider StreamProvider { get; set; }
}

public class ImageSaveOptions3 : SaveOptions3
{
    public ImageOrPrintOptions ImageOrPrintOptions { get; } = new ImageOrPrintOptions();
}

public class ImageOrPrintOptions
{
    public ImageKind ImageType { get; set; } = ImageKind.Png;
    public int HorizontalResolution { get; set; } = 96;
    /// <summary>
    /// The stub never reads VerticalResolution and renders at HorizontalResolution on both axes,
    /// whereas the engine uses each for its own axis.
    /// </summary>
    public int VerticalResolution { get; set; } = 96;
    public SaveFormat2 SaveFormat { get; set; } = SaveFormat2.Unknown;
}

public interface IStreamProvider
{
    void InitStream(StreamProviderOptions options);

    void CloseStream(StreamProviderOptions options);
}

public class StreamProviderOptions
{
    public string DefaultPath { get; set; }
    public Stream Stream { get; set; }
    public string CustomPath { get; set; }
}
