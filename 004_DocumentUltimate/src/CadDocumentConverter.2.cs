/*
 * Converts DWG or DXF drawings into PDF, PostScript, SVG, XAML or raster images. LoadInput reads
 * the drawing into a model, builds a render configuration from the input options, and keeps both
 * along with a conversion context. SaveOutput adds the output details to that same context and
 * renders the stored model, so it needs LoadInput to have run first. Each vector format gets a
 * scale transform that maps the drawing's bounding box onto a page. Raster formats render an
 * auto-sized bitmap and pass it to an encoder. Dispose releases the model.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Xml;
using GleamTech.DocumentUltimate;

[DocumentEngineAttribute(DocumentEngine.Cad)]
internal class CadDocumentConverter : ConverterBase
{
    /// <summary>
    /// Filled by LoadInput, read by SaveOutput and released by Dispose.
    /// </summary>
    private DrawingModel model;
    private RenderConfig renderConfig;
    /// <summary>
    /// Created only in LoadInput; SaveOutput writes into it without a null check, so calling
    /// SaveOutput first throws a NullReferenceException.
    /// </summary>
    private ConversionContext context;

    public override bool IsInputFormat(DocumentFormat format)
    {
        return format == DocumentFormat.Dwg || format == DocumentFormat.Dxf;
    }

    public override bool CanWriteFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Tif:
            case DocumentFormat.Ps:
            case DocumentFormat.Svg:
            case DocumentFormat.Xaml:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                return true;
            default:
                return false;
        }
    }

    public override void LoadInput(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        context = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // Supplies both a path reader and a stream reader, so the base class can read the input
        // through either one.
        ConverterBase.LoadInput(
            context,
            path =>
            {
                // Any format other than Dwg goes to the DXF reader; IsInputFormat only accepts Dwg
                // and Dxf.
                model = inputOptions.FormatInfo.Value == DocumentFormat.Dwg
                    ? DwgReader.Read(path)
                    : DxfReader.Read(path);
            },
            stream =>
            {
                model = inputOptions.FormatInfo.Value == DocumentFormat.Dwg
                    ? DwgReader.Read(stream)
                    : DxfReader.Read(stream);
            });

        // The `as` cast yields null for options that are not CAD options, and CreateRenderConfig
        // then falls back to defaults.
        renderConfig = CreateRenderConfig(inputOptions as CadInputOptions);
    }

    public override string[] SaveOutput(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        context.OutputFile = outputFile;
        context.OutputOptions = outputOptions;
        context.OutputHandler = outputHandler;

        return ConverterBase.SaveOutput(
            context,
            path => WriteOutput(model, renderConfig, path, outputOptions.Format),
            stream => WriteOutput(model, renderConfig, stream, outputOptions.Format));
    }

    public override void Dispose()
    {
        if (model != null)
        {
            model.Dispose();
            // Clearing the field makes a second Dispose call do nothing.
            model = null;
        }
    }

    private static void WriteOutput(DrawingModel model, RenderConfig graphicsConfig, string path, DocumentFormat format)
    {
        // FileMode.Create truncates an existing file, and the stream is closed once rendering
        // finishes.
        using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
        {
            WriteOutput(model, graphicsConfig, fileStream, format);
        }
    }

    private static void WriteOutput(DrawingModel model, RenderConfig graphicsConfig, Stream stream, DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
                {
                    // PDF output uses a Letter page, while PostScript and SVG use A4.
                    PaperSize paperSize = PaperSizes.GetPaperSize(PaperKind.Letter);
                    PdfPageWriter pdfWriter = new PdfPageWriter(stream);
                    pdfWriter.DrawPage(model, graphicsConfig, GetTransform(model, paperSize, DocumentFormat.Pdf), paperSize);
                    // The drawing is written as a single page before the document is closed.
                    pdfWriter.EndDocument();
                    return;
                }
            case DocumentFormat.Ps:
                {
                    PaperSize paperSize = PaperSizes.GetPaperSize(PaperKind.A4);
                    new PostScriptWriter(stream, paperSize).Draw(model, graphicsConfig, GetTransform(model, paperSize, DocumentFormat.Ps));
                    return;
                }
            case DocumentFormat.Svg:
                {
                    PaperSize paperSize = PaperSizes.GetPaperSize(PaperKind.A4);
                    new SvgWriter(stream, paperSize) { LineWidth = 1f }.Draw(model, graphicsConfig, GetTransform(model, paperSize, DocumentFormat.Svg));
                    return;
                }
            case DocumentFormat.Xaml:
                // The result is a Page root in the WPF XAML namespaces, holding one Canvas that
                // receives the drawing.
                using (XmlTextWriter xmlWriter = new XmlTextWriter(stream, Encoding.UTF8))
                {
                    xmlWriter.Formatting = Formatting.Indented;
                    xmlWriter.WriteStartElement("Page");
                    xmlWriter.WriteAttributeString("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                    xmlWriter.WriteAttributeString("xmlns:x", "http://schemas.microsoft.com/winfx/2006/xaml");
                    xmlWriter.WriteStartElement("Canvas");
                    // No paper size is passed because the XAML transform uses a fixed 800 by 800
                    // box.
                    new XamlWriter(xmlWriter).Draw(model, graphicsConfig, GetTransform(model, null, DocumentFormat.Xaml));
                    // Closes Canvas and then Page, in nesting order.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                return;
            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                // The bitmap size comes from the drawing itself, so the identity transform is used
                // and GetTransform is not called.
                using (Bitmap bitmap = ImageEncoder.CreateAutoSizedBitmap(model, Transform2D.Identity, graphicsConfig))
                {
                    // Only the five raster formats reach this point, so every one of them has a
                    // case.
                    switch (format)
                    {
                        case DocumentFormat.Bmp:
                            ImageEncoder.EncodeImageToBmp(bitmap, stream);
                            break;
                        case DocumentFormat.Gif:
                            ImageEncoder.EncodeImageToGif(bitmap, stream);
                            break;
                        case DocumentFormat.Tif:
                            ImageEncoder.EncodeImageToTiff(bitmap, stream);
                            break;
                        case DocumentFormat.Png:
                            ImageEncoder.EncodeImageToPng(bitmap, stream);
                            break;
                        case DocumentFormat.Jpg:
                            ImageEncoder.EncodeImageToJpeg(bitmap, stream);
                            break;
                    }
                }
                return;
        }
    }

    private static RenderConfig CreateRenderConfig(CadInputOptions cadInputOptions)
    {
        if (cadInputOptions == null)
        {
            cadInputOptions = new CadInputOptions();
        }

        // A missing foreground color leaves FixedForegroundColor null; a set one is converted to a
        // CadColor.
        RenderConfig config = new RenderConfig((CadColor)cadInputOptions.RenderBackgroundColor, ColorSource.Default);
        Color? foregroundColor = cadInputOptions.RenderForegroundColor;
        config.FixedForegroundColor = foregroundColor.HasValue
            ? (CadColor?)(CadColor)foregroundColor.Value
            : null;
        return config;
    }

    /// <summary>
    /// Maps the two bounding-box corners and one anchor point of the drawing onto the matching page
    /// points, in the units each writer expects.
    /// </summary>
    private static Transform2D GetTransform(DrawingModel model, PaperSize paperSize, DocumentFormat format)
    {
        BoundsCalculator calculator = new BoundsCalculator();
        calculator.GetBounds(model);
        BoundingBox bounds = calculator.Bounds;
        float width, height, margin;

        switch (format)
        {
            case DocumentFormat.Pdf:
                // PaperSize is measured in hundredths of an inch, so Letter (850 by 1100) becomes
                // 8.5 by 11 inches. With a half-inch margin and a factor of 72, Corner1 maps to
                // (36, 36) points, Corner2 maps to (576, 756), and the drawing's top centre maps
                // to (306, 756).
                width = paperSize.Width / 100f;
                height = paperSize.Height / 100f;
                margin = 0.5f;
                return TransformFactory.GetScaleTransform(
                    bounds.Corner1,
                    bounds.Corner2,
                    new Point3D(bounds.Center.X, bounds.Corner2.Y, 0d),
                    new Point3D(new Vector3D(margin, margin, 0d) * 72d),
                    new Point3D(new Vector3D(width - margin, height - margin, 0d) * 72d),
                    new Point3D(new Vector3D(width / 2d, height - margin, 0d) * 72d));
            case DocumentFormat.Ps:
                // PostScript works in points directly: A4 (827 by 1169) becomes about 595.4 by
                // 841.7 points, with a 50-point margin.
                width = paperSize.Width * 72f / 100f;
                height = paperSize.Height * 72f / 100f;
                margin = 50f;
                return TransformFactory.GetScaleTransform(
                    bounds.Corner1,
                    bounds.Corner2,
                    new Point3D(bounds.Center.X, bounds.Corner2.Y, 0d),
                    new Point3D(margin, margin, 0d),
                    new Point3D(width - margin, height - margin, 0d),
                    new Point3D(width / 2d, height - margin, 0d));
            case DocumentFormat.Svg:
                // Hundredths of an inch times 0.0254 times 100 gives tenths of a millimetre, so A4
                // width 827 becomes about 2100 and the 200 margin is 20 mm. The Y values are
                // swapped relative to PDF because Y runs downward here, which puts the top-centre
                // anchor at y = 200.
                width = paperSize.Width * 0.0254f * 100f;
                height = paperSize.Height * 0.0254f * 100f;
                margin = 200f;
                return TransformFactory.GetScaleTransform(
                    bounds.Corner1,
                    bounds.Corner2,
                    new Point3D(bounds.Center.X, bounds.Corner2.Y, 0d),
                    new Point3D(margin, height - margin, 0d),
                    new Point3D(width - margin, margin, 0d),
                    new Point3D(width / 2d, margin, 0d));
            case DocumentFormat.Xaml:
                // Y is flipped into an 800-unit box, and the drawing's top-left corner (Corner1.X,
                // Corner2.Y) is pinned to the origin.
                return TransformFactory.GetScaleTransform(
                    bounds.Corner1,
                    bounds.Corner2,
                    new Point3D(bounds.Corner1.X, bounds.Corner2.Y, 0d),
                    new Point3D(0d, 800d, 0d),
                    new Point3D(800d, 0d, 0d),
                    new Point3D(0d, 0d, 0d));
            default:
                // Reached only for formats that no caller in this class passes.
                return Transform2D.Identity;
        }
    }
}
