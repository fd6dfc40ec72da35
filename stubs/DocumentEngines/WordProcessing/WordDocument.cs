// Stand-in for the commercial word processing engine (WordDocument and its node tree, load and
// save options, HtmlDocumentBuilder, the WordProcessingEngine.LoadFormat/SaveFormat enums), called
// by WordProcessingConverter.cs. A document is its paragraphs of text in one section, loaded and
// saved through the stand-ins' page model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StandIns;
using WPE = WordProcessingEngine;

/// <summary>
/// Holds a document as sections of plain-text paragraphs. Loading reads the file through Reader
/// into a single section. Saving paginates all paragraph text with Page.Paginate, then hands the
/// pages to HtmlSaveOptions2.Write or Writer.Write. The node tree holds only sections, bodies and
/// paragraphs, so lookups of shapes, table rows or cells come back empty.
/// </summary>
public class WordDocument
{
    private readonly List<Section> _sections = new List<Section>();

    public WordDocument(string path, LoadOptions loadOptions)
    {
        using (var stream = File.OpenRead(path))
            Load(stream, loadOptions, Path.GetExtension(path).TrimStart('.'));
    }

    public WordDocument(Stream stream, LoadOptions loadOptions)
    {
        Load(stream, loadOptions, null);
    }

    internal WordDocument(IEnumerable<string> paragraphs)
    {
        AddSection(paragraphs);
    }

    public FieldOptions FieldOptions { get; } = new FieldOptions();

    public Section FirstSection => _sections.FirstOrDefault();

    public Section LastSection => _sections.LastOrDefault();

    public bool HasChildNodes => _sections.Count > 0;

    public int PageCount => Math.Max(1, Pages().Count);

    /// <summary>
    /// isDeep is ignored and every descendant is searched, whereas in the engine false limits the
    /// search to direct children.
    /// </summary>
    public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => new NodeCollection(_sections.SelectMany(s => s.Descendants()).Where(n => n.NodeType == nodeType));

    public void Save(string path, SaveOptions saveOptions)
    {
        using (var stream = File.Create(path))
            Save(stream, saveOptions);
    }

    public void Save(Stream stream, SaveOptions saveOptions)
    {
        var pages = Pages();
        var format = Formats.Of(saveOptions.SaveFormat);
        var pageSet = (saveOptions as PageSetSaveOptions)?.PageSet;
        var dpi = (saveOptions as ImageSaveOptions)?.Resolution ?? 96;

        if (saveOptions is HtmlSaveOptions2 html)
            html.Write(pages, stream);
        else if (pageSet != null && pageSet.Index < pages.Count)
            Writer.Write(new[] { pages[pageSet.Index] }, format, stream, dpi);
        else
            Writer.Write(pages, format, stream, dpi);
    }

    public void Save(string path, WPE.SaveFormat saveFormat) => Save(path, SaveOptions.CreateSaveOptions(saveFormat));

    public void Save(Stream stream, WPE.SaveFormat saveFormat) => Save(stream, SaveOptions.CreateSaveOptions(saveFormat));

    internal void RemoveSection(Section section) => _sections.Remove(section);

    internal List<StandIns.Page> Pages() => StandIns.Page.Paginate(_sections.SelectMany(s => s.Body.Paragraphs).Select(p => p.Text));

    private void Load(Stream stream, LoadOptions loadOptions, string extension)
    {
        // LoadOptions.Password is never read, so an encrypted file cannot be opened as the engine
        // would open it.
        var format = loadOptions.LoadFormat == WPE.LoadFormat.Auto ? extension ?? Detect(stream) : Formats.Of(loadOptions.LoadFormat);
        AddSection(Reader.ReadParts(stream, format, loadOptions.Encoding).SelectMany(p => p));
    }

    private void AddSection(IEnumerable<string> paragraphs)
    {
        var section = new Section(this);
        foreach (var text in paragraphs)
            section.Body.Add(new Paragraph(text));
        _sections.Add(section);
    }

    private static string Detect(Stream stream)
    {
        var head = new byte[5];
        var read = stream.Read(head, 0, head.Length);
        stream.Position = 0;
        var start = Encoding.ASCII.GetString(head, 0, read);
        // Only a zip, RTF or markup start is recognised; a binary .doc or any other start falls to
        // plain text, whereas the engine detects the real format.
        return start.StartsWith("PK") ? "docx" : start.StartsWith("{\\rtf") ? "rtf" : start.StartsWith("<") ? "html" : "txt";
    }
}

public enum NodeType
{
    Document,
    Section,
    Body,
    Paragraph,
    Shape,
    TableRow,
    TableCell
}

public abstract class Node
{
    internal CompositeNode ParentNode;

    public abstract NodeType NodeType { get; }

    public Node PreviousSibling
    {
        get
        {
            var index = ParentNode?.Children.IndexOf(this) ?? -1;
            return index > 0 ? ParentNode.Children[index - 1] : null;
        }
    }

    public virtual void Remove() => ParentNode?.Children.Remove(this);
}

public abstract class CompositeNode : Node
{
    internal readonly List<Node> Children = new List<Node>();

    public bool HasChildNodes => Children.Count > 0;

    internal void Add(Node node)
    {
        node.ParentNode = this;
        Children.Add(node);
    }

    internal IEnumerable<Node> Descendants() => Children.SelectMany(c => new[] { c }.Concat((c as CompositeNode)?.Descendants() ?? Enumerable.Empty<Node>()));

    public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => new NodeCollection((isDeep ? Descendants() : Children).Where(n => n.NodeType == nodeType));
}

public class NodeCollection : IEnumerable<Node>
{
    private readonly List<Node> _nodes;

    internal NodeCollection(IEnumerable<Node> nodes) => _nodes = nodes.ToList();

    public int Count => _nodes.Count;

    public IEnumerator<Node> GetEnumerator() => _nodes.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Section : CompositeNode
{
    private readonly WordDocument _document;

    internal Section(WordDocument document)
    {
        _document = document;
        Body = new Body();
        Add(Body);
    }

    public override NodeType NodeType => NodeType.Section;

    public Body Body { get; }

    /// <summary>
    /// Pagination does not read PageSetup, so changing size or margins leaves the pages unchanged,
    /// unlike the engine's layout.
    /// </summary>
    public PageSetup PageSetup { get; } = new PageSetup();


    public override void Remove() => _document.RemoveSection(this);
}

public class Body : CompositeNode
{
    public override NodeType NodeType => NodeType.Body;

    public Paragraph LastParagraph => Children.OfType<Paragraph>().LastOrDefault();

    internal IEnumerable<Paragraph> Paragraphs => Children.OfType<Paragraph>();
}

public class Paragraph : CompositeNode
{
    internal Paragraph(string text) => Text = text;

    internal string Text { get; }

    public override NodeType NodeType => NodeType.Paragraph;

    public string ToString(WPE.SaveFormat saveFormat) => Text;
}

public class Shape : Node
{
    public override NodeType NodeType => NodeType.Shape;

    public double Width { get; set; }
}

public class TableCell : Node
{
    public override NodeType NodeType => NodeType.TableCell;

    public double Width { get; set; }
}

public class TableRow : Node
{
    public override NodeType NodeType => NodeType.TableRow;

    public double LeftIndent { get; set; }

    public PreferredWidth PreferredWidth { get; set; } = PreferredWidth.FromPercent(100);
}

public enum PreferredWidthType
{
    Auto,
    Percent,
    Points
}

public class PreferredWidth
{
    public PreferredWidthType Type { get; private set; }

    public double Value { get; private set; }

    public static PreferredWidth FromPercent(double percent) => new PreferredWidth { Type = PreferredWidthType.Percent, Value = percent };
}

/// <summary>
/// Letter size with one-inch margins, in points.
/// </summary>
public class PageSetup
{
    public double PageWidth { get; set; } = 612;

    public double LeftMargin { get; set; } = 72;

    public double RightMargin { get; set; } = 72;
}

public class FieldOptions
{
    public string FileName { get; set; }
}

public class LoadOptions
{
    public WPE.LoadFormat LoadFormat { get; set; }

    public string Password { get; set; }

    public Encoding Encoding { get; set; }
}

/// <summary>
/// Builds a document from HTML, one paragraph per line of its text.
/// </summary>
public class HtmlDocumentBuilder
{
    public WordDocument Document { get; private set; } = new WordDocument(new string[0]);

    public void InsertHtml(string html)
    {
        Document = new WordDocument(Document.Pages().SelectMany(p => p.Lines).Concat(Reader.HtmlToLines(html)));
    }
}

internal static class Formats
{
    public static string Of(WPE.LoadFormat format) => format == WPE.LoadFormat.Text ? "txt" : format == WPE.LoadFormat.MHtml ? "mht" : format.ToString().ToLowerInvariant();

    public static string Of(WPE.SaveFormat format)
    {
        switch (format)
        {
            case WPE.SaveFormat.Text: return "txt";
            case WPE.SaveFormat.OpenXps: return "oxps";
            case WPE.SaveFormat.MHtml: return "mht";
            case WPE.SaveFormat.Tiff: return "tif";
            case WPE.SaveFormat.Jpeg: return "jpg";
            default: return format.ToString().ToLowerInvariant();
        }
    }
}

namespace WordProcessingEngine
{
    public enum LoadFormat { Auto, Docx, Docm, Dotx, Dotm, Doc, Dot, Rtf, Text, Odt, Ott, Html, MHtml }

    /// <summary>
    /// Doc, Dot and Ps have no case in Writer.Write, so saving to them throws
    /// NotSupportedException, whereas the engine writes them.
    /// </summary>
    public enum SaveFormat { Auto, Docx, Docm, Dotx, Dotm, Doc, Dot, Rtf, Text, Odt, Ott, Pdf, Xps, OpenXps, ePub, Html, MHtml, Tiff, Ps, Svg, Emf, Jpeg, Png, Gif, Bmp }
}
