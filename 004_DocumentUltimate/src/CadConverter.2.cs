/*
 * Converts a CAD drawing read from DWG or DXF into PDF, PostScript, SVG, XAML or a raster image.
 * Load stores the input side of a ConversionContext, reads the drawing through ReadInput from a
 * disk path or a handler stream, and builds the rendering colours from the input options. Save
 * adds the output side to the same context and hands WriteOutput two Render overloads, one taking
 * a path and one taking a stream. Each vector format picks a paper size and gets a transform from
 * GetTransform that fits the drawing's bounds onto the page. Load must run before Save, and
 * Dispose releases the drawing.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using GleamTech.DocumentUltimate;

[Engine(DocumentEngine.Cad)]
internal class CadConverter : DocumentConverter
{
    /// <summary>
    /// Set by Load and released by Dispose; graphicsConfig and conversionContext are also set by
    /// Load and read by Save.
    /// </summary>
    private CadDrawing drawing;
    private GraphicsConfig graphicsConfig;
    ConversionContext conversionContext;

    public override bool CanConvert(DocumentFormat loadableFormat, DocumentFormat savableFormat)
    {
        return true;
    }

    public override void Load(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        conversionContext = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // A DWG input uses DwgReader and every other format uses DxfReader; ReadInput calls the
        // path lambda when there is no input handler, and the stream lambda otherwise.
        ReadInput(conversionContext, path => drawing = inputOptions.FormatInfo.Value == DocumentFormat.Dwg ?
            DwgReader.Read(path) : DxfReader.Read(path), stream => drawing = inputOptions.FormatInfo.Value == DocumentFormat.Dwg ?
            DwgReader.Read(stream) : DxfReader.Read(stream));

        // The as cast yields null for options that are not CadInputOptions, and
        // CreateGraphicsConfig then falls back to default options.
        graphicsConfig = CreateGraphicsConfig(inputOptions as GleamTech.DocumentUltimate.CadInputOptions);
    }

    public override string[] Save(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        // conversionContext is only created in Load, so Save depends on a prior Load call.
        conversionContext.OutputFile = outputFile;
        conversionContext.OutputOptions = outputOptions;
        conversionContext.OutputHandler = outputHandler;

        return WriteOutput(conversionContext, path => Render(drawing, graphicsConfig, path, outputOptions.Format),
            stream => Render(drawing, graphicsConfig, stream, outputOptions.Format));
    }

    public override void Dispose()
    {
        // The null check and reset let Dispose run before Load or more than once without error.
        if (drawing != null)
        {
            drawing.Dispose();
            drawing = null;
        }
    }

    private static void Render(CadDrawing model, GraphicsConfig graphicsConfig, string path, DocumentFormat format)
    {
        // FileMode.Create replaces an existing file, and the using block closes it once the stream
        // overload finishes.
        using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            Render(model, graphicsConfig, fileStream, format);
    }

    private static void Render(CadDrawing model, GraphicsConfig graphicsConfig, Stream stream, DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
                {
                    // PDF pages use Letter size while PostScript and SVG use A4; EndDocument runs
                    // after the single page has been drawn.
                    PaperSize paperSize = PaperSizes.GetPaperSize(PaperKind.Letter);
                    PdfWriter pdfRenderer = new PdfWriter(stream);
                    pdfRenderer.DrawPage(model, graphicsConfig,
                        GetTransform(model, paperSize, DocumentFormat.Pdf), paperSize);
                    pdfRenderer.EndDocument();
                }
                break;

            case DocumentFormat.Ps:
                {
                    PaperSize paperSize = PaperSizes.GetPaperSize(PaperKind.A4);
                    PostScriptWriter psRenderer = new PostScriptWriter(stream, paperSize);
                    psRenderer.Draw(model, graphicsConfig,
                        GetTransform(model, paperSize, DocumentFormat.Ps));
                }
                break;

            case DocumentFormat.Svg:
                {
                    PaperSize paperSize = PaperSizes.GetPaperSize(PaperKind.A4);
                    SvgWriter svgRenderer = new SvgWriter(stream, paperSize);
                    svgRenderer.LineWidth = 1f;
                    svgRenderer.Draw(model, graphicsConfig,
                        GetTransform(model, paperSize, DocumentFormat.Svg));
                }
                break;

            case DocumentFormat.Xaml:
                {
                    XamlDrawer wpfRenderer;
                    // The drawing is wrapped in a Page root that declares the WPF XAML namespaces,
                    // with a Canvas child; the two WriteEndElement calls close Canvas and then
                    // Page before the writer is disposed.
                    using (var xmlTw = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8))
                    {
                        xmlTw.Formatting = System.Xml.Formatting.Indented;
                        xmlTw.WriteStartElement("Page");
                        xmlTw.WriteAttributeString("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                        xmlTw.WriteAttributeString("xmlns:x", "http://schemas.microsoft.com/winfx/2006/xaml");
                        xmlTw.WriteStartElement("Canvas");

                        wpfRenderer = new XamlDrawer(xmlTw);
                        wpfRenderer.Draw(model, graphicsConfig,
                            GetTransform(model, null, DocumentFormat.Xaml));

                        xmlTw.WriteEndElement();
                        xmlTw.WriteEndElement();
                    }
                }
                break;

            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                {
                    // Raster output is drawn with the identity transform into a bitmap sized from
                    // the drawing, then the inner switch picks the encoder; the bitmap is disposed
                    // after encoding.
                    using (Bitmap bitmap = ImageEncoder.CreateAutoSizedBitmap(model, Transform.Identity, graphicsConfig))
                    {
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
                }
                break;

            case DocumentFormat.DjVu:
            case DocumentFormat.Dcm:
            case DocumentFormat.Emf:
            case DocumentFormat.Psd:
            case DocumentFormat.Jp2:
            case DocumentFormat.Jxr:
            case DocumentFormat.WebP:
                break;
        }
    }

    private static GraphicsConfig CreateGraphicsConfig(CadInputOptions cadInputOptions)
    {
        if (cadInputOptions == null)
            cadInputOptions = new CadInputOptions();

        // The background colour is always converted, while the foreground goes through a nullable
        // cast; default(ColorMode) is the enum's zero value.
        return new GraphicsConfig((RgbColor)cadInputOptions.RenderBackgroundColor, default(ColorMode))
        {
            FixedForegroundColor = (RgbColor?)cadInputOptions.RenderForegroundColor
        };
    }

    private static Transform GetTransform(CadDrawing model, PaperSize paperSize, DocumentFormat format)
    {
        // All cases except the fallback map three points of the drawing's bounding box onto the
        // page: Corner1, Corner2 and a view point on the top edge, which pins where the top of the
        // drawing lands.
        BoundsCalculator bsc = new BoundsCalculator();
        bsc.GetBounds(model);

        var b = bsc.Bounds;

        switch (format)
        {
            case DocumentFormat.Pdf:
            {
                // PaperSize measures in hundredths of an inch, so the PDF case works in inches and
                // multiplies by 72 to get points; for an 850 by 1100 paper with a 0.5 inch margin,
                // the corners land at (36,36) and (576,756), and the top-centre view point lands
                // at (306,756).
                float width = paperSize.Width / 100f;
                float height = paperSize.Height / 100f;

                float mgn = 0.5f;

                return TransformFactory.GetScaleTransform(
                    b.Corner1,
                    b.Corner2,
                    new Point3(b.Center.X, b.Corner2.Y), // view
                    new Point3(new Vector3(mgn, mgn) * 72), //corner 1
                    new Point3(new Vector3(width - mgn, height - mgn) * 72), //corner 2
                    new Point3(new Vector3(width / 2, height - mgn) * 72)); //corner 3
            }

            case DocumentFormat.Ps:
            {
                // The PostScript case converts directly to points and uses a 50 point margin; for
                // an 850 wide paper this gives a width of 612, so Corner2 lands at x = 562.
                float width = paperSize.Width * 72 / 100f;
                float height = paperSize.Height * 72 / 100f;

                const float mgn = 50;

                return TransformFactory.GetScaleTransform(
                    b.Corner1,
                    b.Corner2,
                    new Point3(b.Center.X, b.Corner2.Y), // view
                    new Point3(mgn, mgn), //corner 1
                    new Point3(width - mgn, height - mgn), //corner 2
                    new Point3(width / 2, height - mgn)); //corner 3
            }

            case DocumentFormat.Svg:
            {
                // Multiplying by 2.54 turns hundredths of an inch into tenths of a millimetre, so
                // 850 becomes 2159. Because SVG y grows downward, Corner1 maps near the bottom and
                // the top-centre view point maps to y = 200.
                float width = paperSize.Width * 0.0254f * 100;
                float height = paperSize.Height * 0.0254f * 100;

                const float mgn = 200;

                return TransformFactory.GetScaleTransform(
                    b.Corner1,
                    b.Corner2,
                    new Point3(b.Center.X, b.Corner2.Y), // view
                    new Point3(mgn, height - mgn), //corner 1
                    new Point3(width - mgn, mgn), //corner 2
                    new Point3(width / 2, mgn)); //corner 3
            }

            case DocumentFormat.Xaml:
                // XAML flips y in the same way inside the 800 box: the drawing's top-left corner,
                // (Corner1.X, Corner2.Y), goes to the origin and Corner2 goes to (800,0).
                return TransformFactory.GetScaleTransform(
                    b.Corner1,
                    b.Corner2,
                    new Point3(b.Corner1.X, b.Corner2.Y), // view
                    new Point3(0, 800), //corner 1
                    new Point3(800, 0), //corner 2
                    new Point3(0, 0)); //corner 3
                
            default:
                return Transform.Identity;
        }
    }
}
