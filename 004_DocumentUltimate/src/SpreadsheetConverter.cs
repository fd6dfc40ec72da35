/*
 * Engine for project files: it loads MPP, MPT and MPX and saves them to images, text, HTML,
 * spreadsheet, project, XPS and PDF formats. Load must run before Save, because Save uses the
 * conversionContext and document that Load sets. PNG, JPG, BMP and HTML are exported page by page
 * through SavePages and the page callbacks, which share one options object built by
 * CreateSaveOptions. All other formats, TIFF included, are saved in a single call through the
 * output callbacks.
 */
using System;
using System.IO;
using ProjectManagementEngine.Saving;

[Engine(GleamTech.DocumentUltimate.DocumentEngine.ProjectManagement)]
internal partial class SpreadsheetConverter : EngineProviderBase {
    /// <summary>
    /// Set by the input callbacks during Load; Dispose sets it back to null.
    /// </summary>
    private SpreadsheetDocument document;

    private GleamTech.DocumentUltimate.ConversionContext conversionContext;

    /// <summary>
    /// Only the three project formats are loadable.
    /// </summary>
    public override bool SupportsLoad(GleamTech.DocumentUltimate.DocumentFormat format) {
        switch (format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Mpp:
            case GleamTech.DocumentUltimate.DocumentFormat.Mpt:
            case GleamTech.DocumentUltimate.DocumentFormat.Mpx:
                return true;
            default:
                return false;
        }
    }

    public override bool SupportsSave(GleamTech.DocumentUltimate.DocumentFormat format) {
        switch (format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
            case GleamTech.DocumentUltimate.DocumentFormat.Png:
            case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
            case GleamTech.DocumentUltimate.DocumentFormat.Tif:
            case GleamTech.DocumentUltimate.DocumentFormat.Txt:
            case GleamTech.DocumentUltimate.DocumentFormat.Html:
            case GleamTech.DocumentUltimate.DocumentFormat.Mpx:
            case GleamTech.DocumentUltimate.DocumentFormat.Mpt:
            case GleamTech.DocumentUltimate.DocumentFormat.Mpp:
            case GleamTech.DocumentUltimate.DocumentFormat.Csv:
            case GleamTech.DocumentUltimate.DocumentFormat.Xls:
            case GleamTech.DocumentUltimate.DocumentFormat.Xlsx:
            case GleamTech.DocumentUltimate.DocumentFormat.Xps:
            case GleamTech.DocumentUltimate.DocumentFormat.Pdf:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Every Load replaces conversionContext, and the chosen path or stream callback sets document.
    /// </summary>
    public override void Load(GleamTech.DocumentUltimate.InputContext inputContext) {
        SpreadsheetConverter.SpreadsheetInputCallbacks callbacks = new SpreadsheetConverter.SpreadsheetInputCallbacks();
        callbacks.owner = this;
        callbacks.inputContext = inputContext;
        conversionContext = new GleamTech.DocumentUltimate.ConversionContext();
        conversionContext.InputContext = callbacks.inputContext;
        EngineProviderBase.LoadFromContext(conversionContext, new Action<string>(callbacks.LoadFromPath), new Action<Stream>(callbacks.LoadFromStream));
    }

    public override string[] Save(GleamTech.DocumentUltimate.OutputContext outputContext) {
        SpreadsheetConverter.SpreadsheetOutputCallbacks callbacks = new SpreadsheetConverter.SpreadsheetOutputCallbacks();
        callbacks.owner = this;
        callbacks.outputContext = outputContext;
        conversionContext.OutputContext = callbacks.outputContext;
        // Built once per Save. For the page-by-page formats the same object is handed to the page
        // callbacks and reused for every page.
        callbacks.saveOptions = CreateSaveOptions(callbacks.outputContext);
        SpreadsheetConverter.SpreadsheetPageCallbacks pageCallbacks = new SpreadsheetConverter.SpreadsheetPageCallbacks();
        pageCallbacks.parentCallbacks = callbacks;
        switch (pageCallbacks.parentCallbacks.outputContext.Format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Png:
            case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
            case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
                // The cast holds because CreateSaveOptions returns ImageSaveOptions2 for PNG, JPG
                // and BMP.
                pageCallbacks.imagePageOptions = (ImageSaveOptions2)pageCallbacks.parentCallbacks.saveOptions;
                // The page count comes from the document, and PageRange "all" exports every page,
                // e.g. 5 pages give 5 images.
                return EngineProviderBase.SavePages(conversionContext, new GleamTech.DocumentUltimate.PageRange("all"), document.GetPageCount(), new Action<int, string>(pageCallbacks.ExportImagePageToFile), new Action<int, Stream>(pageCallbacks.ExportImagePageToStream));
            case GleamTech.DocumentUltimate.DocumentFormat.Html:
                // For HTML, CreateSaveOptions returns HtmlSaveOptions, so this cast matches.
                pageCallbacks.htmlPageOptions = (HtmlSaveOptions)pageCallbacks.parentCallbacks.saveOptions;
                return EngineProviderBase.SavePages(conversionContext, new GleamTech.DocumentUltimate.PageRange("all"), document.GetPageCount(), new Action<int, string>(pageCallbacks.ExportHtmlPageToFile), new Action<int, Stream>(pageCallbacks.ExportHtmlPageToStream));
            default:
                // TIFF reaches this branch with its ImageSaveOptions2, so every page goes into a
                // single file. TXT, CSV, XLS, XLSX, XPS, PDF and the project formats get options
                // of null.
                return EngineProviderBase.SaveToContext(conversionContext, new Action<string>(callbacks.SaveToFile), new Action<Stream>(callbacks.SaveToStream));
        }
    }

    /// <summary>
    /// Only drops the reference; the document itself is not disposed here.
    /// </summary>
    public override void Dispose() {
        document = null;
    }

    /// <summary>
    /// Sets only the password; no load format is given, unlike the presentation engine.
    /// </summary>
    private static SpreadsheetLoadOptions CreateLoadOptions(GleamTech.DocumentUltimate.InputContext inputContext) {
        SpreadsheetLoadOptions loadOptions = new SpreadsheetLoadOptions();
        loadOptions.Password = inputContext.Options.Password;
        return loadOptions;
    }

    /// <summary>
    /// Formats without a case fall back to Mpp, e.g. an Mpt output is saved with
    /// SaveFileFormat.Mpp.
    /// </summary>
    private static SaveFileFormat GetSaveFormat(GleamTech.DocumentUltimate.OutputContext outputContext) {
        switch (outputContext.Format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Svg:
                return SaveFileFormat.Svg;
            case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
                return SaveFileFormat.Bmp;
            case GleamTech.DocumentUltimate.DocumentFormat.Png:
                return SaveFileFormat.Png;
            case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
                return SaveFileFormat.Jpeg;
            case GleamTech.DocumentUltimate.DocumentFormat.Tif:
                return SaveFileFormat.Tiff;
            case GleamTech.DocumentUltimate.DocumentFormat.Xaml:
                return SaveFileFormat.Xaml;
            case GleamTech.DocumentUltimate.DocumentFormat.Html:
                return SaveFileFormat.Html;
            case GleamTech.DocumentUltimate.DocumentFormat.Txt:
                return SaveFileFormat.Txt;
            case GleamTech.DocumentUltimate.DocumentFormat.Xps:
                return SaveFileFormat.Xps;
            case GleamTech.DocumentUltimate.DocumentFormat.Mpp:
                return SaveFileFormat.Mpp;
            case GleamTech.DocumentUltimate.DocumentFormat.Mpx:
                return SaveFileFormat.Mpx;
            case GleamTech.DocumentUltimate.DocumentFormat.Csv:
                return SaveFileFormat.Csv;
            case GleamTech.DocumentUltimate.DocumentFormat.Xls:
                return SaveFileFormat.Xls;
            case GleamTech.DocumentUltimate.DocumentFormat.Xlsx:
                return SaveFileFormat.Xlsx;
            case GleamTech.DocumentUltimate.DocumentFormat.Pdf:
                return SaveFileFormat.Pdf;
            default:
                return SaveFileFormat.Mpp;
        }
    }

    /// <summary>
    /// HTML gets default HtmlSaveOptions. The four image formats get ImageSaveOptions2, carrying
    /// the mapped format and the resolution on both axes. All other formats return null.
    /// </summary>
    private static SpreadsheetSaveOptions CreateSaveOptions(GleamTech.DocumentUltimate.OutputContext outputContext) {
        SpreadsheetSaveOptions saveOptions;
        switch (outputContext.Format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Html:
                saveOptions = new HtmlSaveOptions();
                break;
            case GleamTech.DocumentUltimate.DocumentFormat.Tif:
            case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
            case GleamTech.DocumentUltimate.DocumentFormat.Png:
            case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
                // Falls back to default image options when the caller passed none or passed
                // another type.
                GleamTech.DocumentUltimate.ImageOutputOptions imageOutputOptions = outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions();
                saveOptions = new ImageSaveOptions2(GetSaveFormat(outputContext)) {
                    HorizontalResolution = (float)imageOutputOptions.Resolution,
                    VerticalResolution = (float)imageOutputOptions.Resolution
                };
                break;
            default:
                saveOptions = null;
                break;
        }
        return saveOptions;
    }
}
