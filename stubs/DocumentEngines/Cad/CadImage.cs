// Stand-in for the commercial CAD engine (CadImage and its kinds, DxfExporter, PdfExporter, render
// settings), called by CadDocumentConverter.cs. Reads the LINE, LWPOLYLINE, CIRCLE and TEXT
// entities of a DXF file and the facets of an ASCII STL file (seen from above) as line drawings and
// texts; DWG is binary and cannot be read by the stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using StandIns;

public class CadImage : IDisposable
{
    internal readonly List<double[]> Segments = new List<double[]>();
    internal readonly List<string> Texts = new List<string>();

    public CadPainter Painter { get; } = new CadPainter();

    public int DefaultLayoutIndex => 0;

    public double AbsWidth => Math.Max(1, Segments.Count == 0 ? 1 : Segments.Max(s => Math.Max(s[0], s[2])) - Segments.Min(s => Math.Min(s[0], s[2])));

    public double AbsHeight => Math.Max(1, Segments.Count == 0 ? 1 : Segments.Max(s => Math.Max(s[1], s[3])) - Segments.Min(s => Math.Min(s[1], s[3])));

    public void LoadFromFile(string path)
    {
        using (var stream = File.OpenRead(path))
            LoadFromStream(stream);
    }

    /// <summary>
    /// Only LINE, LWPOLYLINE, CIRCLE, TEXT and MTEXT entities are kept, and texts lose their
    /// position; other entity kinds, such as arcs, blocks and dimensions, are dropped here, whereas
    /// the engine draws them.
    /// </summary>
    public virtual void LoadFromStream(Stream stream)
    {
        using (var reader = new StreamReader(stream))
        {
            var pairs = new List<KeyValuePair<int, string>>();
            string code;
            while ((code = reader.ReadLine()) != null)
                pairs.Add(new KeyValuePair<int, string>(int.Parse(code.Trim(), CultureInfo.InvariantCulture), (reader.ReadLine() ?? string.Empty).Trim()));

            // Each entity starts at a group code 0 and runs to the next one.
            for (var i = 0; i < pairs.Count; i++)
            {
                if (pairs[i].Key != 0)
                    continue;
                var end = pairs.FindIndex(i + 1, p => p.Key == 0);
                AddEntity(pairs[i].Value, pairs.Skip(i + 1).Take((end < 0 ? pairs.Count : end) - i - 1).ToList());
            }
        }
    }

    public void SetCurrentLayout(int layoutIndex)
    {
    }

    /// <summary>
    /// Draws the drawing fitted into the rectangle (in pixels), keeping its proportions.
    /// </summary>
    public void SaveToStream(Stream stream, ImageFormat format, CadRectangle rectangle)
    {
        var page = ToPage(rectangle.Width, rectangle.Height);
        var settings = Painter.Settings;
        using (var bitmap = Raster.Render(page, 72, Color.FromArgb(settings.BackgroundColor), Color.FromArgb(settings.DefaultColor)))
        {
            if (format.Guid == ImageFormat.Tiff.Guid)
                Raster.SaveTiff(new[] { bitmap }, stream);
            else
                bitmap.Save(stream, format);
        }
    }

    /// <summary>
    /// A page of the given size with the drawing fitted in (y pointing down) and the texts listed.
    /// </summary>
    internal StandIns.Page ToPage(double width, double height)
    {
        var page = new StandIns.Page { Width = width, Height = height };
        page.Lines.AddRange(Texts);
        if (Segments.Count == 0)
            return page;

        double minX = Segments.Min(s => Math.Min(s[0], s[2])), maxY = Segments.Max(s => Math.Max(s[1], s[3]));
        var scale = Math.Min((width - 2 * StandIns.Page.Margin) / AbsWidth, (height - 2 * StandIns.Page.Margin) / AbsHeight);
        foreach (var s in Segments)
            page.Segments.Add(new[]
            {
                StandIns.Page.Margin + (s[0] - minX) * scale, StandIns.Page.Margin + (maxY - s[1]) * scale,
                StandIns.Page.Margin + (s[2] - minX) * scale, StandIns.Page.Margin + (maxY - s[3]) * scale
            });
        return page;
    }

    private void AddEntity(string type, List<KeyValuePair<int, string>> codes)
    {
        double Value(int code, int occurrence = 0) => codes.Where(c => c.Key == code).Skip(occurrence).Select(c => double.Parse(c.Value, CultureInfo.InvariantCulture)).FirstOrDefault();

        switch (type)
        {
            case "LINE":
                Segments.Add(new[] { Value(10), Value(20), Value(11), Value(21) });
                break;
            case "LWPOLYLINE":
                var count = codes.Count(c => c.Key == 10);
                var closed = ((int)Value(70) & 1) != 0;
                for (var i = 0; i < count - 1 + (closed ? 1 : 0); i++)
                    Segments.Add(new[] { Value(10, i), Value(20, i), Value(10, (i + 1) % count), Value(20, (i + 1) % count) });
                break;
            case "CIRCLE":
                for (var i = 0; i < 36; i++)
                {
                    double a1 = i * Math.PI / 18, a2 = (i + 1) * Math.PI / 18;
                    Segments.Add(new[] { Value(10) + Value(40) * Math.Cos(a1), Value(20) + Value(40) * Math.Sin(a1), Value(10) + Value(40) * Math.Cos(a2), Value(20) + Value(40) * Math.Sin(a2) });
                }
                break;
            case "TEXT":
            case "MTEXT":
                Texts.Add(codes.FirstOrDefault(c => c.Key == 1).Value);
                break;
        }
    }

    public void Dispose()
    {
    }
}

public class DwgCadImage : CadImage
{
    /// <summary>
    /// Always throws here, whereas the engine's DwgCadImage loads DWG drawings.
    /// </summary>
    public override void LoadFromStream(Stream stream) => throw new NotSupportedException("The CAD engine stand-in cannot read the binary DWG format.");
}

/// <summary>
/// An ASCII STL model; its facets' edges are drawn as seen from above.
/// </summary>
public class StlCadImage : CadImage
{
    public override void LoadFromStream(Stream stream)
    {
        var text = new StreamReader(stream).ReadToEnd();
        if (!text.TrimStart().StartsWith("solid"))
            throw new NotSupportedException("The CAD engine stand-in reads only ASCII STL files.");

        var vertices = text.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("vertex"))
            .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
        for (var i = 0; i + 2 < vertices.Count; i += 3)
            for (var j = 0; j < 3; j++)
                Segments.Add(new[] { vertices[i + j][0], vertices[i + j][1], vertices[i + (j + 1) % 3][0], vertices[i + (j + 1) % 3][1] });
    }
}

public class GenericCadImage : CadImage
{
}

public class CadPainter
{
    public CadRenderSettings Settings { get; } = new CadRenderSettings();
}

public class CadRenderSettings
{
    public int BackgroundColor { get; set; } = Color.White.ToArgb();
    public int DefaultColor { get; set; } = Color.Black.ToArgb();
    public DrawMode DrawMode { get; set; }
    public BorderType BorderType { get; set; }
    public TtfSmoothing TTFSmoothing { get; set; }
    public LayoutsExportMode LayoutsExportMode { get; set; }
    public double XScale { get; set; } = 1;
}

public enum DrawMode { Normal, UserColor }

public enum BorderType { None, Ratio, Global }

public enum TtfSmoothing { None, Enabled }

public enum LayoutsExportMode { All, CurrentLayout }

public class CadRectangle
{
    public CadRectangle(double left, double top, double right, double bottom)
    {
        Width = right - left;
        Height = bottom - top;
    }

    internal double Width { get; }

    internal double Height { get; }
}

public class DxfExporter : IDisposable
{
    private readonly CadImage _image;

    public DxfExporter(CadImage image) => _image = image;

    /// <summary>
    /// Writes the drawing with its proportions on a 1000-unit wide sheet.
    /// </summary>
    public void SaveToStream(Stream stream) => Writer.Write(new[] { _image.ToPage(1000, 1000 * _image.AbsHeight / _image.AbsWidth) }, "dxf", stream);

    public void Dispose()
    {
    }
}

public class PdfExporter : IDisposable
{
    private readonly CadImage _image;

    public PdfExporter(CadImage image) => _image = image;

    public CadRenderSettings Settings { get; } = new CadRenderSettings();

    /// <summary>
    /// One page with the drawing at XScale points per drawing unit.
    /// </summary>
    public void SaveToStream(Stream stream)
    {
        var margin = 2 * StandIns.Page.Margin;
        Writer.Write(new[] { _image.ToPage(_image.AbsWidth * Settings.XScale + margin, _image.AbsHeight * Settings.XScale + margin) }, "pdf", stream);
    }

    public void Dispose()
    {
    }
}
