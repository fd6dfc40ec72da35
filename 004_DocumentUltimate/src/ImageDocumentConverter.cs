/*
 * Loads raster, vector, multi-page and medical images and writes them to image formats or Pdf.
 * Load picks a loader by input format and keeps the image together with a conversion context.
 * Save2 needs both, so Load must run first. For Pdf from Tif, Dcm, Psd or WebP, pages or frames
 * become GDI bitmaps that are handed to the Pdf engine. Other outputs use options from
 * GetOrAddImageOptions. A multi-page source saved to a single-page format is written one page per
 * output through SavePages.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;
using GleamTech.IO;

[Engine(DocumentEngine.Imaging)]
internal class ImageDocumentConverter : ConversionEngine
{
    /// <summary>
    /// Save2 casts this to TifImage, DjVuDocument or DicomImage according to the input format, so
    /// each loader must produce the matching type.
    /// </summary>
    private Image2 _image;
    /// <summary>
    /// Created by Load. Save2 stores the output context in it and reads the input format back from
    /// it.
    /// </summary>
    private ConversionContext _conversionContext;

    #region ConversionEngine

    /// <summary>
    /// DjVu, Dcm and Emf can be read but CanSave excludes them, so they act only as sources.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Tif:
            case DocumentFormat.DjVu:
            case DocumentFormat.Dcm:
            case DocumentFormat.Emf:
            case DocumentFormat.Wmf:
            case DocumentFormat.Svg:
            case DocumentFormat.Psd:
            case DocumentFormat.Jpg:
            case DocumentFormat.Jp2:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.WebP:
            case DocumentFormat.Bmp:
                return true;

            default:
                return false;
        }
    }

    public override bool CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Tif:
            case DocumentFormat.Wmf:
            case DocumentFormat.Svg:
            case DocumentFormat.Psd:
            case DocumentFormat.Jpg:
            case DocumentFormat.Jp2:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.WebP:
            case DocumentFormat.Bmp:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Only eight source formats may become Pdf, so a Jpg or Png source cannot. Svg output accepts
    /// Svg, Emf or Wmf sources, and Wmf output accepts only Emf or Wmf. Every other pair is decided
    /// by the base rule.
    /// </summary>
    public override bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
    {
        switch (saveFormat)
        {
            case DocumentFormat.Pdf:
                switch (loadFormat)
                {
                    case DocumentFormat.Tif:
                    case DocumentFormat.DjVu:
                    case DocumentFormat.Dcm:
                    case DocumentFormat.Emf:
                    case DocumentFormat.Wmf:
                    case DocumentFormat.Svg:
                    case DocumentFormat.Psd:
                    case DocumentFormat.WebP:
                        return true;
                }
                
                return false;

            case DocumentFormat.Svg:
                if (loadFormat == DocumentFormat.Svg || loadFormat == DocumentFormat.Emf || loadFormat == DocumentFormat.Wmf)
                    return true;
                return false;

            case DocumentFormat.Wmf:
                if (loadFormat == DocumentFormat.Emf || loadFormat == DocumentFormat.Wmf)
                    return true;
                return false;

            default:
                return base.CanConvert(loadFormat, saveFormat);
        }
    }

    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext {InputContext = inputContext};

        // Tif and DjVu go through LoadImage, which copies a stream into memory first. Dcm is built
        // as a DicomImage. Every other format, raster ones included, goes through LoadSvgImage,
        // which passes a stream on as it is.
        switch (inputContext.Format)
        {
            case DocumentFormat.Tif:
            case DocumentFormat.DjVu:
                Load(_conversionContext, LoadImage, LoadImage);
                break;

            case DocumentFormat.Dcm:
                Load(_conversionContext, LoadDicomImage, LoadDicomImage);
                break;

            default:
                Load(_conversionContext, LoadSvgImage, LoadSvgImage);
                break;
        }
    }

    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;

        // Tif, Dcm, Psd and WebP sources reach Pdf through GDI bitmaps. Other Pdf sources leave
        // this switch and are saved further down with PdfOptions.
        if (outputContext.Format == DocumentFormat.Pdf)
        {
            switch (_conversionContext.InputContext.Format)
            {
                case DocumentFormat.Tif:
                    var tifImage = (TifImage)_image;
                    // Select is lazy. Each frame is rendered only when the Pdf engine enumerates
                    // the sequence, and enumerating it twice renders every frame twice.
                    var tifFrames = tifImage.Frames.Select(frame => RenderTifFrame(frame));

                    return Save3(_conversionContext,
                        outputPath => PortableDocumentEngine.ConvertBitmaps(tifFrames, outputPath, _conversionContext.InputContext.Format),
                        outputStream => PortableDocumentEngine.ConvertBitmaps(tifFrames, outputStream, _conversionContext.InputContext.Format));

                case DocumentFormat.Dcm:
                    var dicomImage = (DicomImage)_image;
                    // DICOM pages are rendered lazily in the same way, one bitmap per page.
                    var dicomPages = dicomImage.DicomPages.Select(page => RenderDicomPage(page));

                    return Save3(_conversionContext,
                        outputPath => PortableDocumentEngine.ConvertBitmaps(dicomPages, outputPath, _conversionContext.InputContext.Format),
                        outputStream => PortableDocumentEngine.ConvertBitmaps(dicomPages, outputStream, _conversionContext.InputContext.Format));

                case DocumentFormat.Psd:
                case DocumentFormat.WebP:
                    // Psd and WebP give a single Pdf page, converted whole into one GDI bitmap and
                    // wrapped in a one-item array.
                    var bitmap = (Bitmap)GdiConverter.ToGdiImage(_image);

                    return Save3(_conversionContext,
                        outputPath => PortableDocumentEngine.ConvertBitmaps(new[] {bitmap}, outputPath, _conversionContext.InputContext.Format),
                        outputStream => PortableDocumentEngine.ConvertBitmaps(new[] {bitmap}, outputStream, _conversionContext.InputContext.Format));
            }
        }

        // Built once and shared by every page that SavePages writes below.
        var imageOptions = GetOrAddImageOptions(_image, _conversionContext.InputContext, outputContext);

        // A multi-page source going to a format without multiple pages, such as Png, is saved page
        // by page. SavePages receives the range "all" and the page count, for example 3 for a
        // three-frame Tif.
        if (!IsMultipleFormat(outputContext.Format))
        {
            switch (_conversionContext.InputContext.Format)
            {
                case DocumentFormat.Tif:
                    var tifImage = (TifImage)_image;

                    return SavePages(_conversionContext, 
                        new PageRange("all"), tifImage.Frames.Length,
                        (pageNumber, outputPath) =>
                        {
                            // Page numbers are one-based, so page 1 selects Frames[0]. Setting the
                            // active frame decides which frame Save writes.
                            tifImage.ActiveFrame = tifImage.Frames[pageNumber - 1];
                            tifImage.Save(outputPath, imageOptions);
                        },
                        (pageNumber, outputStream) =>
                        {
                            tifImage.ActiveFrame = tifImage.Frames[pageNumber - 1];
                            tifImage.Save(outputStream, imageOptions);
                        });

                case DocumentFormat.DjVu:
                    var djvuImage = (DjVuDocument)_image;

                    return SavePages(_conversionContext, 
                        new PageRange("all"), djvuImage.Pages.Length,
                        (pageNumber, outputPath) =>
                        {
                            // Same page-by-page pattern as Tif. ActivePage picks the DjVu page
                            // that Save writes.
                            djvuImage.ActivePage = djvuImage.Pages[pageNumber - 1];
                            djvuImage.Save(outputPath, imageOptions);
                        },
                        (pageNumber, outputStream) =>
                        {
                            djvuImage.ActivePage = djvuImage.Pages[pageNumber - 1];
                            djvuImage.Save(outputStream, imageOptions);
                        });

                case DocumentFormat.Dcm:
                    var dicomImage = (DicomImage)_image;

                    return SavePages(_conversionContext, 
                        new PageRange("all"), dicomImage.DicomPages.Length,
                        (pageNumber, outputPath) =>
                        {
                            // DICOM follows the same pattern. Page n selects DicomPages[n - 1].
                            dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1];
                            dicomImage.Save(outputPath, imageOptions);
                        },
                        (pageNumber, outputStream) =>
                        {
                            dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1];
                            dicomImage.Save(outputStream, imageOptions);
                        });
            }
        }

        // Reached by single-page sources, by Tif output, and by Pdf from DjVu, Emf, Wmf or Svg.
        // The whole image is saved in one call.
        return Save3(_conversionContext,
            outputPath => _image.Save(outputPath, imageOptions),
            outputStream => _image.Save(outputStream, imageOptions));
    }

    /// <summary>
    /// Disposal goes through the IDisposableDocument cast. Clearing the field makes a second
    /// Dispose do nothing.
    /// </summary>
    public override void Dispose()
    {
        if (_image != null)
        {
            ((IDisposableDocument)_image).Dispose();
            _image = null;
        }
    }

    #endregion

    private void LoadImage(string path)
    {
        _image = Image2.Load(path);
    }

    /// <summary>
    /// The caller's stream is copied into memory first. LoadSvgImage, by contrast, passes the
    /// stream on directly.
    /// </summary>
    private void LoadImage(Stream stream)
    {
        _image = Image2.Load(stream.ToMemoryStream());
    }

    private void LoadDicomImage(string path)
    {
        _image = new DicomImage(path);
    }

    private void LoadDicomImage(Stream stream)
    {
        // The DICOM constructor is also given an in-memory copy of the stream rather than the
        // stream itself.
        _image = new DicomImage(stream.ToMemoryStream());
    }

    private void LoadSvgImage(string path)
    {
        _image = Image2.Load(path);
    }

    private void LoadSvgImage(Stream stream)
    {
        _image = Image2.Load(stream);
    }

    /// <summary>
    /// The page is drawn unscaled onto a black canvas of the same size, so any area the page leaves
    /// uncovered stays black. The canvas is then converted to a GDI bitmap, and the blank image is
    /// disposed on return.
    /// </summary>
    private static Bitmap RenderDicomPage(DicomPage dicomPage)
    {
        using (var blankImage = new BlankBitmapImage(dicomPage.Width, dicomPage.Height))
        {
            var graphics = new Graphics2(blankImage);
            graphics.FillRectangle(new SolidBrush(Color2.Black), blankImage.Bounds);
            graphics.DrawImageUnscaled(dicomPage, 0, 0);
            return (Bitmap)GdiConverter.ToGdiImage(blankImage);
        }
    }

    /// <summary>
    /// Copies the frame's pixels over its own bounds into an equally sized blank bitmap, then
    /// converts that bitmap to GDI for the Pdf engine.
    /// </summary>
    private static Bitmap RenderTifFrame(TifFrame tifFrame)
    {
        using (var blankImage = new BlankBitmapImage(tifFrame.Width, tifFrame.Height))
        {
            var pixels = tifFrame.LoadPixels(tifFrame.Bounds);
            blankImage.SavePixels(tifFrame.Bounds, pixels);
            return (Bitmap)GdiConverter.ToGdiImage(blankImage);
        }
    }

    /// <summary>
    /// Works in three steps: the options type comes from the output format, rasterization or
    /// multi-page settings come from the input format, and resolution comes from the output
    /// options.
    /// </summary>
    private static ImageOptionsBase GetOrAddImageOptions(Image2 image, InputContext inputContext, OutputContext outputContext)
    {
        ImageOptionsBase result;

        switch (outputContext.Format)
        {
            case DocumentFormat.Pdf:
                result = new ImagingEngine.ImageOptions.PdfOptions();
                break;
            
            case DocumentFormat.Tif:
                result = new TiffOptions(TiffCompression.Lzw);
                break;

            case DocumentFormat.Wmf:
                result = new WmfOptions();
                break;

            case DocumentFormat.Svg:
                result = new ImagingEngine.ImageOptions.SvgOptions();
                break;

            case DocumentFormat.Psd:
                result = new PsdOptions();
                break;

            case DocumentFormat.Jpg:
                result = new JpgOptions();
                break;

            case DocumentFormat.Jp2:
                result = new Jp2Options {Codec = Jp2Codec.Jp2};
                break;

            case DocumentFormat.Png:
                result = new PngOptions();
                break;

            case DocumentFormat.Gif:
                result = new GifOptions();
                break;

            case DocumentFormat.WebP:
                result = new WebPOptions();
                break;

            case DocumentFormat.Bmp:
                result = new BmpOptions();
                break;

            default:
                // Any output format not listed, such as Emf, DjVu or Dcm, throws here.
                throw new Exception("Not supported image save format.");
        }

        // Vector sources rasterize onto a page the size of the source image, so an 800×600 Svg
        // gives an 800×600 page. DjVu gets multi-page options, and other sources keep the
        // defaults.
        switch (inputContext.Format)
        {
            case DocumentFormat.Svg:
                result.VectorRasterizationOptions = new ImagingEngine.ImageOptions.SvgRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height
                };
                break;

            case DocumentFormat.Emf:
                result.VectorRasterizationOptions = new ImagingEngine.ImageOptions.EmfRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height
                };
                break;

            case DocumentFormat.Wmf:
                result.VectorRasterizationOptions = new ImagingEngine.ImageOptions.WmfRasterizationOptions
                {
                    PageWidth = image.Width,
                    PageHeight = image.Height
                };
                break;

            case DocumentFormat.DjVu:
                result.MultiPageOptions = new DjVuMultiPageOptions();
                break;
        }

        // When the output options are not ImageOutputOptions, a default instance supplies the
        // resolution. The one value is used for both axes.
        var convertOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
        result.ResolutionSettings = new ResolutionSettings(convertOptions.Resolution, convertOptions.Resolution);

        return result;
    }

    /// <summary>
    /// Formats that can hold several pages. Save2 splits a multi-page source only when the output
    /// format is not one of these.
    /// </summary>
    private static bool IsMultipleFormat(DocumentFormat format)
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
}
