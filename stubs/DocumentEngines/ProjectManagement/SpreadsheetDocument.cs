// Stand-in for the commercial project management engine (SpreadsheetDocument with its load and
// save options, ProjectManagementEngine.Saving.SaveFileFormat), called by SpreadsheetConverter.cs
// and its partial pieces. A project is read as the text of its MPX records (MPP/MPT are binary and
// cannot be read by the stand-in) and saved through the stand-ins' page model.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProjectManagementEngine.Saving;
using StandIns;

public class SpreadsheetDocument
{
    private readonly List<Page> _pages;

    public SpreadsheetDocument(string path, SpreadsheetLoadOptions loadOptions)
    {
        using (var stream = File.OpenRead(path))
            _pages = Read(stream);
    }

    public SpreadsheetDocument(Stream stream, SpreadsheetLoadOptions loadOptions)
    {
        _pages = Read(stream);
    }

    public int GetPageCount() => _pages.Count;

    public void Save(string path, SpreadsheetSaveOptions saveOptions)
    {
        using (var stream = File.Create(path))
            Save(stream, saveOptions);
    }

    /// <summary>
    /// Saves the pages listed in the options (numbered from 1), or all pages.
    /// </summary>
    public void Save(Stream stream, SpreadsheetSaveOptions saveOptions)
    {
        var pages = saveOptions.Pages.Count == 0 ? _pages : saveOptions.Pages.Where(n => n >= 1 && n <= _pages.Count).Select(n => _pages[n - 1]).ToList();
        var image = saveOptions as ImageSaveOptions2;
        Writer.Write(pages, image != null ? FormatOf(image.Format) : "html", stream, image?.HorizontalResolution ?? 96);
    }

    public void Save(string path, SaveFileFormat saveFormat)
    {
        using (var stream = File.Create(path))
            Save(stream, saveFormat);
    }

    public void Save(Stream stream, SaveFileFormat saveFormat)
    {
        if (saveFormat == SaveFileFormat.Mpx)
            Writer.WriteText(stream, string.Join("\r\n", _pages.SelectMany(p => p.Lines)));
        else
            Writer.Write(_pages, FormatOf(saveFormat), stream);
    }

    private static string FormatOf(SaveFileFormat format) => format == SaveFileFormat.Tiff ? "tif" : format == SaveFileFormat.Jpeg ? "jpg" : format.ToString().ToLowerInvariant();

    private static List<Page> Read(Stream stream)
    {
        // An MPX file is text; a binary project file is not.
        var data = Reader.ToSeekable(stream);
        var head = new byte[3];
        data.Read(head, 0, 3);
        data.Position = 0;
        if (head[0] != 'M' || head[1] != 'P' || head[2] != 'X')
            throw new System.NotSupportedException("The project management engine stand-in reads only MPX files.");
        return Reader.Read(data, "mpx");
    }
}

public class SpreadsheetLoadOptions
{
    public string Password { get; set; }
}

public abstract class SpreadsheetSaveOptions
{
    public List<int> Pages { get; } = new List<int>();
}

public class HtmlSaveOptions : SpreadsheetSaveOptions
{
}

public class ImageSaveOptions2 : SpreadsheetSaveOptions
{
    public ImageSaveOptions2(SaveFileFormat format) => Format = format;

    internal SaveFileFormat Format { get; }

    public float HorizontalResolution { get; set; } = 96;

    public float VerticalResolution { get; set; } = 96;
}

namespace ProjectManagementEngine.Saving
{
    public enum SaveFileFormat { Svg, Bmp, Png, Jpeg, Tiff, Xaml, Html, Txt, Xps, Mpp, Mpx, Csv, Xls, Xlsx, Pdf }
}
