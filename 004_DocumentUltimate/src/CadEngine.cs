/*
 * Converts DWG and DXF drawings into PDF, DXF or raster images. Load builds a CadImage of the
 * matching kind and fills it from a disk path or a handler stream through the base Load helper. It
 * also keeps a ConversionContext that Save2 later completes with the output side, so Load must run
 * before Save2. Save2 hands Save3 two callbacks that both end in the stream-based SaveCadImage,
 * which switches on the output format and applies colours from the input options before writing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;

[Engine(DocumentEngine.Cad)]
class CadEngine : ConversionEngine
{
    /// <summary>
    /// Drawing created by Load and used by every save until Dispose releases it.
    /// </summary>
    private CadImage _CadImage;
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

    /// <summary>
    /// Only Dwg and Dxf pass CanLoad, so the default branch is reached only if Load is given some
    /// other format.
    /// </summary>
    private static CadImage CreateCadImage(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Dwg:
                return new DWGImage();
            case DocumentFormat.Dxf:
                return new CadImage();
            default:
                return new HPGLImage();
        }
    }

    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };

        // The image is created inside each callback, so it exists only after whichever path the
        // base helper chooses has run.
        Load(
            _conversionContext,
            path => { _CadImage = CreateCadImage(inputContext.Format); _CadImage.LoadFromFile(path); },
            stream => { _CadImage = CreateCadImage(inputContext.Format); _CadImage.LoadFromStream(stream); }
        );

        // PDF output below exports only the current layout, so this choice decides which layout
        // ends up in the PDF.
        _CadImage.SetCurrentLayout(_CadImage.DefaultLayoutIndex);
    }

    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;

        return Save3(
            _conversionContext,
            SaveCadImageToFile,
            SaveCadImageToStream
        );
    }

    public override void Dispose()
    {
        // Clearing the field makes a second Dispose call a no-op.
        if (_CadImage != null)
        {
            _CadImage.Dispose();
            _CadImage = null;
        }
    }

    private void SaveCadImageToFile(string path)
    {
        SaveCadImage(_CadImage, path, _conversionContext);
    }

    private void SaveCadImageToStream(Stream stream)
    {
        SaveCadImage(_CadImage, stream, _conversionContext);
    }

    private static void SaveCadImage(CadImage cadImage, string path, ConversionContext conversionContext)
    {
        // FileMode.Create replaces any existing file; the file is closed once the stream overload
        // returns.
        using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
        {
            SaveCadImage(cadImage, fileStream, conversionContext);
        }
    }

    private static void SaveCadImage(CadImage cadImage, Stream stream, ConversionContext conversionContext)
    {
        // Output formats outside the cases below write nothing to the stream.
        switch (conversionContext.OutputContext.Format)
        {
            case DocumentFormat.Dxf:
                using (var targetDxfImage = new DXFImage(cadImage))
                {
                    targetDxfImage.SaveToStream(stream);
                }
                break;

            case DocumentFormat.Pdf:
                using (var targetPdfImage = new PDFImage(cadImage))
                {
                    ProcessInputOptions(conversionContext.InputContext.Options, targetPdfImage.Settings);
                    targetPdfImage.Settings.LayoutsExportMode = LayoutsExportMode.Current;
                    // Taking the smaller ratio lets the larger extent set the scale: a drawing
                    // 2170 wide and 1085 high gives min(0.5, 1) = 0.5.
                    targetPdfImage.Settings.XScale = Math.Min(
                        1085d / cadImage.AbsWidth,
                        1085d / cadImage.AbsHeight
                    );
                    targetPdfImage.SaveToStream(stream);
                }
                break;

            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                // Options of any other type, or none, fall back to default ImageOutputOptions.
                var imageOutputOptions = conversionContext.OutputContext.Options as ImageOutputOptions
                    ?? new ImageOutputOptions();

                // Both sides use the same 1085 base scaled by resolution over 96; at a resolution
                // of 192 each is 1085 × 192 / 96 = 2170.
                var width = 1085d * imageOutputOptions.Resolution / 96d;
                var height = 1085d * imageOutputOptions.Resolution / 96d;

                ProcessInputOptions(conversionContext.InputContext.Options, cadImage.Painter.Settings);
                cadImage.Painter.Settings.TTFSmoothing = TTFSmoothing.ForAll;

                cadImage.SaveToStream(
                    stream,
                    ImageHelper.ToImageFormat(conversionContext.OutputContext.Format),
                    new Rect(0, 0, width, height)
                );
                break;
        }
    }

    /// <summary>
    /// Input options that are not CadInputOptions are replaced by defaults before their colours are
    /// copied onto the exporter or painter settings.
    /// </summary>
    private static void ProcessInputOptions(InputOptions inputOptions, Settings settings)
    {
        var cadInputOptions = inputOptions as CadInputOptions ?? new CadInputOptions();

        settings.BackgroundColor = cadInputOptions.RenderBackgroundColor.ToArgb();

        // A given foreground colour is used as is. Without one, the default colour is the RGB
        // inverse of the background at full alpha, so white (255,255,255) yields black (0,0,0).
        if (cadInputOptions.RenderForegroundColor != null)
        {
            settings.DefaultColor = cadInputOptions.RenderForegroundColor.Value.ToArgb();
            settings.DrawMode = DrawMode.LoadedColors;
        }
        else
        {
            var inversedControlColor = Color.FromArgb(
                255,
                255 - cadInputOptions.RenderBackgroundColor.R,
                255 - cadInputOptions.RenderBackgroundColor.G,
                255 - cadInputOptions.RenderBackgroundColor.B
            );

            settings.DefaultColor = inversedControlColor.ToArgb();
        }

        settings.BorderType = BorderType.None;
    }
}
