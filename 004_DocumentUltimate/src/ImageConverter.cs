/*
 * Loads raster and vector images with the imaging engine and saves them to other image formats or
 * to PDF. Load builds a fresh conversion context and keeps the decoded image in a field. Save then
 * reads that image and context, so Save must follow a Load on the same instance. For PDF output,
 * Dicom, Tiff, Psd and WebP inputs are first turned into GDI bitmaps and handed to
 * PortableDocumentEngine. A multi-page input saved to a single-page format is written as one
 * output per page. Any other case becomes a single save with options built from the output and
 * input formats.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;
using GleamTech.IO;
using GleamTech.Util;
using ImagingEngine.FileFormats.Bmp;
using ImagingEngine.FileFormats.Dicom;
using ImagingEngine.FileFormats.Djvu;
using ImagingEngine.FileFormats.Tiff;
using ImagingEngine.ImageOptions;

/// <summary>
/// Holds one decoded image at a time, which Load replaces and Dispose releases.
/// </summary>
[Engine(DocumentEngine.Imaging)]
internal class ImageConverter : EngineProviderBase
{
    /// <summary>
    /// Formats accepted as input. Emf appears here but not in SupportsSave, so it can be read but
    /// not written.
    /// </summary>
    public override bool SupportsLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Tif:
            case DocumentFormat.DjVu:
            case DocumentFormat.Dcm:
            case DocumentFormat.Svg:
            case DocumentFormat.Emf:
            case DocumentFormat.Psd:
            case DocumentFormat.Jpg:
            case DocumentFormat.Jp2:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.WebP:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Pdf can only be an output, and DjVu, Dcm and Emf can only be inputs.
    /// </summary>
    public override bool SupportsSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Psd:
            case DocumentFormat.Jpg:
            case DocumentFormat.Jp2:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.WebP:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Only Pdf, Svg and Wmf outputs have their own tables here, and any other output format is
    /// left to the base rule. An input missing from one of these tables breaks out to the final
    /// false and never reaches the base class. For example, Png to Pdf returns false, while Png to
    /// Jpg is decided by the base class.
    /// </summary>
    public override bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
    {
        switch (saveFormat)
        {
            case DocumentFormat.Pdf:
                switch (loadFormat)
                {
                    case DocumentFormat.DjVu:
                    case DocumentFormat.Dcm:
                    case DocumentFormat.Svg:
                    case DocumentFormat.Psd:
                    case DocumentFormat.WebP:
                        return true;
                }
                break;


            case DocumentFormat.Svg:
                switch (loadFormat)
                {
                    case DocumentFormat.Svg:
                    case DocumentFormat.Emf:
                    case DocumentFormat.Wmf:
                        return true;
                }
                break;

            case DocumentFormat.Wmf:
                switch (loadFormat)
                {
                    case DocumentFormat.Emf:
                    case DocumentFormat.Wmf:
                        return true;
                }
                break;

            default:
                return base.CanConvert(loadFormat, saveFormat);
        }

        return false;
    }


    public override void Load(InputContext inputContext)
    {
        // A new context is made on every Load, so Save always refers to the most recent input.
        _conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };

        // The Tif, DjVu and Dcm stream loaders copy the input into a MemoryStream before decoding.
        // The default case decodes straight from the given stream.
        switch(inputContext.Format)
        {
            case DocumentFormat.Tif:
            case DocumentFormat.DjVu:
                // LoadFromContext receives both a file-name loader and a stream loader. Either one
                // stores its result in _image.
                LoadFromContext(_conversionContext, fileName => 
                    _image = EngineImage.Load(fileName),
                    stream =>
                    _image = EngineImage.Load(stream.ToMemoryStream()));
                break;

            case DocumentFormat.Dcm:
                // Dicom is built directly as a DicomImage instead of going through
                // EngineImage.Load, and the file is read fully into memory first. The later casts
                // to DicomImage in Save rely on this.
                LoadFromContext(_conversionContext, fileName => 
                    _image = new DicomImage(new MemoryStream(File.ReadAllBytes(fileName))),
                    stream => 
                    _image = new DicomImage(stream.ToMemoryStream()));
                break;

            default:
                LoadFromContext(_conversionContext, fileName =>
                    _image = EngineImage.Load(fileName),
                    stream =>
                    _image = EngineImage.Load(stream));
                break;
        }
    }

    public override String[] Save(OutputContext outputContext)
    {
        // Save depends on Load having run first, because it uses the image and the input context
        // that Load stored.
        _conversionContext.OutputContext = outputContext;

        // Only these four input formats get the bitmap path. DjVu, Svg and the other inputs fall
        // through to the generic save with PdfOptions.
        if (outputContext.Format == DocumentFormat.Pdf)
        {
            switch (_conversionContext.InputContext.Format)
            {
                case DocumentFormat.Dcm:
                    var dicomImage = (DicomImage)_image;
                    // Select is lazy, so each page is rendered only when SaveBitmaps enumerates
                    // it, and again on each further enumeration.
                    var dicomImages = dicomImage.DicomPages.Select(dicomPage =>
                    {
                        using (var bmpImage = new BmpImage(dicomPage.Width, dicomPage.Height))
                        {
                            var canvas = new ImageCanvas(bmpImage);
                            // The page is drawn over a black fill, so the background under each
                            // page is black instead of the bitmap's initial pixels.
                            canvas.FillRectangle(new SolidColorBrush(PixelColor.Black), bmpImage.Bounds);
                            canvas.DrawImageUnscaled(dicomPage, 0, 0);
                            // The GDI bitmap is produced before the using block disposes bmpImage,
                            // so only the converted Bitmap leaves the lambda.
                            return (Bitmap)GdiBridge.ToGdiImage(bmpImage);
                        }
                    });
                    return SaveToContext(_conversionContext,
                        fileName => PortableDocumentEngine.SaveBitmaps(dicomImages, fileName, _conversionContext.InputContext.Format),
                        stream => PortableDocumentEngine.SaveBitmaps(dicomImages, stream, _conversionContext.InputContext.Format));
                case DocumentFormat.Tif:
                    var tiffImage = (TiffImage)_image;
                    // Tiff frames are copied pixel for pixel over their full bounds, with no
                    // background fill, unlike the Dicom path.
                    var tiffImages = tiffImage.Frames.Select(tiffFrame =>
                    {
                        using (var bmpImage = new BmpImage(tiffFrame.Width, tiffFrame.Height))
                        {
                            var pixels = tiffFrame.LoadPixels(tiffFrame.Bounds);
                            bmpImage.SavePixels(tiffFrame.Bounds, pixels);
                            return (Bitmap)GdiBridge.ToGdiImage(bmpImage);
                        }
                    });
                    return SaveToContext(_conversionContext,
                        fileName => PortableDocumentEngine.SaveBitmaps(tiffImages, fileName, _conversionContext.InputContext.Format),
                        stream => PortableDocumentEngine.SaveBitmaps(tiffImages, stream, _conversionContext.InputContext.Format));
                case DocumentFormat.Psd:
                case DocumentFormat.WebP:
                    // The image is converted once before saving, and the same one-element array
                    // serves both the file and the stream callback.
                    var image = (Bitmap)GdiBridge.ToGdiImage(_image);
                    return SaveToContext(_conversionContext,
                        fileName => PortableDocumentEngine.SaveBitmaps(new[] { image }, fileName, _conversionContext.InputContext.Format),
                        stream => PortableDocumentEngine.SaveBitmaps(new[] { image }, stream, _conversionContext.InputContext.Format));
            }
        }

        // The options are built once and shared by every remaining path, including per-page saves.
        SaveOptions2 imageOptions = CreateImageOptions(_image, _conversionContext.InputContext, outputContext);

        // A multi-page input going to a single-page format is split into pages. For example, a
        // 3-frame Tif saved as Png calls SavePages with a count of 3. Page numbers 1 to 3 then
        // select Frames[0] to Frames[2].
        if (!IsMultiPageFormat(outputContext.Format))
        {
            switch (_conversionContext.InputContext.Format)
            {
                case DocumentFormat.Tif:
                    var tiffImage = (TiffImage)_image;
                    return SavePages(_conversionContext, new PageRange("all"), tiffImage.Frames.Length,
                        (pageNumber, fileName) =>
                        {
                            // The page number is 1-based, hence the minus one. ActiveFrame changes
                            // the shared image, so it has to be set right before each Save to pick
                            // which frame is written.
                            tiffImage.ActiveFrame = tiffImage.Frames[pageNumber - 1];
                            tiffImage.Save(fileName, imageOptions);
                        },
                        (pageNumber, stream) =>
                        {
                            tiffImage.ActiveFrame = tiffImage.Frames[pageNumber - 1];
                            tiffImage.Save(stream, imageOptions);
                        });
                case DocumentFormat.DjVu:
                    var djvuImage = (DjvuImage)_image;
                    // Same page-by-page pattern as Tiff, but using DjVu Pages and ActivePage.
                    return SavePages(_conversionContext, new PageRange("all"), djvuImage.Pages.Length,
                        (pageNumber, fileName) =>
                        {
                            djvuImage.ActivePage = djvuImage.Pages[pageNumber - 1];
                            djvuImage.Save(fileName, imageOptions);
                        },
                        (pageNumber, stream) =>
                        {
                            djvuImage.ActivePage = djvuImage.Pages[pageNumber - 1];
                            djvuImage.Save(stream, imageOptions);
                        });
                case DocumentFormat.Dcm:
                    var dicomImage = (DicomImage)_image;
                    // Same page-by-page pattern, using DicomPages and ActivePage.
                    return SavePages(_conversionContext, new PageRange("all"), dicomImage.DicomPages.Length,
                        (pageNumber, fileName) =>
                        {
                            dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1];
                            dicomImage.Save(fileName, imageOptions);
                        },
                        (pageNumber, stream) =>
                        {
                            dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1];
                            dicomImage.Save(stream, imageOptions);
                        });
            }
        }

        // Reached for multi-page outputs, for inputs not listed above, and for PDF from inputs
        // without a bitmap path.
        return SaveToContext(_conversionContext, fileName => _image.Save(fileName, imageOptions), stream => _image.Save(stream, imageOptions));
    }

    public override void Dispose()
    {
        // Setting the field to null makes a second Dispose do nothing. The conversion context is
        // left in place.
        if (_image != null)
        {
            _image.Dispose();
            _image = null;
        }
    }

    /// <summary>
    /// Set by Load, read by Save, and released by Dispose.
    /// </summary>
    private EngineImage _image;
    /// <summary>
    /// Replaced on every Load. Save adds the output context to it.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Built in three steps. The output format picks the concrete options type, and any format not
    /// listed throws. The input format then adds rasterization or multi-page settings. Finally the
    /// requested resolution is applied.
    /// </summary>
    private static SaveOptions2 CreateImageOptions(EngineImage image, InputContext inputContext, OutputContext outputContext)
    {
        SaveOptions2 options;

        switch (outputContext.Format)
        {
            case DocumentFormat.Pdf:
                options = new PdfOptions();
                break;

            case DocumentFormat.Tif:
                // Tiff output is set to multi-page compression.
                options = new ImagingEngine.ImageOptions.TiffSaveOptions(TiffCompression.MultiPage);
                break;

            case DocumentFormat.Svg:
                options = new SvgOptions();
                break;

            case DocumentFormat.Psd:
                options = new PsdSaveOptions();
                break;

            case DocumentFormat.Jpg:
                options = new JpegSaveOptions();
                break;

            case DocumentFormat.Jp2:
                options = new Jpeg2000SaveOptions { Codec = Jpeg2000Codec.J2k };
                break;

            case DocumentFormat.Png:
                options = new PngSaveOptions();
                break;

            case DocumentFormat.Gif:
                options = new GifSaveOptions();
                break;

            case DocumentFormat.WebP:
                options = new WebPSaveOptions();
                break;

            case DocumentFormat.Bmp:
                options = new BmpSaveOptions();
                break;

            case DocumentFormat.Wmf:
                options = new WmfSaveOptions();
                break;

            default:
                throw new Exception("Not supported image save format.");
        }

        // Vector inputs are rasterized onto a page the size of the image's own Width and Height.
        // Raster inputs other than DjVu keep the options unchanged.
        switch (inputContext.Format)
        {
            case DocumentFormat.Svg:
                options.VectorRasterizationOptions = new SvgRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height,
                };
                break;

            case DocumentFormat.Emf:
                options.VectorRasterizationOptions = new EmfRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height,
                };
                break;

            case DocumentFormat.Wmf:
                options.VectorRasterizationOptions = new WmfRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height,
                };
                break;


            case DocumentFormat.DjVu:
                // DjVu input adds DjVu multi-page settings to whichever output options were chosen
                // above.
                options.MultiPageOptions = new DjvuMultiPageOptions();
                break;
        }

        // A missing Options value, or one of another type, falls back to default
        // ImageOutputOptions. The same Resolution is used for both the horizontal and vertical
        // values.
        var imageOutputOptions = (outputContext.Options as ImageOutputOptions) ?? new ImageOutputOptions();
        options.ResolutionSettings = new ResolutionSettings(imageOutputOptions.Resolution, imageOutputOptions.Resolution);

        return options;
    }

    /// <summary>
    /// Save passes only output formats here. Of those, Pdf and Tif skip the page split, while DjVu
    /// and Dcm are listed but are not save formats.
    /// </summary>
    private static bool IsMultiPageFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Tif:
            case DocumentFormat.DjVu:
            case DocumentFormat.Dcm:
                return true;
        }

        return false;
    }
}
