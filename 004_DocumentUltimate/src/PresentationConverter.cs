/*
 * Presentation engine: it reports which formats it reads and writes, loads a presentation into the
 * document field, and saves it to the requested format. Load must run before Save, because Save
 * uses the conversionContext and document that Load sets. Save takes one of three paths. SVG
 * writes one file per slide, and BMP, GIF, PNG and JPG render one image per slide, both through
 * SavePages. Every other format, TIFF included, goes through SaveToContext as a single document
 * save. Extra options are built only for HTML and TIFF. Dispose releases the loaded document.
 */
using System;
using System.Collections;
using System.IO;

[Engine(GleamTech.DocumentUltimate.DocumentEngine.Presentation)]
internal partial class PresentationConverter : EngineProviderBase {
    /// <summary>
    /// Set by the input callbacks during Load; it is null before Load and after Dispose.
    /// </summary>
    private PresentationDocument document;

    /// <summary>
    /// Created anew by each Load, then each Save attaches its output context to it.
    /// </summary>
    private GleamTech.DocumentUltimate.ConversionContext conversionContext;

    /// <summary>
    /// Accepts only the ten presentation formats listed; any other format returns false.
    /// </summary>
    public override bool SupportsLoad(GleamTech.DocumentUltimate.DocumentFormat format) {
        switch (format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Pptx:
            case GleamTech.DocumentUltimate.DocumentFormat.Pptm:
            case GleamTech.DocumentUltimate.DocumentFormat.Potx:
            case GleamTech.DocumentUltimate.DocumentFormat.Potm:
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsx:
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsm:
            case GleamTech.DocumentUltimate.DocumentFormat.Ppt:
            case GleamTech.DocumentUltimate.DocumentFormat.Pps:
            case GleamTech.DocumentUltimate.DocumentFormat.Odp:
            case GleamTech.DocumentUltimate.DocumentFormat.Otp:
                return true;
            default:
                return false;
        }
    }

    public override bool SupportsSave(GleamTech.DocumentUltimate.DocumentFormat format) {
        switch (format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
            case GleamTech.DocumentUltimate.DocumentFormat.Gif:
            case GleamTech.DocumentUltimate.DocumentFormat.Png:
            case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
            case GleamTech.DocumentUltimate.DocumentFormat.Svg:
            case GleamTech.DocumentUltimate.DocumentFormat.Tif:
            case GleamTech.DocumentUltimate.DocumentFormat.Html:
            case GleamTech.DocumentUltimate.DocumentFormat.Odp:
            case GleamTech.DocumentUltimate.DocumentFormat.Otp:
            case GleamTech.DocumentUltimate.DocumentFormat.Pps:
            case GleamTech.DocumentUltimate.DocumentFormat.Ppt:
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsm:
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsx:
            case GleamTech.DocumentUltimate.DocumentFormat.Potm:
            case GleamTech.DocumentUltimate.DocumentFormat.Potx:
            case GleamTech.DocumentUltimate.DocumentFormat.Pptm:
            case GleamTech.DocumentUltimate.DocumentFormat.Pptx:
            case GleamTech.DocumentUltimate.DocumentFormat.Xps:
            case GleamTech.DocumentUltimate.DocumentFormat.Pdf:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Every Load replaces conversionContext. LoadFromContext then calls either the path or the
    /// stream callback, and that callback sets document.
    /// </summary>
    public override void Load(GleamTech.DocumentUltimate.InputContext inputContext) {
        PresentationConverter.PresentationInputCallbacks callbacks = new PresentationConverter.PresentationInputCallbacks();
        callbacks.owner = this;
        callbacks.inputContext = inputContext;
        conversionContext = new GleamTech.DocumentUltimate.ConversionContext();
        conversionContext.InputContext = callbacks.inputContext;
        EngineProviderBase.LoadFromContext(conversionContext, new Action<string>(callbacks.LoadFromPath), new Action<Stream>(callbacks.LoadFromStream));
    }

    public override string[] Save(GleamTech.DocumentUltimate.OutputContext outputContext) {
        PresentationConverter.PresentationOutputCallbacks callbacks = new PresentationConverter.PresentationOutputCallbacks();
        callbacks.owner = this;
        callbacks.outputContext = outputContext;
        // The output context is written into the shared conversion context, so each Save
        // overwrites the previous one.
        conversionContext.OutputContext = callbacks.outputContext;
        callbacks.saveOptions = CreateSaveOptions(callbacks.outputContext);
        // When the options are not image options, e.g. for HTML, a default set is used. Only the
        // render callbacks read it.
        callbacks.imageOptions = callbacks.outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions();
        switch (callbacks.outputContext.Format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Svg:
                // PageRange "all" with the slide count means one SVG per slide, e.g. a 12-slide
                // deck gives 12 outputs.
                return EngineProviderBase.SavePages(conversionContext, new GleamTech.DocumentUltimate.PageRange("all"), ((ICollection)document.Slides).Count, new Action<int, string>(callbacks.WritePageSvgToFile), new Action<int, Stream>(callbacks.WritePageSvgToStream));
            case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
            case GleamTech.DocumentUltimate.DocumentFormat.Gif:
            case GleamTech.DocumentUltimate.DocumentFormat.Png:
            case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
                return EngineProviderBase.SavePages(conversionContext, new GleamTech.DocumentUltimate.PageRange("all"), ((ICollection)document.Slides).Count, new Action<int, string>(callbacks.RenderPageToFile), new Action<int, Stream>(callbacks.RenderPageToStream));
            default:
                // Reached by TIFF, HTML, PDF, XPS and all presentation formats. They are saved as
                // one document using the format from GetSaveFormat.
                return EngineProviderBase.SaveToContext(conversionContext, new Action<string>(callbacks.SaveToFile), new Action<Stream>(callbacks.SaveToStream));
        }
    }

    /// <summary>
    /// Clearing the field after disposing makes a second Dispose call do nothing.
    /// </summary>
    public override void Dispose() {
        if (document != null) {
            document.Dispose();
            document = null;
        }
    }

    /// <summary>
    /// Each of the ten loadable formats has its own case, so Auto is returned only for formats that
    /// SupportsLoad rejects.
    /// </summary>
    private static PresentationLoadFormat GetLoadFormat(GleamTech.DocumentUltimate.InputContext inputContext) {
        switch (inputContext.Format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Pps:
                return PresentationLoadFormat.Pps;
            case GleamTech.DocumentUltimate.DocumentFormat.Ppt:
                return PresentationLoadFormat.Ppt;
            case GleamTech.DocumentUltimate.DocumentFormat.Odp:
                return PresentationLoadFormat.Odp;
            case GleamTech.DocumentUltimate.DocumentFormat.Otp:
                return PresentationLoadFormat.Otp;
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsx:
                return PresentationLoadFormat.Ppsx;
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsm:
                return PresentationLoadFormat.Ppsm;
            case GleamTech.DocumentUltimate.DocumentFormat.Potm:
                return PresentationLoadFormat.Potm;
            case GleamTech.DocumentUltimate.DocumentFormat.Potx:
                return PresentationLoadFormat.Potx;
            case GleamTech.DocumentUltimate.DocumentFormat.Pptm:
                return PresentationLoadFormat.Pptm;
            case GleamTech.DocumentUltimate.DocumentFormat.Pptx:
                return PresentationLoadFormat.Pptx;
            default:
                return PresentationLoadFormat.Auto;
        }
    }

    private static PresentationLoadOptions CreateLoadOptions(GleamTech.DocumentUltimate.InputContext inputContext) {
        PresentationLoadOptions loadOptions = new PresentationLoadOptions();
        loadOptions.LoadFormat = GetLoadFormat(inputContext);
        // The password from the input options is passed through to the loader as it is.
        loadOptions.Password = inputContext.Options.Password;
        return loadOptions;
    }

    /// <summary>
    /// Only reached from the whole-document save callbacks. Pptx is both an explicit output and the
    /// fallback for any format not listed.
    /// </summary>
    private static PresentationSaveFormat GetSaveFormat(GleamTech.DocumentUltimate.OutputContext outputContext) {
        switch (outputContext.Format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Pdf:
                return PresentationSaveFormat.Pdf;
            case GleamTech.DocumentUltimate.DocumentFormat.Xps:
                return PresentationSaveFormat.Xps;
            case GleamTech.DocumentUltimate.DocumentFormat.Html:
                return PresentationSaveFormat.Html;
            case GleamTech.DocumentUltimate.DocumentFormat.Tif:
                return PresentationSaveFormat.Tiff;
            case GleamTech.DocumentUltimate.DocumentFormat.Ppt:
                return PresentationSaveFormat.Ppt;
            case GleamTech.DocumentUltimate.DocumentFormat.Pps:
                return PresentationSaveFormat.Pps;
            case GleamTech.DocumentUltimate.DocumentFormat.Odp:
                return PresentationSaveFormat.Odp;
            case GleamTech.DocumentUltimate.DocumentFormat.Otp:
                return PresentationSaveFormat.Otp;
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsx:
                return PresentationSaveFormat.Ppsx;
            case GleamTech.DocumentUltimate.DocumentFormat.Ppsm:
                return PresentationSaveFormat.Ppsm;
            case GleamTech.DocumentUltimate.DocumentFormat.Potm:
                return PresentationSaveFormat.Potm;
            case GleamTech.DocumentUltimate.DocumentFormat.Potx:
                return PresentationSaveFormat.Potx;
            case GleamTech.DocumentUltimate.DocumentFormat.Pptm:
                return PresentationSaveFormat.Pptm;
            default:
                return PresentationSaveFormat.Pptx;
        }
    }

    /// <summary>
    /// HTML gets resource options wrapping an ExternalResourceStore, which writes its files through
    /// CreateOutputStream. TIFF gets DPI settings. Every other format gets null, which makes the
    /// save callbacks use the plain Save overload.
    /// </summary>
    private static PresentationSaveOptions CreateSaveOptions(GleamTech.DocumentUltimate.OutputContext outputContext) {
        PresentationSaveOptions saveOptions;
        switch (outputContext.Format) {
            case GleamTech.DocumentUltimate.DocumentFormat.Html:
                // Falls back to default HTML options when the caller passed none or passed another
                // type, so ExternalCss and ExternalImages take their default values.
                GleamTech.DocumentUltimate.HtmlOutputOptions htmlOutputOptions = outputContext.Options as GleamTech.DocumentUltimate.HtmlOutputOptions ?? new GleamTech.DocumentUltimate.HtmlOutputOptions();
                saveOptions = new HtmlResourceOptions(new PresentationConverter.ExternalResourceStore(outputContext, new Func<GleamTech.DocumentUltimate.OutputContext, string, Stream>(EngineProviderBase.CreateOutputStream), htmlOutputOptions));
                break;
            case GleamTech.DocumentUltimate.DocumentFormat.Tif:
                GleamTech.DocumentUltimate.ImageOutputOptions imageOutputOptions = outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions();
                // Both DPI axes take the single resolution value, e.g. a resolution of 200 gives a
                // 200 by 200 DPI TIFF.
                saveOptions = new TiffSaveOptions {
                    DpiX = (uint)imageOutputOptions.Resolution,
                    DpiY = (uint)imageOutputOptions.Resolution
                };
                break;
            default:
                saveOptions = null;
                break;
        }
        return saveOptions;
    }
}
