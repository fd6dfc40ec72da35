// Stand-in for the commercial word processing engine's save options (SaveOptions and its kinds,
// the HTML image and CSS callbacks), called by WordProcessingConverter.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using StandIns;
using WPE = WordProcessingEngine;

/// <summary>
/// Carries the save format and output settings that WordDocument.Save reads; of these, only
/// SaveFormat, PageSet, Resolution and the HTML settings change what is written.
/// </summary>
public class SaveOptions
{
    internal WPE.SaveFormat SaveFormat { get; set; }

    /// <summary>
    /// The stand-in's documents hold no fields, so there is nothing to update.
    /// </summary>
    public bool UpdateFields { get; set; } = true;

    public static SaveOptions CreateSaveOptions(WPE.SaveFormat saveFormat) => new SaveOptions { SaveFormat = saveFormat };
}

/// <summary>
/// Options of fixed-page output; PageSet, when given, picks the one page to save.
/// </summary>
public class PageSetSaveOptions : SaveOptions
{
    public PageSet PageSet { get; set; }
}

public class PageSet
{
    public PageSet(int pageIndex) => Index = pageIndex;

    internal int Index { get; }
}

public class ImageSaveOptions : PageSetSaveOptions
{
    public ImageSaveOptions(WPE.SaveFormat saveFormat) => SaveFormat = saveFormat;

    public float Resolution { get; set; } = 96;
}

public class SvgSaveOptions : PageSetSaveOptions
{
    public SvgSaveOptions() => SaveFormat = WPE.SaveFormat.Svg;

    /// <summary>
    /// Never read here: SVG output always embeds images as base64 data URIs, whereas the engine
    /// writes them to separate files when this is false.
    /// </summary>
    public bool ExportEmbeddedImages { get; set; }
}

public class OutlineOptions
{
    public int HeadingsOutlineLevels { get; set; }

    public int DefaultBookmarksOutlineLevel { get; set; }
}

public class PdfSaveOptions : PageSetSaveOptions
{
    public PdfSaveOptions() => SaveFormat = WPE.SaveFormat.Pdf;

    /// <summary>
    /// Never read, so no PDF outline is written whatever levels are set, unlike the engine.
    /// </summary>
    public OutlineOptions OutlineOptions { get; } = new OutlineOptions();
}

public class XpsSaveOptions : PageSetSaveOptions
{
    public XpsSaveOptions(WPE.SaveFormat saveFormat) => SaveFormat = saveFormat;

    public OutlineOptions OutlineOptions { get; } = new OutlineOptions();
}

public enum CssStyleSheetType
{
    Inline,
    Embedded,
    External
}

/// <summary>
/// HTML output; images are written as data URIs, or through ImageSavingCallback into ImagesFolder,
/// and the style sheet is embedded, or written through CssSavingCallback to CssStyleSheetFileName.
/// </summary>
public class HtmlSaveOptions2 : SaveOptions
{
    private const string Css = "body { font-family: sans-serif; } .page { margin-bottom: 2em; } p { margin: 0; white-space: pre-wrap; }";

    public HtmlSaveOptions2() => SaveFormat = WPE.SaveFormat.Html;

    public bool ExportImagesAsBase64 { get; set; }

    public IImageSavingCallback ImageSavingCallback { get; set; }

    public CssStyleSheetType CssStyleSheetType { get; set; }

    public ICssSavingCallback CssSavingCallback { get; set; }

    public string ImagesFolder { get; set; }

    public string CssStyleSheetFileName { get; set; }

    internal void Write(List<StandIns.Page> pages, Stream output)
    {
        var html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>Document</title>\n");
        // Inline is handled like Embedded, as one style block in the head, whereas the engine
        // writes style attributes on each element.
        if (CssStyleSheetType == CssStyleSheetType.External && CssSavingCallback != null)
        {
            var args = new CssSavingArgs();
            CssSavingCallback.CssSaving(args);
            using (args.CssStream)
                Writer.WriteText(args.CssStream, Css);
            html.AppendFormat("<link rel=\"stylesheet\" href=\"{0}\">\n", WebUtility.HtmlEncode(CssStyleSheetFileName));
        }
        else
            html.AppendFormat("<style>{0}</style>\n", Css);
        html.Append("</head>\n<body>\n");

        var imageNumber = 0;
        foreach (var page in pages)
        {
            html.Append("<div class=\"page\">\n");
            foreach (var image in page.Images)
            {
                var source = "data:image/png;base64," + Convert.ToBase64String(image.Png);
                if (!ExportImagesAsBase64 && ImageSavingCallback != null)
                {
                    var args = new ImageSavingArgs { ImageFileName = "Document." + (++imageNumber).ToString("000") + ".png" };
                    ImageSavingCallback.ImageSaving(args);
                    using (args.ImageStream)
                        args.ImageStream.Write(image.Png, 0, image.Png.Length);
                    source = (ImagesFolder ?? string.Empty).TrimEnd('/') + "/" + args.ImageFileName;
                }
                html.AppendFormat("<img src=\"{0}\" alt=\"\">\n", WebUtility.HtmlEncode(source));
            }
            foreach (var line in page.Lines)
                html.AppendFormat("<p>{0}</p>\n", WebUtility.HtmlEncode(line));
            html.Append("</div>\n");
        }
        Writer.WriteText(output, html.Append("</body>\n</html>\n").ToString());
    }
}

public interface IImageSavingCallback
{
    void ImageSaving(ImageSavingArgs args);
}

public class ImageSavingArgs
{
    public string ImageFileName { get; set; }

    public Stream ImageStream { get; set; }
}

public interface ICssSavingCallback
{
    void CssSaving(CssSavingArgs args);
}

public class CssSavingArgs
{
    public Stream CssStream { get; set; }
}
