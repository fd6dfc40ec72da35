// Stand-in for the commercial presentation engine (PresentationDocument, its slides, load and save
// options, the HTML resource store), called by PresentationConverter.cs and its partial pieces. A
// slide is the text of its slide part, shown on a 10 x 7.5 inch page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using StandIns;

public class PresentationDocument : IDisposable
{
    public PresentationDocument(string path, PresentationLoadOptions loadOptions)
    {
        using (var stream = File.OpenRead(path))
            Slides = Load(stream, loadOptions);
    }

    public PresentationDocument(Stream stream, PresentationLoadOptions loadOptions)
    {
        Slides = Load(stream, loadOptions);
    }

    public SlideCollection Slides { get; }

    public void Save(string path, PresentationSaveFormat saveFormat) => Save(path, saveFormat, null);

    public void Save(Stream stream, PresentationSaveFormat saveFormat) => Save(stream, saveFormat, null);

    public void Save(string path, PresentationSaveFormat saveFormat, PresentationSaveParameters parameters)
    {
        using (var stream = File.Create(path))
            Save(stream, saveFormat, parameters);
    }

    public void Save(Stream stream, PresentationSaveFormat saveFormat, PresentationSaveParameters parameters)
    {
        // Only DpiX is read and DpiY is ignored, so the stub renders both axes at one resolution,
        // where the engine's TIFF options set each axis on its own.
        var dpi = (parameters as TiffSaveOptions)?.DpiX ?? 96;
        Writer.Write(Slides.Pages, saveFormat == PresentationSaveFormat.Tiff ? "tif" : saveFormat.ToString().ToLowerInvariant(), stream, dpi);
    }

    public void Dispose()
    {
    }

    private static SlideCollection Load(Stream stream, PresentationLoadOptions loadOptions)
    {
        // Auto is always read as pptx in this stub, whereas the engine works out the format from
        // the content.
        var format = loadOptions.LoadFormat == PresentationLoadFormat.Auto ? "pptx" : loadOptions.LoadFormat.ToString().ToLowerInvariant();
        return new SlideCollection(Reader.ReadParts(stream, format).Select(lines =>
        {
            var page = new StandIns.Page { Width = 720, Height = 540 };
            page.Lines.AddRange(lines);
            return new Slide(page);
        }));
    }
}

public class SlideCollection : ICollection
{
    private readonly List<Slide> _slides;

    internal SlideCollection(IEnumerable<Slide> slides) => _slides = slides.ToList();

    public Slide this[int index] => _slides[index];

    internal List<StandIns.Page> Pages => _slides.Select(s => s.Page).ToList();

    int ICollection.Count => _slides.Count;
    object ICollection.SyncRoot => this;
    bool ICollection.IsSynchronized => false;
    void ICollection.CopyTo(Array array, int index) => ((ICollection)_slides).CopyTo(array, index);
    IEnumerator IEnumerable.GetEnumerator() => _slides.GetEnumerator();
}

public class Slide
{
    internal Slide(StandIns.Page page) => Page = page;

    internal StandIns.Page Page { get; }

    public void WriteAsSvg(Stream stream) => Writer.Write(new[] { Page }, "svg", stream);

    /// <summary>
    /// The slide at the given scale of its size in points (1 = 72 dpi).
    /// </summary>
    public Bitmap GetThumbnail(float scaleX, float scaleY) => Raster.Render(Page, 72 * scaleX);
}

public enum PresentationLoadFormat { Auto, Pps, Ppt, Odp, Otp, Ppsx, Ppsm, Potm, Potx, Pptm, Pptx }

public enum PresentationSaveFormat { Pdf, Xps, Html, Tiff, Ppt, Pps, Odp, Otp, Ppsx, Ppsm, Potm, Potx, Pptm, Pptx }

public class PresentationLoadOptions
{
    public PresentationLoadFormat LoadFormat { get; set; }

    /// <summary>
    /// The stub never reads the password, so it cannot open a protected presentation as the engine
    /// can.
    /// </summary>
    public string Password { get; set; }
}

public class PresentationSaveParameters
{
}

public class PresentationSaveOptions : PresentationSaveParameters
{
}

/// <summary>
/// The stand-in's HTML embeds every resource, so the store is not asked.
/// </summary>
public class HtmlResourceOptions : PresentationSaveOptions
{
    public HtmlResourceOptions(IResourceStore resourceStore) => ResourceStore = resourceStore;

    internal IResourceStore ResourceStore { get; }
}

public class TiffSaveOptions : PresentationSaveOptions
{
    public uint DpiX { get; set; } = 96;

    public uint DpiY { get; set; } = 96;
}

public interface IResourceStore
{
    ResourceLocation GetObjectStoringLocation(int id, byte[] entityData, string semanticName, string contentType, string recommendedExtension);

    string GetUrl(int id, int referrer);

    void SaveExternal(int id, byte[] entityData);
}

public enum ResourceLocation
{
    External,
    Embedded
}
