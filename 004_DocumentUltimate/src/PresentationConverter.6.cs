/*
 * Converts a presentation into other slide formats, PDF, XPS, HTML, SVG or images, and keeps one
 * loaded Presentation between calls. LoadInput must run first, because it creates the shared
 * ConversionContext and the Presentation that SaveOutput later fills with output details and reads
 * from. SaveOutput chooses a path by output format. TIFF collects every slide into one multi-page
 * file, while SVG and the raster formats write one output per slide through SavePages. Every other
 * format goes to the presentation's own SaveToFile, and Dispose releases the loaded presentation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;

[DocumentEngineAttribute(DocumentEngine.Presentation)]
internal class PresentationConverter : ConverterBase
{
    /// <summary>
    /// Set by LoadInput and read by every SaveOutput branch; it is null before loading and again
    /// after Dispose.
    /// </summary>
    private Presentation _presentation;
    /// <summary>
    /// SaveOutput writes its output details into this instance, so it depends on LoadInput having
    /// created it first.
    /// </summary>
    private ConversionContext _context;

    /// <summary>
    /// Accepts the OpenXML deck, template and show variants, their binary forms and both
    /// OpenDocument forms; every other format returns false.
    /// </summary>
    public override bool SupportsInputFormat(DocumentFormat format)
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
    /// Beyond PDF, XPS, HTML and the five image formats, it allows re-saving only to pptx, ppsx,
    /// ppt, pps and odp.
    /// </summary>
    public override bool SupportsOutputFormat(DocumentFormat format)
    {
        return format == DocumentFormat.Pdf
               || format == DocumentFormat.Xps
               || format == DocumentFormat.Html
               || format == DocumentFormat.Tif
               || format == DocumentFormat.Svg
               || format == DocumentFormat.Jpg
               || format == DocumentFormat.Png
               || format == DocumentFormat.Gif
               || format == DocumentFormat.Bmp

               || format == DocumentFormat.Pptx
               || format == DocumentFormat.Ppsx
               || format == DocumentFormat.Ppt
               || format == DocumentFormat.Pps

               || format == DocumentFormat.Odp;
    }

    public override void LoadInput(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        _context = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // Both callbacks build the Presentation with the same load format and password, and
        // ConverterBase.LoadInput receives both.
        LoadInput(_context,
            path => { _presentation = new Presentation(path, GetLoadFormat(inputOptions), GetPassword(inputOptions)); },
            stream => { _presentation = new Presentation(stream, GetLoadFormat(inputOptions), GetPassword(inputOptions)); }
          );
    }

    public override string[] SaveOutput(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        _context.OutputFile = outputFile;
        _context.OutputOptions = outputOptions;
        _context.OutputHandler = outputHandler;

        // Options that are not ImageOutputOptions fall back to a default instance, so Resolution
        // can be read in every image branch.
        var imageOutputOptions = outputOptions as ImageOutputOptions ?? new ImageOutputOptions();

        switch (outputOptions.Format)
        {
            case DocumentFormat.Tif:
                return SaveOutput(_context,
                    path =>
                    {
                        // Slides are rendered lazily, one per item, and each metafile is disposed
                        // as soon as its bitmap exists, so slide metafiles do not pile up before
                        // SaveTiff.
                        BitmapReader.SaveTiff(GetSlideImages(_presentation).Select(image =>
                        {
                            using (image) return BitmapReader.ToBitmap(image, imageOutputOptions.Resolution);
                        }), path, true, EncoderValue.CompressionLZW);
                    },
                    stream =>
                    {
                        BitmapReader.SaveTiff(GetSlideImages(_presentation).Select(image =>
                        {
                            using (image) return BitmapReader.ToBitmap(image, imageOutputOptions.Resolution);
                        }), stream, true, EncoderValue.CompressionLZW);
                    }
                    );
            case DocumentFormat.Svg:
                {
                    // All slides are rendered to SVG bytes up front; because page numbers are
                    // 1-based, page 1 reads pages[0].
                    var pages = _presentation.SaveToSVG().ToList();
                    // The range "all" together with the slide count asks SavePages for one output
                    // per slide.
                    return SavePages(_context, new PageRange("all"), _presentation.Slides.Count,
                        (pageNumber, path) =>
                        {
                            var index = (pageNumber - 1);
                            var data = pages[index];
                            File.WriteAllBytes(path, data);
                        },
                        (pageNumber, stream) =>
                        {
                            var index = (pageNumber - 1);
                            var data = pages[index];
                            stream.Write(data, 0, data.Length);
                        }
                    );
                }
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                return SavePages(_context, new PageRange("all"), _presentation.Slides.Count,
                    (pageNumber, path) =>
                    {
                        var index = (pageNumber - 1);
                        // Each page renders its own slide to a metafile and rasterizes it at the
                        // requested resolution, and both objects are disposed after saving; page
                        // 3, for example, uses Slides[2].
                        using (var slideImage = _presentation.Slides[index].SaveAsEMF())
                        using (var bitmap = BitmapReader.ToBitmap(slideImage, imageOutputOptions.Resolution))
                            bitmap.Save(path, BitmapReader.GetImageFormat(outputOptions.Format));
                    },
                    (pageNumber, stream) =>
                    {
                        var index = (pageNumber - 1);
                        using (var slideImage = _presentation.Slides[index].SaveAsEMF())
                        using (var bitmap = BitmapReader.ToBitmap(slideImage, imageOutputOptions.Resolution))
                            bitmap.Save(stream, BitmapReader.GetImageFormat(outputOptions.Format));

                    }
                    );
            // PDF, XPS, HTML and the slide formats are saved whole by the presentation in the
            // format mapped by GetSaveFormat.
            default:
                return SaveOutput(_context,
                    path => { _presentation.SaveToFile(path, GetSaveFormat(outputOptions)); },
                    stream => { _presentation.SaveToFile(stream, GetSaveFormat(outputOptions)); }
                    );
        }
    }

    public override void Dispose()
    {
        // Clearing the field means a repeated Dispose does nothing.
        if (_presentation != null)
        {
            _presentation.Dispose();
            _presentation = null;
        }
    }

    /// <summary>
    /// Macro-enabled and template OpenXML inputs share the plain pptx load format, just as Odp and
    /// Otp share one; any unlisted format falls back to Auto.
    /// </summary>
    private static PresentationLoadFormat GetLoadFormat(InputOptions inputOptions)
    {
        switch (inputOptions.Format)
        {
            case DocumentFormat.Pptx:
            case DocumentFormat.Pptm:
            case DocumentFormat.Potx:
            case DocumentFormat.Potm:
                return PresentationLoadFormat.Pptx2013;

            case DocumentFormat.Ppsx:
            case DocumentFormat.Ppsm:
                return PresentationLoadFormat.Ppsx2013;

            case DocumentFormat.Ppt:
                return PresentationLoadFormat.Ppt;

            case DocumentFormat.Pps:
                return PresentationLoadFormat.Pps;

            case DocumentFormat.Odp:
            case DocumentFormat.Otp:
                return PresentationLoadFormat.Odp;

            default:
                return PresentationLoadFormat.Auto;
        }
    }

    /// <summary>
    /// A missing password is passed on as an empty string rather than as null.
    /// </summary>
    private static string GetPassword(InputOptions inputOptions)
    {
        return inputOptions.Password ?? string.Empty;
    }

    /// <summary>
    /// Maps the output format to the value SaveToFile takes. OpenXML outputs map to the 2010
    /// variants here, while loading uses the 2013 ones, and unmatched formats fall back to Auto.
    /// </summary>
    private static PresentationLoadFormat GetSaveFormat(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Pdf:
                return PresentationLoadFormat.Pdf;

            case DocumentFormat.Xps:
                return PresentationLoadFormat.Xps;

            case DocumentFormat.Pptx:
            case DocumentFormat.Pptm:
            case DocumentFormat.Potx:
            case DocumentFormat.Potm:
                return PresentationLoadFormat.Pptx2010;

            case DocumentFormat.Ppsx:
            case DocumentFormat.Ppsm:
                return PresentationLoadFormat.Ppsx2010;

            case DocumentFormat.Ppt:
                return PresentationLoadFormat.Ppt;

            case DocumentFormat.Pps:
                return PresentationLoadFormat.Pps;

            case DocumentFormat.Odp:
            case DocumentFormat.Otp:
                return PresentationLoadFormat.Odp;

            case DocumentFormat.Html:
                return PresentationLoadFormat.Html;

            case DocumentFormat.Tif:
                return PresentationLoadFormat.Tif;

            default:
                return PresentationLoadFormat.Auto;
        }
    }

    /// <summary>
    /// Each slide becomes a metafile only when the caller asks for the next item, and the caller
    /// owns disposing each returned image.
    /// </summary>
    private static IEnumerable<Image> GetSlideImages(Presentation presentation)
    {
        for (var i = 0; i < presentation.Slides.Count; i++)
            yield return presentation.Slides[i].SaveAsEMF();
    }
}
