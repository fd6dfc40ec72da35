/*
 * Loads raster and vector images into an ImageBase subtype chosen by input format, then saves them
 * as another image format or as PDF. LoadInput sets the shared context and image, and SaveOutput
 * and Dispose depend on both. PDF from DICOM, TIFF, PSD or WebP input is built from GDI bitmaps by
 * PortableDocumentConverter, and any other input reaches PDF through the generic save with
 * PdfOptions. Multi-page TIFF, DjVu and DICOM inputs saved to a single-page format are written one
 * output per page. GetImageSaveOptions combines the output-format options with rasterization
 * settings for vector inputs and a resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GleamTech.DocumentUltimate;
using GleamTech.IO;

using ImagingEngine;
using ImagingEngine.ImageOptions;

[DocumentEngine(DocumentEngine.Imaging)]
internal class ImageConverter : ConverterBase
{
    #region Instance Fields

    /// <summary>
    /// Holds the loaded image. Its concrete type must match the input format, because SaveOutput
    /// casts it to TiffImage, DjVuDocument or DicomImage.
    /// </summary>
    private ImageBase _image;

    /// <summary>
    /// LoadInput creates this context and SaveOutput adds the output details to it. SaveOutput also
    /// reads the input format from here to pick its path.
    /// </summary>
    private ConversionContext _context;

    #endregion

    #region Constructors

    #endregion

    #region Instance Methods

    /// <summary>
    /// The thirteen input formats listed here each have a case in LoadInput's switch.
    /// </summary>
    public override bool IsRasterLoadFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Emf:
            case DocumentFormat.Gif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
            case DocumentFormat.Dcm:
            case DocumentFormat.DjVu:
            case DocumentFormat.Jp2:
            case DocumentFormat.Psd:
            case DocumentFormat.Svg:
            case DocumentFormat.Tif:
            case DocumentFormat.Wmf:
            case DocumentFormat.WebP:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Each output format listed here, Pdf included, has a case in GetImageSaveOptions. Emf, Dcm
    /// and DjVu can be loaded but are not listed as outputs.
    /// </summary>
    public override bool CanRasterizeFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Psd:
            case DocumentFormat.Jp2:
            case DocumentFormat.WebP:
            case DocumentFormat.Wmf:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Narrows three targets and defers everything else to the base. For example, (Png, Pdf)
    /// returns false because Png is not in the Pdf list, (Wmf, Svg) returns true, and (Png, Jpg) is
    /// decided by base.CanConvertFormat.
    /// </summary>
    public override bool CanConvertFormat(DocumentFormat loadFormat, DocumentFormat saveFormat)
    {
        switch (saveFormat)
        {
            case DocumentFormat.Pdf:
                switch (loadFormat)
                {
                    case DocumentFormat.Tif:
                    case DocumentFormat.DjVu:
                    case DocumentFormat.Dcm:
                    case DocumentFormat.Svg:
                    case DocumentFormat.Emf:
                    case DocumentFormat.Psd:
                    case DocumentFormat.Wmf:
                    case DocumentFormat.WebP:
                        return true;

                    default:
                        return false;
                }

            case DocumentFormat.Svg:
                switch (loadFormat)
                {
                    case DocumentFormat.Svg:
                    case DocumentFormat.Emf:
                    case DocumentFormat.Wmf:
                        return true;

                    default:
                        return false;
                }

            case DocumentFormat.Wmf:
                switch (loadFormat)
                {
                    case DocumentFormat.Emf:
                    case DocumentFormat.Wmf:
                        return true;

                    default:
                        return false;
                }

            default:
                return base.CanConvertFormat(loadFormat, saveFormat);
        }
    }

    public override void LoadInput(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        _context = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // Gif, Emf and Wmf go through the generic ImageBase.Load, and the other formats construct
        // a specific type. Tif, DjVu and Dcm streams are copied into a memory stream before
        // loading, while the remaining formats read the given stream directly.
        switch (inputOptions.Format)
        {
            case DocumentFormat.Gif:
            case DocumentFormat.Emf:
            case DocumentFormat.Wmf:
                Load(_context, path => _image = ImageBase.Load(path), stream => _image = ImageBase.Load(stream));
                break;

            case DocumentFormat.Tif:
            case DocumentFormat.DjVu:
                Load(_context, path => _image = ImageBase.Load(path), stream => _image = ImageBase.Load(stream.ToMemoryStream(null)));
                break;

            case DocumentFormat.Dcm:
                Load(_context, path => _image = new DicomImage(path), stream => _image = new DicomImage(stream.ToMemoryStream(null)));
                break;

            case DocumentFormat.Svg:
                Load(_context, path => _image = new SvgImage(path), stream => _image = new SvgImage(stream));
                break;

            case DocumentFormat.Psd:
                Load(_context, path => _image = new PsdImage(path), stream => _image = new PsdImage(stream));
                break;

            case DocumentFormat.Jpg:
                Load(_context, path => _image = new JpegImage(path), stream => _image = new JpegImage(stream));
                break;

            case DocumentFormat.Jp2:
                Load(_context, path => _image = new Jpeg2000Image(path), stream => _image = new Jpeg2000Image(stream));
                break;

            case DocumentFormat.Png:
                Load(_context, path => _image = new PngImage(path), stream => _image = new PngImage(stream));
                break;

            case DocumentFormat.WebP:
                Load(_context, path => _image = new WebPImage(path), stream => _image = new WebPImage(stream));
                break;

            case DocumentFormat.Bmp:
                Load(_context, path => _image = new RasterImage(path), stream => _image = new RasterImage(stream));
                break;
        }
    }

    public override string[] SaveOutput(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        _context.OutputFile = outputFile;
        _context.OutputOptions = outputOptions;
        _context.OutputHandler = outputHandler;

        // Only Dcm, Tif, Psd and WebP inputs take this bitmap route to PDF. Other inputs, such as
        // Svg or Emf, fall through to the generic save with PdfOptions.
        if (outputOptions.Format == DocumentFormat.Pdf)
        {
            switch (_context.InputOptions.Format)
            {
                case DocumentFormat.Dcm:
                    var dicomImage = (DicomImage)_image;

                    // Each DICOM page is drawn unscaled onto a black canvas of its own size, then
                    // converted to a GDI bitmap, and the temporary canvas is disposed. ToList
                    // makes the bitmaps exist once, before saving, so the finally block disposes
                    // the same bitmaps that were written.
                    var dicomPages = dicomImage.DicomPages
                        .Select(dicomPage =>
                        {
                            using (var temporaryImage = new RasterImage(dicomPage.Width, dicomPage.Height))
                            {
                                var graphics = new ImageGraphics(temporaryImage);
                                graphics.FillRectangle(new SolidBrush(PixelColor.Black), temporaryImage.Bounds);
                                graphics.DrawImageUnscaled(dicomPage, 0, 0);
                                return (System.Drawing.Bitmap)GdiImageConverter.ToGdiImage(temporaryImage);
                            }
                        })
                        .ToList();

                    // The finally block releases every page bitmap whether the save succeeds or
                    // throws.
                    try
                    {
                        return Save(_context, path => PortableDocumentConverter.SaveBitmapsAsPdf(dicomPages, path), outputStream => PortableDocumentConverter.SaveBitmapsAsPdf(dicomPages, outputStream));
                    }
                    finally
                    {
                        foreach (var dicomPage in dicomPages)
                            dicomPage.Dispose();
                    }

                case DocumentFormat.Tif:
                    var tifImage = (TiffImage)_image;

                    // Frames are copied pixel for pixel into a same-sized raster, with no
                    // background fill. Each raster is turned into a bitmap, and ToList again fixes
                    // the set that gets saved and then disposed.
                    var tifFramesToSave = tifImage.Frames
                        .Select(tifFrame =>
                        {
                            using (var temporaryImage = new RasterImage(tifFrame.Width, tifFrame.Height))
                            {
                                var pixels = tifFrame.LoadPixels(tifFrame.Bounds);
                                temporaryImage.SavePixels(tifFrame.Bounds, pixels);
                                return (System.Drawing.Bitmap)GdiImageConverter.ToGdiImage(temporaryImage);
                            }
                        })
                        .ToList();

                    try
                    {
                        return Save(_context, path => PortableDocumentConverter.SaveBitmapsAsPdf(tifFramesToSave, path), outputStream => PortableDocumentConverter.SaveBitmapsAsPdf(tifFramesToSave, outputStream));
                    }
                    finally
                    {
                        foreach (var tifFrame in tifFramesToSave)
                            tifFrame.Dispose();
                    }

                case DocumentFormat.Psd:
                case DocumentFormat.WebP:
                    // A single bitmap makes a one-page PDF, and the one-item list is built inside
                    // each delegate.
                    var gdiImage = (System.Drawing.Bitmap)GdiImageConverter.ToGdiImage(_image);

                    try
                    {
                        return Save(_context, path => PortableDocumentConverter.SaveBitmapsAsPdf(new List<System.Drawing.Bitmap> { gdiImage }, path), outputStream => PortableDocumentConverter.SaveBitmapsAsPdf(new List<System.Drawing.Bitmap> { gdiImage }, outputStream));
                    }
                    finally
                    {
                        gdiImage.Dispose();
                    }
            }
        }

        // Reached for all non-PDF outputs, and for PDF from inputs not handled by the switch
        // above.
        var imageSaveOptions = GetImageSaveOptions(_image, _context.InputOptions, outputOptions);

        // Example: a three-frame TIFF saved as Png calls Save with page count 3, and page 1
        // selects Frames[0] as the active frame before saving. Multi-page outputs such as Tif or
        // Pdf skip this and save the whole image once.
        if (!IsMultiPageImageFormat(outputOptions.Format))
        {
            switch (_context.InputOptions.Format)
            {
                case DocumentFormat.Tif:
                    var tifImage = (TiffImage)_image;
                    // pageNumber is 1-based, so it is reduced by one to index the frame array; the
                    // DjVu and DICOM cases below follow the same rule.
                    return Save(_context, new PageRange("all"), tifImage.Frames.Length, (pageNumber, path) => { tifImage.ActiveFrame = tifImage.Frames[pageNumber - 1]; tifImage.Save(path, imageSaveOptions); }, (pageNumber, outputStream) => { tifImage.ActiveFrame = tifImage.Frames[pageNumber - 1]; tifImage.Save(outputStream, imageSaveOptions); });

                case DocumentFormat.DjVu:
                    var djvuDocument = (DjVuDocument)_image;
                    return Save(_context, new PageRange("all"), djvuDocument.Pages.Length, (pageNumber, path) => { djvuDocument.ActivePage = djvuDocument.Pages[pageNumber - 1]; djvuDocument.Save(path, imageSaveOptions); }, (pageNumber, outputStream) => { djvuDocument.ActivePage = djvuDocument.Pages[pageNumber - 1]; djvuDocument.Save(outputStream, imageSaveOptions); });

                case DocumentFormat.Dcm:
                    var dicomImage = (DicomImage)_image;
                    return Save(_context, new PageRange("all"), dicomImage.DicomPages.Length, (pageNumber, path) => { dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1]; dicomImage.Save(path, imageSaveOptions); }, (pageNumber, outputStream) => { dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1]; dicomImage.Save(outputStream, imageSaveOptions); });
            }
        }

        // Saves the whole image once, through the path or stream delegate.
        return Save(_context, path => _image.Save(path, imageSaveOptions), outputStream => _image.Save(outputStream, imageSaveOptions));
    }

    /// <summary>
    /// Clearing the field makes a repeated Dispose do nothing, and the context is kept.
    /// </summary>
    public override void Dispose()
    {
        if (_image != null)
        {
            _image.Dispose();
            _image = null;
        }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// The first switch picks options by output format and throws for anything without a case. The
    /// second switch adds settings by input format. Vector inputs get a page the size of the image,
    /// so an 800 by 600 SVG rasterizes onto an 800 by 600 page. DjVu input gets multi-page options.
    /// </summary>
    private static ImageSaveOptions2 GetImageSaveOptions(ImageBase image, InputOptions inputOptions, OutputOptions outputOptions)
    {
        ImageSaveOptions2 saveOptions;

        switch (outputOptions.Format)
        {
            case DocumentFormat.Pdf:
                saveOptions = new PdfOptions();
                break;

            case DocumentFormat.Tif:
                // TIFF output always uses LZW compression, which keeps colours and tones.
                saveOptions = new TiffSaveOptions(TiffCompression.Lzw);
                break;

            case DocumentFormat.Svg:
                saveOptions = new SvgOptions();
                break;

            case DocumentFormat.Psd:
                saveOptions = new PsdSaveOptions();
                break;

            case DocumentFormat.Jpg:
                saveOptions = new JpegSaveOptions();
                break;

            case DocumentFormat.Jp2:
                saveOptions = new Jpeg2000SaveOptions { Codec = Jpeg2000Codec.Jp2 };
                break;

            case DocumentFormat.Png:
                saveOptions = new PngSaveOptions();
                break;

            case DocumentFormat.Gif:
                saveOptions = new GifSaveOptions();
                break;

            case DocumentFormat.WebP:
                saveOptions = new WebPSaveOptions();
                break;

            case DocumentFormat.Bmp:
                saveOptions = new BmpSaveOptions();
                break;

            case DocumentFormat.Wmf:
                saveOptions = new WmfSaveOptions();
                break;

            default:
                throw new Exception("Not supported image save format.");
        }

        switch (inputOptions.Format)
        {
            case DocumentFormat.Svg:
                saveOptions.VectorRasterizationOptions = new SvgRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height
                };
                break;

            case DocumentFormat.Emf:
                saveOptions.VectorRasterizationOptions = new EmfRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height
                };
                break;

            case DocumentFormat.Wmf:
                saveOptions.VectorRasterizationOptions = new WmfRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height
                };
                break;

            case DocumentFormat.DjVu:
                saveOptions.MultiPageOptions = new DjVuMultiPageOptions();
                break;
        }

        // Output options that are not ImageOutputOptions fall back to a default instance, so every
        // save gets a resolution, and the same value is used for both axes.
        var imageOptions = outputOptions as ImageOutputOptions ?? new ImageOutputOptions();
        saveOptions.ResolutionSettings = new ResolutionSettings(imageOptions.Resolution, imageOptions.Resolution);

        return saveOptions;
    }

    /// <summary>
    /// Decides whether SaveOutput writes one output or one output per page. DjVu and Dcm are listed
    /// here although neither is a save format in GetImageSaveOptions.
    /// </summary>
    private static bool IsMultiPageImageFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Tif:
            case DocumentFormat.DjVu:
            case DocumentFormat.Dcm:
                return true;

            default:
                return false;
        }
    }

    #endregion
}
