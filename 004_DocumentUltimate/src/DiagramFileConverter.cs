/*
 * Adapts a diagram engine to the document converter contract so that diagram files can be loaded
 * and then written in other formats. Load creates a shared conversion context and gives the base
 * class two factories, one for a file path and one for a stream, each building the engine document
 * with load options picked by input format. Save must run after Load, because it adds the output
 * settings to that same context. SVG and raster images are written one call per page. Every other
 * target is written in one call, using either engine save options or a plain engine file type.
 */
using System;
using System.Linq;
using GleamTech.DocumentUltimate;
using DiagramEngine;

[EngineNamespace(DocumentEngine.Diagram)]
internal class DiagramFileConverter : DocumentConverter
{
    #region Instance Fields

    /// <summary>
    /// Engine document built by one of the Load factories; Save reads it, and Dispose sets it to
    /// null.
    /// </summary>
    private DiagramDocument _diagramDocument;
    /// <summary>
    /// Created in Load and completed with output settings in Save, so Save depends on Load having
    /// run first.
    /// </summary>
    private ConversionContext _conversionContext;

    #endregion

    #region Instance Methods

    /// <summary>
    /// Lists the formats treated as diagram input. Vsd, Vss, Vst and Vdw appear here but not in
    /// CanSaveFormat, so they can be read but are not offered as output.
    /// </summary>
    public override bool IsVisioFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Vsdx:
            case DocumentFormat.Vsdm:
            case DocumentFormat.Vstx:
            case DocumentFormat.Vstm:
            case DocumentFormat.Vssx:
            case DocumentFormat.Vssm:
            case DocumentFormat.Vdx:
            case DocumentFormat.Vsx:
            case DocumentFormat.Vtx:
            case DocumentFormat.Vsd:
            case DocumentFormat.Vss:
            case DocumentFormat.Vst:
            case DocumentFormat.Vdw:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Output formats this converter accepts. Each one has its own case in GetSaveFileFormat, so
    /// none of them falls through to the Visio 2013 drawing default.
    /// </summary>
    public override bool CanSaveFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Vsdx:
            case DocumentFormat.Vsdm:
            case DocumentFormat.Vstx:
            case DocumentFormat.Vstm:
            case DocumentFormat.Vssx:
            case DocumentFormat.Vssm:
            case DocumentFormat.Vdx:
            case DocumentFormat.Vsx:
            case DocumentFormat.Vtx:
            case DocumentFormat.Html:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Both factories build the load options from the same input options, so file and stream input
    /// load with the same settings.
    /// </summary>
    public override void Load(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        _conversionContext = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // The base Load receives the context along with a path factory and a stream factory. Each
        // factory stores its result in _diagramDocument, which is the only way the document
        // reaches Save.
        Load(_conversionContext, filePath => _diagramDocument = new DiagramDocument(filePath, GetLoadOptions(inputOptions)), st => _diagramDocument = new DiagramDocument(st, GetLoadOptions(inputOptions)));
    }

    public override string[] Save(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        _conversionContext.OutputFile = outputFile;
        _conversionContext.OutputOptions = outputOptions;
        _conversionContext.OutputHandler = outputHandler;

        // The result is null for any format that has no case in GetSaveOptions, such as PDF, XPS,
        // HTML and the Visio formats. Those formats take the default branch below and save by file
        // type instead.
        var saveOptions = GetSaveOptions(outputOptions);

        switch (outputOptions.Format)
        {
            // SVG is rendered page by page. The "all" range and the page count let the base Save
            // call the callbacks with 1-based page numbers.
            case DocumentFormat.Svg:
                var svgSaveOptions = (DiagramSvgSaveOptions)saveOptions;

                // One options object is shared by every page. Each callback sets PageIndex
                // immediately before its own Save, which means the page being rendered is
                // whichever index was written last.
                return Save(_conversionContext, new PageRange("all"), _diagramDocument.Pages.Count, (pageNumber, path) =>
                {
                    // Converts the 1-based page number to the engine's 0-based index, so page 3
                    // becomes index 2.
                    svgSaveOptions.PageIndex = pageNumber - 1;
                    _diagramDocument.Save(path, svgSaveOptions);
                }, (pageNumber, stream) =>
                {
                    svgSaveOptions.PageIndex = pageNumber - 1;
                    _diagramDocument.Save(stream, svgSaveOptions);
                });

            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                // GetSaveOptions creates these options with PageCount set to 1, so each callback
                // renders a single page, the one chosen by PageIndex.
                var imageSaveOptions = (DiagramImageSaveOptions)saveOptions;

                return Save(_conversionContext, new PageRange("all"), _diagramDocument.Pages.Count, (pageNumber, path) =>
                {
                    imageSaveOptions.PageIndex = pageNumber - 1;
                    _diagramDocument.Save(path, imageSaveOptions);
                }, (pageNumber, stream) =>
                {
                    imageSaveOptions.PageIndex = pageNumber - 1;
                    _diagramDocument.Save(stream, imageSaveOptions);
                });

            // TIFF lands here together with the document formats. Its options set no PageCount or
            // PageIndex, so the whole document goes out in a single call.
            default:
                return Save(_conversionContext, path =>
                {
                    // Options are used when they exist, which happens for TIFF. Otherwise only the
                    // target file type is passed to the engine.
                    if (saveOptions != null)
                        _diagramDocument.Save(path, saveOptions);
                    else
                        _diagramDocument.Save(path, GetSaveFileFormat(outputOptions));
                },
                stream =>
                {
                    if (saveOptions != null)
                        _diagramDocument.Save(stream, saveOptions);
                    else
                        _diagramDocument.Save(stream, GetSaveFileFormat(outputOptions));
                });
        }
    }

    /// <summary>
    /// Only drops the document reference and leaves the context in place. Any Save after this would
    /// find no document to write.
    /// </summary>
    public override void Dispose()
    {
        _diagramDocument = null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Maps each diagram input format to the engine file type. Any format not listed is loaded as a
    /// Visio 2013 drawing.
    /// </summary>
    private static DiagramFileType GetLoadFileFormat(InputOptions inputOptions)
    {
        switch (inputOptions.Format)
        {
            case DocumentFormat.Vsdx: return DiagramFileType.Visio2013Drawing;
            case DocumentFormat.Vsdm: return DiagramFileType.Visio2013DrawingMacroEnabled;
            case DocumentFormat.Vstx: return DiagramFileType.Visio2013Template;
            case DocumentFormat.Vstm: return DiagramFileType.Visio2013TemplateMacroEnabled;
            case DocumentFormat.Vssx: return DiagramFileType.Visio2013Stencil;
            case DocumentFormat.Vssm: return DiagramFileType.Visio2013StencilMacroEnabled;
            case DocumentFormat.Vdx: return DiagramFileType.VisioXmlDrawing;
            case DocumentFormat.Vsx: return DiagramFileType.VisioXmlStencil;
            case DocumentFormat.Vtx: return DiagramFileType.VisioXmlTemplate;
            case DocumentFormat.Vsd: return DiagramFileType.VisioDrawing;
            case DocumentFormat.Vss: return DiagramFileType.VisioStencil;
            case DocumentFormat.Vst: return DiagramFileType.VisioTemplate;
            case DocumentFormat.Vdw: return DiagramFileType.VisioWebDrawing;
            default: return DiagramFileType.Visio2013Drawing;
        }
    }

    /// <summary>
    /// Every input format takes the same path, so the load options differ only in the file type
    /// given by GetLoadFileFormat.
    /// </summary>
    private static DiagramLoadOptions GetLoadOptions(InputOptions inputOptions)
    {
        switch (inputOptions.Format)
        {
            default:
                var result = new DiagramLoadOptions(GetLoadFileFormat(inputOptions));
                return result;
        }
    }

    private static SaveFileFormat GetSaveFileFormat(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Vsdx: return SaveFileFormat.Visio2013Drawing;
            case DocumentFormat.Vsdm: return SaveFileFormat.Visio2013DrawingMacroEnabled;
            case DocumentFormat.Vstx: return SaveFileFormat.Visio2013Template;
            case DocumentFormat.Vstm: return SaveFileFormat.Visio2013TemplateMacroEnabled;
            case DocumentFormat.Vssx: return SaveFileFormat.Visio2013Stencil;
            case DocumentFormat.Vssm: return SaveFileFormat.Visio2013StencilMacroEnabled;
            case DocumentFormat.Vdx: return SaveFileFormat.VisioXmlDrawing;
            case DocumentFormat.Vsx: return SaveFileFormat.VisioXmlStencil;
            case DocumentFormat.Vtx: return SaveFileFormat.VisioXmlTemplate;
            case DocumentFormat.Pdf: return SaveFileFormat.Pdf;
            case DocumentFormat.Xps: return SaveFileFormat.Xps;
            case DocumentFormat.Html: return SaveFileFormat.Html;
            case DocumentFormat.Tif: return SaveFileFormat.Tiff;
            case DocumentFormat.Svg: return SaveFileFormat.Svg;
            case DocumentFormat.Emf: return SaveFileFormat.Emf;
            case DocumentFormat.Jpg: return SaveFileFormat.Jpeg;
            case DocumentFormat.Png: return SaveFileFormat.Png;
            case DocumentFormat.Gif: return SaveFileFormat.Gif;
            case DocumentFormat.Bmp: return SaveFileFormat.Bmp;
            default: return SaveFileFormat.Visio2013Drawing;
        }
    }

    /// <summary>
    /// Gives SVG and raster targets their own options. Every other format returns null, and Save
    /// then passes just the file type.
    /// </summary>
    private static DiagramSaveOptions GetSaveOptions(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Svg:
                return new DiagramSvgSaveOptions();

            case DocumentFormat.Tif:
                // When the output options are not image options, a default ImageOutputOptions
                // instance supplies the resolution. This fallback is also used for the raster
                // formats below.
                var tiffImageOutputOptions = outputOptions as ImageOutputOptions ?? new ImageOutputOptions();
                return new DiagramImageSaveOptions(GetSaveFileFormat(outputOptions))
                {
                    Resolution = (float)tiffImageOutputOptions.Resolution
                };

            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                var imageOutputOptions = outputOptions as ImageOutputOptions ?? new ImageOutputOptions();
                return new DiagramImageSaveOptions(GetSaveFileFormat(outputOptions))
                {
                    PageCount = 1,
                    Resolution = (float)imageOutputOptions.Resolution
                };

            default:
                return null;
        }
    }

    #endregion
}
