/*
 * Converts DWG and DXF drawings to PDF, DXF or raster images. Load builds a CadImage that matches
 * the input format from a path or a stream, then selects its default layout. Save2 stores the
 * output context in the shared ConversionContext and passes SaveToFile and SaveToStream to
 * SaveOutput. Both callbacks end in the static SaveCadImage, which picks a writer by output
 * format. The image and context are kept in fields between calls, so Load must run before Save2,
 * and Dispose releases the image.
 */
using System;
using System.IO;
using System.Drawing;
using GleamTech.DocumentUltimate;

[EngineNameAttribute(DocumentEngine.Cad)]
internal class CadConverter : ConversionEngine
{
    private CadImage _cadImage;
    private ConversionContext _conversionContext;

    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Dwg:
            case DocumentFormat.Dxf:
                return true;
        }

        return false;
    }

    public override bool CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Dxf:
            case DocumentFormat.Tif:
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
        _conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };

        // LoadInput runs the callback that matches how the input is supplied. Each callback
        // creates a new CadImage for the input format before loading, so every Load replaces
        // _cadImage.
        LoadInput(_conversionContext, path =>
        {
            _cadImage = CreateCadImage(inputContext.Format);

            _cadImage.LoadFromFile(path);
        }, stream =>
        {
            _cadImage = CreateCadImage(inputContext.Format);

            _cadImage.LoadFromStream(stream);
        });

        // Selects the drawing's default layout, so later exports render that layout; the PDF
        // export is limited to the current layout.
        _cadImage.SetCurrentLayout(_cadImage.DefaultLayoutIndex);
    }

    public override string[] Save2(OutputContext outputContext)
    {
        // Requires Load to have run first, because Load creates _conversionContext.
        _conversionContext.OutputContext = outputContext;

        return SaveOutput(_conversionContext, SaveToFile, SaveToStream);
    }

    public override void Dispose()
    {
        // Setting the field to null makes a second Dispose call do nothing.
        if (_cadImage != null)
        {
            _cadImage.Dispose();
            _cadImage = null;
        }
    }

    /// <summary>
    /// DWG gets DwgImage and DXF gets the base CadImage; the GenericCadImage fallback is reached
    /// only for formats that CanLoad rejects.
    /// </summary>
    private static CadImage CreateCadImage(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Dwg:
                return new DwgImage();

            case DocumentFormat.Dxf:
                return new CadImage();

            default:
                return new GenericCadImage();
        }
    }

    private static void SaveCadImage(CadImage cadImage, string path, ConversionContext conversionContext)
    {
        // FileMode.Create overwrites any existing file at path, and the stream is closed once the
        // writer finishes.
        using (var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            SaveCadImage(cadImage, stream, conversionContext);
    }

    private static void SaveCadImage(CadImage cadImage, Stream stream, ConversionContext conversionContext)
    {
        // Output formats outside these cases write nothing to the stream.
        switch (conversionContext.OutputContext.Format)
        {
            case DocumentFormat.Dxf:
                using (var dxfWritableImage = new DxfWriter(cadImage))
                    ((ICadWriter) dxfWritableImage).SaveToStream(stream);
                break;

            case DocumentFormat.Pdf:
                using (var pdfWritableImage = new PdfExporter(cadImage))
                {
                    ApplyRenderSettings(conversionContext.InputContext.Options, pdfWritableImage.Settings);

                    ((PdfExportSettings) pdfWritableImage.Settings).LayoutsExportMode = LayoutExportMode.eExportCurrent;

                    // XScale is the smaller of 1085 divided by the drawing's width and 1085
                    // divided by its height, so the larger side sets the scale; a 2170 by 1000
                    // drawing gets min(0.5, 1.085) = 0.5.
                    var maxDimensions = 1085d;
                    ((PdfExportSettings) pdfWritableImage.Settings).XScale = Math.Min(maxDimensions / cadImage.AbsWidth, maxDimensions / cadImage.AbsHeight);
                    ((ICadWriter) pdfWritableImage).SaveToStream(stream);
                }
                break;

            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                var outputImageOptions = conversionContext.OutputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                // The bound scales with output resolution relative to 96 dpi: at 192 dpi both
                // limits are 1085 * 192 / 96 = 2170.
                var maxWidth = 1085d * outputImageOptions.Resolution / 96d;
                var maxHeight = 1085d * outputImageOptions.Resolution / 96d;

               
                // Render settings are written to the image's own painter, so they must be set
                // before SaveToStream reads them.
                ApplyRenderSettings(conversionContext.InputContext.Options, cadImage.Painter.Settings);

                cadImage.Painter.Settings.TTFSmoothing = TtfSmoothing.TextSmoothing;

                cadImage.SaveToStream(stream, ImageTools.GetImageFormat(conversionContext.OutputContext.Format), new CadRectangle(0, 0, maxWidth, maxHeight));
                break;
        }
    }

    private void SaveToFile(string path)
    {
        SaveCadImage(_cadImage, path, _conversionContext);
    }

    private void SaveToStream(Stream stream)
    {
        SaveCadImage(_cadImage, stream, _conversionContext);
    }

    private static void ApplyRenderSettings(InputOptions inputOptions, RenderSettings settings)
    {
        // Missing or non-CAD input options fall back to a default CadInputOptions.
        var options = inputOptions as CadInputOptions ?? new CadInputOptions();

        settings.BackgroundColor = options.RenderBackgroundColor.ToArgb();

        // An explicit foreground colour becomes the default drawing colour, together with
        // DrawMode.Black.
        if (options.RenderForegroundColor != null)
        {
            settings.DefaultColor = options.RenderForegroundColor.Value.ToArgb();
            settings.DrawMode = DrawMode.Black;
        }
        else
        {
            // Without a foreground colour, the default colour is the opaque RGB inverse of the
            // background: white 255,255,255 gives black 0,0,0.
            var invertedColor = Color.FromArgb(255, 255 - options.RenderBackgroundColor.R, 255 - options.RenderBackgroundColor.G, 255 - options.RenderBackgroundColor.B);
            settings.DefaultColor = invertedColor.ToArgb();
        }

        settings.BorderType = BorderType.NoBorder;
    }
}
