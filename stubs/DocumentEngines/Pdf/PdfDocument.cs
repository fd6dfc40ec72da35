// Stand-in for the commercial PDF engine's document (PdfDocument, its pages, page iterator and
// security handler), called by PortableDocumentEngine.cs. Built on PDFsharp (the document,
// encryption) and the stand-ins' page model (text, rendering; read with PdfPig).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf.IO;
using PS = PdfSharp.Pdf;

public class PdfDocument : IDisposable
{
    private readonly string _fileName = string.Empty;
    private byte[] _sourceData;
    private Exception _openError;
    private PS.PdfDocument _document;
    private string _password;
    private List<StandIns.Page> _pages;

    public PdfDocument()
    {
        _document = new PS.PdfDocument();
    }

    public PdfDocument(string path)
        : this(File.ReadAllBytes(path))
    {
        _fileName = path;
    }

    public PdfDocument(Stream stream)
        : this(StandIns.Reader.ToSeekable(stream) is MemoryStream memory ? memory.ToArray() : null)
    {
    }

    private PdfDocument(byte[] data)
    {
        _sourceData = data;
        try
        {
            _document = PdfReader.Open(new MemoryStream(data), PS.IO.PdfDocumentOpenMode.Modify);
        }
        catch (Exception ex)
        {
            // An encrypted document opens only once its password is given.
            _openError = ex;
        }
    }

    internal PS.PdfDocument Document => _document ?? throw new InvalidOperationException("The PDF document could not be opened: " + _openError?.Message, _openError);

    internal PdfSecurityHandler SecurityHandler { get; private set; }

    public bool InitStdSecurityHandler(string password)
    {
        try
        {
            _document = PdfReader.Open(new MemoryStream(_sourceData), password, PS.IO.PdfDocumentOpenMode.Modify);
            _password = password;
            Changed();
            SecurityHandler = new PdfSecurityHandler { UserPassword = password };
            return true;
        }
        catch (PdfReaderException)
        {
            return false;
        }
    }

    public void RemoveSecurity()
    {
        Changed();
        SecurityHandler = null;
        if (Document.SecuritySettings.IsEncrypted || _password != null)
            Document.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
    }

    public PdfSecurityHandler GetSecurityHandler() => SecurityHandler;

    public void SetSecurityHandler(PdfSecurityHandler handler) => SecurityHandler = handler;

    public string GetFileName() => _fileName;

    public PdfObject GetRoot()
    {
        Changed();
        return new PdfObject(this, Document.Internals.Catalog);
    }

    public PdfObject CreateIndirectDict()
    {
        var dictionary = new PS.PdfDictionary(Document);
        Document.Internals.AddObject(dictionary);
        return new PdfObject(this, dictionary);
    }

    public PdfObject CreateIndirectStream(byte[] data)
    {
        var dictionary = new PS.PdfDictionary(Document);
        dictionary.CreateStream(data);
        Document.Internals.AddObject(dictionary);
        return new PdfObject(this, dictionary);
    }

    public int GetPageCount() => Document.PageCount;

    /// <summary>
    /// Pages are numbered from 1; a number out of range gives null.
    /// </summary>
    public PdfPage GetPage(int pageNumber)
    {
        return pageNumber >= 1 && pageNumber <= Document.PageCount ? new PdfPage(this, pageNumber) : null;
    }

    public PdfPageIterator GetPageIterator() => new PdfPageIterator(this, 1);

    public PdfPageIterator GetPageIterator(int pageNumber) => new PdfPageIterator(this, pageNumber);

    public void PageRemove(PdfPageIterator iterator)
    {
        Changed();
        Document.Pages.RemoveAt(iterator.Index - 1);
    }

    /// <summary>
    /// Prepares pages of another document for PagePushBack.
    /// </summary>
    public ArrayList ImportPages(ArrayList pages)
    {
        var imported = new ArrayList();
        foreach (PdfPage page in pages)
            imported.Add(page.PrepareImport());
        return imported;
    }

    public PdfPage PageCreate()
    {
        Changed();
        Document.AddPage();
        return new PdfPage(this, Document.PageCount);
    }

    /// <summary>
    /// Appends the page: a page of another document is copied in, a page of this one moves to the end.
    /// </summary>
    public void PagePushBack(PdfPage page)
    {
        Changed();
        if (page.Owner == this && !page.IsImported)
        {
            if (page.Number == Document.PageCount)
                return;
            var pdfPage = page.Page;
            Document.Pages.RemoveAt(page.Number - 1);
            Document.AddPage(pdfPage);
        }
        else
            Document.AddPage(page.Page);

        page.Attach(this, Document.PageCount);
    }

    public void Save(Stream stream, PdfObjectBase.PdfSaveFlags flags)
    {
        // PDFsharp does not linearize, so e_linearized (fast web view) has no effect on the file.
        if (SecurityHandler?.UserPassword != null)
        {
            Document.SecuritySettings.UserPassword = SecurityHandler.UserPassword;
            Document.SecuritySettings.OwnerPassword = SecurityHandler.UserPassword;
        }
        Document.Save(stream, false);
    }

    /// <summary>
    /// The document's pages in the stand-ins' page model, read from its current state.
    /// </summary>
    internal List<StandIns.Page> ReadPages()
    {
        if (_pages != null)
            return _pages;

        var data = new MemoryStream();
        var copy = PdfReader.Open(Bytes(), _password, PS.IO.PdfDocumentOpenMode.Modify);
        if (_password != null)
            copy.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
        copy.Save(data, false);
        data.Position = 0;
        return _pages = StandIns.Reader.Read(data, "pdf");
    }

    /// <summary>
    /// Drops what was read from the document before a change.
    /// </summary>
    internal void Changed() => _pages = null;

    /// <summary>
    /// The document as it is now. PDFsharp saves a document only once, so it is opened again from
    /// what was saved.
    /// </summary>
    internal MemoryStream Bytes()
    {
        var data = new MemoryStream();
        Document.Save(data, false);
        _sourceData = data.ToArray();
        _document = PdfReader.Open(new MemoryStream(_sourceData), _password, PS.IO.PdfDocumentOpenMode.Modify);
        data.Position = 0;
        return data;
    }

    public void Dispose()
    {
        _document?.Dispose();
        _document = null;
    }
}

public class PdfPageIterator
{
    private readonly PdfDocument _document;

    internal PdfPageIterator(PdfDocument document, int index)
    {
        _document = document;
        Index = index;
    }

    internal int Index { get; private set; }

    public bool HasNext() => Index <= _document.GetPageCount();

    public PdfPage Current() => _document.GetPage(Index);

    public void Next() => Index++;
}

/// <summary>
/// A page of a document by its number, or a page taken from another document for PagePushBack.
/// </summary>
public class PdfPage
{
    private PS.PdfPage _imported;

    internal PdfPage(PdfDocument owner, int number)
    {
        Owner = owner;
        Number = number;
    }

    private PdfPage(PdfDocument owner, PS.PdfPage imported)
    {
        Owner = owner;
        _imported = imported;
    }

    internal PdfDocument Owner { get; private set; }

    internal int Number { get; private set; }

    internal bool IsImported => _imported != null;

    internal PS.PdfPage Page => _imported ?? Owner.Document.Pages[Number - 1];

    public PdfObject GetSDFObj()
    {
        Owner.Changed();
        return new PdfObject(Owner, Page);
    }

    public int GetNumAnnots() => (Page.Elements.GetArray("/Annots")?.Elements.Count).GetValueOrDefault();

    public PdfAnnotation GetAnnot(int index)
    {
        var annotation = Page.Elements.GetArray("/Annots").Elements.GetDictionary(index);
        return new PdfAnnotation(new PdfObject(Owner, annotation));
    }

    public void SetCropBox(PdfRect rect)
    {
        Owner.Changed();
        Page.CropBox = rect.ToRectangle();
    }

    public void SetMediaBox(PdfRect rect)
    {
        Owner.Changed();
        Page.MediaBox = rect.ToRectangle();
    }

    /// <summary>
    /// PDFsharp copies pages only from documents opened for import, so the page is taken from an
    /// import-mode copy of its document.
    /// </summary>
    internal PdfPage PrepareImport()
    {
        var importSource = PdfReader.Open(Owner.Bytes(), PS.IO.PdfDocumentOpenMode.Import);
        return new PdfPage(Owner, importSource.Pages[Number - 1]);
    }

    internal void Attach(PdfDocument owner, int number)
    {
        Owner = owner;
        Number = number;
        _imported = null;
    }
}

public class PdfSecurityHandler
{
    internal string UserPassword { get; set; }

    public void ChangeUserPassword(string password) => UserPassword = password;
}

public static class PdfObjectBase
{
    [Flags]
    public enum PdfSaveFlags
    {
        e_linearized = 1
    }
}

public static class PdfEngineNative
{
    internal static string TempPath, PersistentCachePath;

    public static void Initialize()
    {
        StandIns.Fonts.EnsureRegistered();
    }

    public static void SetTempPath(string path) => TempPath = path;

    public static void SetPersistentCachePath(string path) => PersistentCachePath = path;
}
