// Stand-in for the commercial PDF engine's object layer (PdfObject, dictionary entries, name trees,
// file specifications, annotations and actions), called by PortableDocumentEngine.cs for PDF
// portfolios (embedded files). Built on PDFsharp's object model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf.Advanced;
using PS = PdfSharp.Pdf;

public class PdfObject : IDisposable
{
    private readonly PdfDocument _owner;

    internal PdfObject(PdfDocument owner, PS.PdfItem item)
    {
        _owner = owner;
        Item = item is PdfReference reference ? reference.Value : item;
    }

    internal PS.PdfItem Item { get; }

    private PS.PdfDictionary Dictionary => Item as PS.PdfDictionary;

    /// <summary>
    /// Null when this is not a dictionary or has no such key.
    /// </summary>
    public PdfObject FindObj(string key)
    {
        var value = Dictionary?.Elements["/" + key];
        return value == null ? null : new PdfObject(_owner, value);
    }

    public PdfDictEntry Get(string key) => new PdfDictEntry(FindObj(key));

    public string GetAsPDFText()
    {
        switch (Item)
        {
            case PS.PdfString text: return text.Value;
            case PS.PdfName name: return name.Value.TrimStart('/');
            default: return Item?.ToString();
        }
    }

    public double GetNumber()
    {
        switch (Item)
        {
            case PS.PdfInteger integer: return integer.Value;
            case PS.PdfLongInteger longInteger: return longInteger.Value;
            case PS.PdfReal real: return real.Value;
            default: throw new InvalidOperationException("The PDF object is not a number.");
        }
    }

    /// <summary>
    /// The bytes of a string object as they are written in the file.
    /// </summary>
    public byte[] GetBuffer()
    {
        var text = ((PS.PdfString)Item).Value;
        return text.Any(c => c > 255)
            ? new byte[] { 0xFE, 0xFF }.Concat(Encoding.BigEndianUnicode.GetBytes(text)).ToArray()
            : text.Select(c => (byte)c).ToArray();
    }

    internal static string FromBuffer(byte[] bytes)
    {
        return bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF
            ? Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2)
            : new string(bytes.Select(b => (char)b).ToArray());
    }

    public void PutText(string key, string value) => Dictionary.Elements["/" + key] = new PS.PdfString(value, value.Any(c => c > 255) ? PS.PdfStringEncoding.Unicode : PS.PdfStringEncoding.PDFDocEncoding);

    public void PutString(string key, string value) => Dictionary.Elements["/" + key] = new PS.PdfString(value, PS.PdfStringEncoding.RawEncoding);

    public void PutName(string key, string value) => Dictionary.Elements["/" + key] = new PS.PdfName("/" + value);

    public void PutBool(string key, bool value) => Dictionary.Elements["/" + key] = new PS.PdfBoolean(value);

    public void PutNumber(string key, double value) => Dictionary.Elements["/" + key] = value == Math.Floor(value) && Math.Abs(value) < int.MaxValue ? (PS.PdfItem)new PS.PdfInteger((int)value) : new PS.PdfReal(value);

    public PdfObject PutDict(string key)
    {
        var dictionary = new PS.PdfDictionary(_owner.Document);
        Dictionary.Elements["/" + key] = dictionary;
        return new PdfObject(_owner, dictionary);
    }

    /// <summary>
    /// An indirect object is referenced, a direct one is stored in place.
    /// </summary>
    public PdfObject Put(string key, PdfObject value)
    {
        var pdfObject = value.Item as PS.PdfObject;
        Dictionary.Elements["/" + key] = pdfObject?.Reference != null ? (PS.PdfItem)pdfObject.Reference : value.Item;
        return value;
    }

    public void PushBackName(string name) => ((PS.PdfArray)Item).Elements.Add(new PS.PdfName("/" + name));

    public void Dispose()
    {
    }
}

public class PdfDictEntry
{
    private readonly PdfObject _value;

    internal PdfDictEntry(PdfObject value)
    {
        _value = value;
    }

    public PdfObject Value() => _value;
}

public class PdfArrayFactory
{
    public PdfObject CreateArray() => new PdfObject(null, new PS.PdfArray());
}

/// <summary>
/// A name tree of the catalog's /Names dictionary, e.g. EmbeddedFiles; keys are kept sorted.
/// </summary>
public class PdfNameTree
{
    private readonly PdfDocument _document;
    private readonly PS.PdfDictionary _tree;

    private PdfNameTree(PdfDocument document, PS.PdfDictionary tree)
    {
        _document = document;
        _tree = tree;
    }

    public static PdfNameTree Find(PdfDocument document, string name)
    {
        var names = Resolve(document.Document.Internals.Catalog.Elements["/Names"]) as PS.PdfDictionary;
        var tree = Resolve(names?.Elements["/" + name]) as PS.PdfDictionary;
        return tree == null ? null : new PdfNameTree(document, tree);
    }

    public static PdfNameTree Create(PdfDocument document, string name)
    {
        document.Changed();
        var catalog = document.Document.Internals.Catalog;
        var names = Resolve(catalog.Elements["/Names"]) as PS.PdfDictionary;
        if (names == null)
            catalog.Elements["/Names"] = names = new PS.PdfDictionary(document.Document);

        var tree = Resolve(names.Elements["/" + name]) as PS.PdfDictionary;
        if (tree == null)
        {
            tree = new PS.PdfDictionary(document.Document);
            tree.Elements["/Names"] = new PS.PdfArray(document.Document);
            names.Elements["/" + name] = tree;
        }
        return new PdfNameTree(document, tree);
    }

    public bool IsValid() => _tree != null;

    public PdfNameTreeIterator GetIterator() => new PdfNameTreeIterator(_document, Leaves(_tree).ToList());

    public void Put(byte[] key, PdfObject value)
    {
        var entries = Leaves(_tree).Where(e => e.Key != PdfObject.FromBuffer(key)).ToList();
        var item = value.Item is PS.PdfObject pdfObject && pdfObject.Reference != null ? pdfObject.Reference : value.Item;
        entries.Add(new KeyValuePair<string, PS.PdfItem>(PdfObject.FromBuffer(key), item));

        var array = new PS.PdfArray(_document.Document);
        foreach (var entry in entries.OrderBy(e => e.Key, StringComparer.Ordinal))
        {
            array.Elements.Add(new PS.PdfString(entry.Key, entry.Key.Any(c => c > 255) ? PS.PdfStringEncoding.Unicode : PS.PdfStringEncoding.PDFDocEncoding));
            array.Elements.Add(entry.Value);
        }
        _tree.Elements.Remove("/Kids");
        _tree.Elements["/Names"] = array;
    }

    private static IEnumerable<KeyValuePair<string, PS.PdfItem>> Leaves(PS.PdfDictionary node)
    {
        if (Resolve(node.Elements["/Names"]) is PS.PdfArray names)
            for (var i = 0; i + 1 < names.Elements.Count; i += 2)
                yield return new KeyValuePair<string, PS.PdfItem>(((PS.PdfString)Resolve(names.Elements[i])).Value, names.Elements[i + 1]);

        if (Resolve(node.Elements["/Kids"]) is PS.PdfArray kids)
            foreach (var kid in kids.Elements.Select(Resolve).OfType<PS.PdfDictionary>())
                foreach (var leaf in Leaves(kid))
                    yield return leaf;
    }

    internal static PS.PdfItem Resolve(PS.PdfItem item) => item is PdfReference reference ? reference.Value : item;
}

public class PdfNameTreeIterator
{
    private readonly PdfDocument _document;
    private readonly List<KeyValuePair<string, PS.PdfItem>> _entries;
    private int _index;

    internal PdfNameTreeIterator(PdfDocument document, List<KeyValuePair<string, PS.PdfItem>> entries)
    {
        _document = document;
        _entries = entries;
    }

    public bool HasNext() => _index < _entries.Count;

    public PdfObject Key() => new PdfObject(_document, new PS.PdfString(_entries[_index].Key));

    public PdfObject Value() => new PdfObject(_document, _entries[_index].Value);

    public void Next() => _index++;
}

public class PdfFileSpec
{
    private readonly PdfObject _object;

    public PdfFileSpec(PdfObject pdfObject)
    {
        _object = pdfObject;
    }

    /// <summary>
    /// Embeds the file's data under the given path name.
    /// </summary>
    public static PdfFileSpec Create(PdfDocument document, string path, bool embed)
    {
        var spec = document.CreateIndirectDict();
        spec.PutName("Type", "Filespec");
        spec.PutText("F", Path.GetFileName(path));
        spec.PutText("UF", Path.GetFileName(path));
        if (embed)
            spec.PutDict("EF").Put("F", document.CreateIndirectStream(File.ReadAllBytes(path)));
        return new PdfFileSpec(spec);
    }

    public bool IsValid() => _object?.Item is PS.PdfDictionary;

    public string GetFilePath() => (_object.FindObj("UF") ?? _object.FindObj("F"))?.GetAsPDFText();

    public PdfObject GetSDFObj() => _object;

    public void SetDesc(string description)
    {
        if (description != null)
            _object.PutText("Desc", description);
    }

    public PdfStreamData GetFileData()
    {
        var stream = _object.FindObj("EF")?.FindObj("F")?.Item as PS.PdfDictionary;
        return stream?.Stream == null ? null : new PdfStreamData(stream.Stream.UnfilteredValue);
    }
}

public class PdfStreamData : IDisposable
{
    internal PdfStreamData(byte[] data)
    {
        Data = data;
    }

    internal byte[] Data { get; }

    public void Dispose()
    {
    }
}

public class PdfFilterStream : IDisposable
{
    private readonly MemoryStream _stream;

    public PdfFilterStream(PdfStreamData data)
    {
        _stream = new MemoryStream(data.Data);
    }

    public int Read(byte[] buffer) => _stream.Read(buffer, 0, buffer.Length);

    public void Dispose() => _stream.Dispose();
}

public class PdfAnnotation
{
    private readonly PdfObject _object;

    internal PdfAnnotation(PdfObject pdfObject)
    {
        _object = pdfObject;
    }

    public enum Type
    {
        e_Unknown,
        e_Link
    }

    internal PdfObject Object => _object;

    public bool IsValid() => _object?.Item is PS.PdfDictionary;

    /// <summary>
    /// Only the Link subtype is told apart; every other PDF annotation subtype, such as Text or
    /// Widget, and a missing /Subtype all give e_Unknown in this stub.
    /// </summary>
    public new Type GetType() => _object.FindObj("Subtype")?.GetAsPDFText() == "Link" ? Type.e_Link : Type.e_Unknown;
}

public class PdfAnnotationWrapper
{
    private readonly PdfAnnotation _annotation;

    public PdfAnnotationWrapper(PdfAnnotation annotation)
    {
        _annotation = annotation;
    }

    public PdfAction GetAction() => new PdfAction(_annotation.Object.FindObj("A"));
}

public class PdfAction
{
    private readonly PdfObject _object;

    internal PdfAction(PdfObject pdfObject)
    {
        _object = pdfObject;
    }

    public enum Type
    {
        e_Unknown,
        e_URI
    }

    public bool IsValid() => _object?.Item is PS.PdfDictionary;

    /// <summary>
    /// Only URI actions are told apart; GoTo, Launch and any other /S value, or a missing one, give
    /// e_Unknown in this stub.
    /// </summary>
    public new Type GetType() => _object.FindObj("S")?.GetAsPDFText() == "URI" ? Type.e_URI : Type.e_Unknown;

    public PdfObject GetSDFObj() => _object;
}
