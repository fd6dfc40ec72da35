/*
 * Converts presentation files: CanLoad and CanSave list the supported formats, Load opens the
 * input into a PresentationDocument, and Save2 writes it to the requested format. Load must run
 * first, since it creates the conversionContext that Save2 fills in. SVG and raster images are
 * produced one slide per output through SavePages, while the remaining formats go through the
 * library's Save with an optional options object from GetSaveOptions. For HTML written to a file,
 * the nested ExternalHtmlResources class decides which stylesheets and images go to a sibling
 * folder, names them, and writes them there.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using GleamTech.IO;
using GleamTech.DocumentUltimate;

#endregion


[Engine(DocumentEngine.Presentation)]
internal class PresentationConverter : ConversionEngine
{
    /// <summary>
    /// Owned by this converter: Dispose disposes it and clears the field.
    /// </summary>
    private PresentationDocument presentation;
    private ConversionContext conversionContext;

    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pptx:
            case DocumentFormat.Pptm:
            case DocumentFormat.Potx:
            case DocumentFormat.Potm:
            case DocumentFormat.Ppsx:
            case DocumentFormat.Ppsm:
            case DocumentFormat.Ppt:
            case DocumentFormat.Pps:
            case DocumentFormat.Odp:
            case DocumentFormat.Otp:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Jpg, Png, Gif and Bmp are rendered from slide thumbnails in Save2 rather than through
    /// GetSaveFormat, and Svg is written slide by slide.
    /// </summary>
    public override Boolean CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Pptx:
            case DocumentFormat.Pptm:
            case DocumentFormat.Potx:
            case DocumentFormat.Potm:
            case DocumentFormat.Ppsx:
            case DocumentFormat.Ppsm:
            case DocumentFormat.Ppt:
            case DocumentFormat.Pps:
            case DocumentFormat.Odp:
            case DocumentFormat.Otp:
            case DocumentFormat.Html:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                return true;
        }

        return false;
    }

    public override void Load(InputContext inputContext)
    {
        conversionContext = new ConversionContext { InputContext = inputContext };

        ConversionEngine.Load(
            conversionContext,
            path => { presentation = new PresentationDocument(path, GetLoadOptions(inputContext)); },
            stream => { presentation = new PresentationDocument(stream, GetLoadOptions(inputContext)); });
    }

    public override String[] Save2(OutputContext outputContext)
    {
        conversionContext.OutputContext = outputContext;

        var saveOptions = GetSaveOptions(outputContext);
        // Options that are missing or not image options fall back to defaults; only the raster
        // branch reads this value.
        var imageOutputOptions =
            outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

        switch (outputContext.Format)
        {
            case DocumentFormat.Svg:
                // One SVG per slide, covering all slides; the 1-based page number becomes the
                // 0-based slide index, so page 1 is Slides[0].
                return SavePages(conversionContext, new PageRange("all"), presentation.Slides.Count,
                    (pageNumber, path) =>
                    {
                        var pageIndex = pageNumber - 1;

                        // File.Create overwrites an existing file, and the using block closes it
                        // once the slide is written.
                        using (var fileStream = File.Create(path))
                        {
                            presentation.Slides[pageIndex].WriteAsSvg(fileStream);
                        }
                    },
                    (pageNumber, stream) =>
                    {
                        var pageIndex = pageNumber - 1;

                        // The caller's stream is written to but not closed here.
                        presentation.Slides[pageIndex].WriteAsSvg(stream);
                    });

            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                return SavePages(conversionContext, new PageRange("all"), presentation.Slides.Count,
                    (pageNumber, path) =>
                    {
                        var pageIndex = pageNumber - 1;

                        // Resolution becomes a scale factor used for both axes: 144 gives 2.0, 72
                        // gives 1.0.
                        var scale = (Single) (imageOutputOptions.Resolution / 72d);

                        // The thumbnail image is disposed after saving, and
                        // ImageHelper.ToImageFormat picks the image format from the requested
                        // output format.
                        using (var image = presentation.Slides[pageIndex].GetThumbnail(scale, scale))
                        {
                            image.Save(path, ImageHelper.ToImageFormat(outputContext.Format));
                        }
                    },
                    (pageNumber, stream) =>
                    {
                        var pageIndex = pageNumber - 1;

                        var scale = (Single) (imageOutputOptions.Resolution / 72d);

                        using (var image = presentation.Slides[pageIndex].GetThumbnail(scale, scale))
                        {
                            image.Save(stream, ImageHelper.ToImageFormat(outputContext.Format));
                        }
                    });

            // Pdf, Xps, Html, Tif and the presentation formats land here. Options exist only for
            // Tif and for Html saved without a handler, and they are passed to Save as
            // SlideSaveOptions.
            default:
                return Save3(
                    conversionContext,
                    path =>
                    {
                        if (saveOptions != null)
                            presentation.Save(path, GetSaveFormat(outputContext), (SlideSaveOptions) saveOptions);
                        else
                            presentation.Save(path, GetSaveFormat(outputContext));
                    },
                    stream =>
                    {
                        if (saveOptions != null)
                            presentation.Save(stream, GetSaveFormat(outputContext), (SlideSaveOptions) saveOptions);
                        else
                            presentation.Save(stream, GetSaveFormat(outputContext));
                    });
        }
    }

    /// <summary>
    /// The null check makes a second call harmless.
    /// </summary>
    public override void Dispose()
    {
        if (presentation != null)
        {
            presentation.Dispose();
            presentation = null;
        }
    }

    private static PresentationLoadFormat GetLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Pptx: return PresentationLoadFormat.Pptx;
            case DocumentFormat.Pptm: return PresentationLoadFormat.Pptm;
            case DocumentFormat.Potx: return PresentationLoadFormat.Potx;
            case DocumentFormat.Potm: return PresentationLoadFormat.Potm;
            case DocumentFormat.Ppsx: return PresentationLoadFormat.Ppsx;
            case DocumentFormat.Ppsm: return PresentationLoadFormat.Ppsm;
            case DocumentFormat.Ppt: return PresentationLoadFormat.Ppt;
            case DocumentFormat.Pps: return PresentationLoadFormat.Pps;
            case DocumentFormat.Odp: return PresentationLoadFormat.Odp;
            case DocumentFormat.Otp: return PresentationLoadFormat.Otp;
            // Auto is only reached for formats CanLoad rejects.
            default: return PresentationLoadFormat.Auto;
        }
    }

    private static PresentationLoadOptions GetLoadOptions(InputContext inputContext)
    {
        var loadOptions = new PresentationLoadOptions {LoadFormat = GetLoadFormat(inputContext)};

        // Passes the caller's password through to the loader.
        loadOptions.Password = inputContext.Options.Password;

        return loadOptions;
    }

    /// <summary>
    /// Has no case for Svg or the raster formats, since Save2 renders those itself; anything
    /// unmatched falls back to Pptx.
    /// </summary>
    private static PresentationSaveFormat GetSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Pptx: return PresentationSaveFormat.Pptx;
            case DocumentFormat.Pptm: return PresentationSaveFormat.Pptm;
            case DocumentFormat.Potx: return PresentationSaveFormat.Potx;
            case DocumentFormat.Potm: return PresentationSaveFormat.Potm;
            case DocumentFormat.Ppsx: return PresentationSaveFormat.Ppsx;
            case DocumentFormat.Ppsm: return PresentationSaveFormat.Ppsm;
            case DocumentFormat.Ppt: return PresentationSaveFormat.Ppt;
            case DocumentFormat.Pps: return PresentationSaveFormat.Pps;
            case DocumentFormat.Odp: return PresentationSaveFormat.Odp;
            case DocumentFormat.Otp: return PresentationSaveFormat.Otp;
            case DocumentFormat.Pdf: return PresentationSaveFormat.Pdf;
            case DocumentFormat.Xps: return PresentationSaveFormat.Xps;
            case DocumentFormat.Html: return PresentationSaveFormat.Html;
            case DocumentFormat.Tif: return PresentationSaveFormat.Tiff;
            default: return PresentationSaveFormat.Pptx;
        }
    }

    private static PresentationSaveOptions GetSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Html:
                var htmlOutputOptions =
                    outputContext.Options as HtmlOutputOptions ?? new HtmlOutputOptions();

                // With a handler set this returns null, so Save2 saves plain Html without
                // ExternalHtmlResources.
                if (outputContext.Handler != null)
                    break;

                return new HtmlSaveOptions(
                    new ExternalHtmlResources(outputContext, htmlOutputOptions)
                );

            case DocumentFormat.Tif:
                var imageOutputOptions =
                    outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                // The same resolution is applied horizontally and vertically.
                return new TiffSaveOptions
                {
                    DpiX = (uint) imageOutputOptions.Resolution,
                    DpiY = (uint) imageOutputOptions.Resolution
                };
        }

        return null;
    }

    /// <summary>
    /// Callback object the library queries for each resource while saving HTML.
    /// GetObjectStoringLocation must register an id before GetUrl or SaveExternal asks for it,
    /// because both read fileNames by id and throw KeyNotFoundException for an unknown id.
    /// </summary>
    private class ExternalHtmlResources : IExternalResourceStorage
    {
        private readonly BackSlashPath filesFolder;
        private readonly HtmlOutputOptions htmlOutputOptions;
        /// <summary>
        /// Maps a resource id to its chosen file name, for external resources only, since embedded
        /// ones are never added. Dictionary.Add throws if the same id is externalized twice.
        /// </summary>
        private readonly Dictionary<Int32, String> fileNames;

        public ExternalHtmlResources(OutputContext outputContext,
            HtmlOutputOptions htmlOutputOptions)
        {
            this.htmlOutputOptions = htmlOutputOptions;

            var path = new BackSlashPath(outputContext.File);
            // Sibling folder named after the output file: out\deck.html gives out\deck_files.
            filesFolder = path.Parent().Append(path.FileNameWithoutExtension + "_files");
            fileNames = new Dictionary<Int32, String>();
        }

        public ResourceStoringLocation GetObjectStoringLocation(Int32 id, Byte[] entityData,
            String semanticName, String contentType, String recomendedExtension)
        {
            // CSS goes external only when ExternalCss is set, SVG images are always embedded, and
            // other image types go external only when ExternalImages is set; everything else is
            // embedded.
            switch (contentType)
            {
                case "text/css":
                    if (htmlOutputOptions.ExternalCss)
                    {
                        fileNames.Add(id, $"stylesheet-{id}.{recomendedExtension}");
                        return ResourceStoringLocation.External;
                    }

                    break;

                case "image/svg+xml":
                    return ResourceStoringLocation.Embedded;

                default:
                    // The prefix test ignores case, so IMAGE/PNG also matches.
                    if (contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase) &&
                        htmlOutputOptions.ExternalImages)
                    {
                        fileNames.Add(id, $"image-{id}.{recomendedExtension}");
                        return ResourceStoringLocation.External;
                    }

                    break;
            }

            return ResourceStoringLocation.Embedded;
        }

        public String GetUrl(Int32 id, Int32 referrer)
        {
            // Returns a path relative to the HTML file's folder, for example
            // deck_files/image-5.png for id 5 with extension png.
            return filesFolder.FileName + "/" + fileNames[id];
        }

        public void SaveExternal(Int32 id, Byte[] entityData)
        {
            var path = filesFolder.Append(fileNames[id]);
            // Creates the resource folder on first use and leaves an existing one as it is;
            // WriteAllBytes then overwrites any file already at that path.
            Directory.CreateDirectory(path.Parent());
            File.WriteAllBytes(path, entityData);
        }
    }
}
