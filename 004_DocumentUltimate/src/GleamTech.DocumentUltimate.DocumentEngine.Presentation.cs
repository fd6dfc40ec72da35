/*
 * Converts slide-deck documents between formats by wrapping a Presentation object loaded from a
 * path or a stream. Load must run before Save2, because Load creates both the shared
 * ConversionContext and the Presentation that Save2 reads; Dispose then releases that
 * Presentation. Save2 branches on the target format. SVG and raster images are written one slide
 * per page through SavePages, while every other format goes through SaveOutput as a single
 * Presentation.Save call. HTML and TIFF targets also receive export options. For HTML, a nested
 * resource store decides which stylesheets and images become separate files beside the output, and
 * it supplies their relative URLs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;
using GleamTech.IO;

[EngineName(DocumentEngine.Presentation)]
internal class PresentationConverter : ConversionEngine
{
    /// <summary>
    /// The loaded document. It is null before Load and after Dispose, and Save2 dereferences it
    /// without a check.
    /// </summary>
    private Presentation _presentation;
    
    /// <summary>
    /// Load creates this with the input side and Save2 fills in the output side, so the base-class
    /// load and save helpers see both.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Returns true for the ten presentation formats this engine reads; every other format returns
    /// false.
    /// </summary>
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

            default:
                return false;
        }
    }

    /// <summary>
    /// The output formats are the input formats plus PDF, XPS, HTML, TIFF, SVG and four raster
    /// image types. SVG and the raster types take their own per-slide path in Save2.
    /// </summary>
    public override bool CanSave(DocumentFormat format)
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

            default:
                return false;
        }
    }

    /// <summary>
    /// Both lambdas build the same load options, so the load format and password apply whether
    /// LoadInput supplies a file path or a stream.
    /// </summary>
    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };

        LoadInput(_conversionContext, path => _presentation = new Presentation(path, CreateLoadOptions(inputContext)), 
                                      stream => _presentation = new Presentation(stream, CreateLoadOptions(inputContext)));
    }

    public override string[] Save2(OutputContext outputContext)
    {
        // Precondition: Load has already run; otherwise _conversionContext is null here.
        _conversionContext.OutputContext = outputContext;

        // Built once and shared by both save lambdas below. It is null for formats other than HTML
        // and TIFF, and also for HTML when a handler is set.
        var saveExportOptions = CreateSaveExportOptions(outputContext);

        switch (outputContext.Format)
        {
            case DocumentFormat.Svg:
                {
                    // Exports every slide (range "all" over the slide count). Page numbers are
                    // 1-based, so page 1 maps to slide index 0 and page N maps to index N-1.
                    return SavePages(_conversionContext, new PageRange("all"), ((ICollection)_presentation.Slides).Count, 
                        (pageNumber, path) =>
                        {
                            var slideIndex = pageNumber - 1;

                            // Each slide gets its own file, and that file is closed before the
                            // next page is written.
                            using (var fileStream = File.Create(path))
                                _presentation.Slides[slideIndex].WriteAsSvg(fileStream);
                        }, (pageNumber, stream) => 
                        {
                            var slideIndex = pageNumber - 1;

                            _presentation.Slides[slideIndex].WriteAsSvg(stream);
                        });
                }

            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                {
                    // If the options are missing or are not image options, defaults are used.
                    var outputImageOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                    // Resolution is in DPI and is expressed as a scale relative to 72. For
                    // example, 150 DPI gives 150 / 72 ≈ 2.083, applied to both axes of the
                    // thumbnail.
                    var imageResolutionScale = (float)(outputImageOptions.Resolution / 72d);

                    return SavePages(_conversionContext, new PageRange("all"), ((ICollection)_presentation.Slides).Count, 
                        (pageNumber, path) =>
                        {
                            var slideIndex = pageNumber - 1;

                            // The rendered image is disposed right after saving, and its encoder
                            // is chosen from the requested output format.
                            using (var image = _presentation.Slides[slideIndex].GetThumbnail(imageResolutionScale, imageResolutionScale))
                                image.Save(path, ImageTools.GetImageFormat(outputContext.Format));
                        }, (pageNumber, stream) => 
                        {
                            var slideIndex = pageNumber - 1;

                            using (var image = _presentation.Slides[slideIndex].GetThumbnail(imageResolutionScale, imageResolutionScale))
                                image.Save(stream, ImageTools.GetImageFormat(outputContext.Format));
                        });
                }

            default:
                // All remaining formats map through GetSaveFormat and produce one output instead
                // of one per slide.
                return SaveOutput(_conversionContext, path => 
                {
                    if (saveExportOptions != null)
                    {
                        // Export options reach Presentation.Save only in this branch, passed as
                        // SaveOptions5. Otherwise the save format alone controls the output.
                        _presentation.Save(path, GetSaveFormat(outputContext), (SaveOptions5)saveExportOptions);
                    }
                    else
                    {
                        _presentation.Save(path, GetSaveFormat(outputContext));
                    }

                }, stream => 
                {
                    if (saveExportOptions != null)
                    {
                        _presentation.Save(stream, GetSaveFormat(outputContext), (SaveOptions5)saveExportOptions);
                    }
                    else
                    {
                        _presentation.Save(stream, GetSaveFormat(outputContext));
                    }
                });
        }
    }

    /// <summary>
    /// Because the field is nulled after disposal, a second call does nothing.
    /// </summary>
    public override void Dispose()
    {
        if (_presentation != null)
        {
            _presentation.Dispose();
            _presentation = null;
        }
    } 

    /// <summary>
    /// Formats not listed fall back to Auto detection instead of failing.
    /// </summary>
    private static PresentationLoadFormat GetLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Pptx:
                return PresentationLoadFormat.Pptx;
            case DocumentFormat.Pptm:
                return PresentationLoadFormat.Pptm;
            case DocumentFormat.Potx:
                return PresentationLoadFormat.Potx;
            case DocumentFormat.Potm:
                return PresentationLoadFormat.Potm;
            case DocumentFormat.Ppsx:
                return PresentationLoadFormat.Ppsx;
            case DocumentFormat.Ppsm:
                return PresentationLoadFormat.Ppsm;
            case DocumentFormat.Ppt:
                return PresentationLoadFormat.Ppt;
            case DocumentFormat.Pps:
                return PresentationLoadFormat.Pps;
            case DocumentFormat.Odp:
                return PresentationLoadFormat.Odp;
            case DocumentFormat.Otp:
                return PresentationLoadFormat.Otp;

            default:
                return PresentationLoadFormat.Auto;
        }
    }

    /// <summary>
    /// Reads Password from inputContext.Options, so Options must be non-null when loading.
    /// </summary>
    private static PresentationLoadOptions CreateLoadOptions(InputContext inputContext)
    {
        return new PresentationLoadOptions
        {
            LoadFormat = GetLoadFormat(inputContext),
            Password = inputContext.Options.Password
        };
    }      

    /// <summary>
    /// Tif maps to Tiff. Save2 never sends SVG or raster image formats here, and any unlisted
    /// format falls back to Pptx.
    /// </summary>
    private static PresentationSaveFormat GetSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Pptx:
                return PresentationSaveFormat.Pptx;
            case DocumentFormat.Pptm:
                return PresentationSaveFormat.Pptm;
            case DocumentFormat.Potx:
                return PresentationSaveFormat.Potx;
            case DocumentFormat.Potm:
                return PresentationSaveFormat.Potm;
            case DocumentFormat.Ppsx:
                return PresentationSaveFormat.Ppsx;
            case DocumentFormat.Ppsm:
                return PresentationSaveFormat.Ppsm;
            case DocumentFormat.Ppt:
                return PresentationSaveFormat.Ppt;
            case DocumentFormat.Pps:
                return PresentationSaveFormat.Pps;
            case DocumentFormat.Odp:
                return PresentationSaveFormat.Odp;
            case DocumentFormat.Otp:
                return PresentationSaveFormat.Otp;
            case DocumentFormat.Pdf:
                return PresentationSaveFormat.Pdf;
            case DocumentFormat.Xps:
                return PresentationSaveFormat.Xps;
            case DocumentFormat.Html:
                return PresentationSaveFormat.Html;
            case DocumentFormat.Tif:
                return PresentationSaveFormat.Tiff;

            default:
                return PresentationSaveFormat.Pptx;
        }
    }

    /// <summary>
    /// Returns null unless the target is HTML with no handler, or TIFF.
    /// </summary>
    private static ExportOptions CreateSaveExportOptions(OutputContext outputContext)
    {
        ExportOptions saveExportOptions = null;

        if (outputContext.Format == DocumentFormat.Html)
        {
            // When a handler is set, no resource store is created, and Save2 saves the HTML
            // without export options.
            if (outputContext.Handler == null)
            {
                var htmlOutputOptions = outputContext.Options as HtmlOutputOptions ?? new HtmlOutputOptions();

                saveExportOptions = new HtmlSaveOptions(
                    new HtmlResourceStore(outputContext, htmlOutputOptions));
            }
        }
        else if (outputContext.Format == DocumentFormat.Tif)
        {
            var imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

            // The resolution is cast to uint, which drops any fraction; for example, 96.5 becomes
            // 96 DPI horizontally and vertically.
            saveExportOptions = new TiffSaveOptions2()
            {
                DpiX = (uint)imageOutputOptions.Resolution,
                DpiY = (uint)imageOutputOptions.Resolution
            };
        }

        return saveExportOptions;
    }

    /// <summary>
    /// Decides for each HTML resource whether it is embedded or written as an external file. It
    /// records external file names by resource id so that GetUrl and SaveExternal can resolve them
    /// later.
    /// </summary>
    private class HtmlResourceStore : IResourceStore
    {
        private readonly BackSlashPath _outputContentPath;

        private readonly HtmlOutputOptions _htmlOutputOptions;
        private readonly Dictionary<int, string> _resourceIdToFileNameMap;

        public HtmlResourceStore(OutputContext outputContext, HtmlOutputOptions htmlOutputOptions)
        {
            _htmlOutputOptions = htmlOutputOptions;

            var outputFile = new BackSlashPath(outputContext.File);
            // The resource folder sits beside the output file and is named after it with "_files"
            // appended; for example, deck.html gives deck_files.
            _outputContentPath = outputFile.Parent().Append($"{outputFile.FileNameWithoutExtension}_files");

            _resourceIdToFileNameMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// Stylesheets go external only when ExternalCss is set, and non-SVG images only when
        /// ExternalImages is set. SVG and all other content types are embedded. Dictionary.Add
        /// throws if the same id is marked external twice.
        /// </summary>
        public StorageLocation GetObjectStoringLocation(int id, byte[] entityData, string semanticName, string contentType, string recomendedExtension)
        {
            switch (contentType)
            {
                case "text/css":
                    if (_htmlOutputOptions.ExternalCss)
                    {
                        // The mapped name reuses the id and the recommended extension; for
                        // example, id 3 with "css" gives stylesheet-3.css.
                        _resourceIdToFileNameMap.Add(id, $"stylesheet-{id}.{recomendedExtension}");
                        return StorageLocation.External;
                    }
                    break;
                case "image/svg+xml":                        
                    return StorageLocation.Embedded;                        
                default:
                    if(contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                    {
                        if (_htmlOutputOptions.ExternalImages)
                        {
                            _resourceIdToFileNameMap.Add(id, $"image-{id}.{recomendedExtension}");
                            return StorageLocation.External;
                        }
                    }
                    break;
            }

            return StorageLocation.Embedded;
        }

        public string GetUrl(int id, int referrer)
        {
            // Builds a relative URL from the folder name and the mapped file name, for example
            // "deck_files/image-7.png". An id that was never marked external throws
            // KeyNotFoundException.
            return $"{_outputContentPath.FileName}/{_resourceIdToFileNameMap[id]}";
        }

        public void SaveExternal(int id, byte[] entityData)
        {
            // Uses the same id-to-name map as GetUrl, so the written file matches the URL placed
            // in the HTML.
            var filePath = _outputContentPath.Append(_resourceIdToFileNameMap[id]);

            // Creates the folder on the first write; later calls find it already there.
            // WriteAllBytes replaces any existing file with the same name.
            Directory.CreateDirectory((string)filePath.Parent());
            File.WriteAllBytes((string)filePath, entityData);
        }
    }
}
