/*
 * Converts diagram files through the DiagramEngine library: CanLoad and CanSave report the
 * supported formats, Load opens the input into a DiagramDocument, and Save2 writes it out. Load
 * must run before Save2, because Load creates the shared conversionContext that Save2 then fills
 * with the output context, and both methods use the document field Load sets. Save2 picks one of
 * three paths by output format. SVG and the single-image formats are written one page per output
 * through SavePages, while every other format is written as one output through Save3. The Get
 * helpers map DocumentFormat values onto the library's load format, save format and save options.
 */
#region Using Directives

using System;
using GleamTech.DocumentUltimate;
using DiagramEngine;

#endregion


[Engine(DocumentEngine.Diagram)]
internal class DiagramConverter : ConversionEngine
{
    /// <summary>
    /// Set by the Load callbacks and read by every Save2 callback; Dispose only drops the
    /// reference.
    /// </summary>
    private DiagramDocument document;
    /// <summary>
    /// Created in Load, and Save2 adds the output context to it, so calling Save2 before Load
    /// throws a NullReferenceException.
    /// </summary>
    private ConversionContext conversionContext;

    /// <summary>
    /// The thirteen accepted input formats match the cases GetLoadFormat maps, so its Vsdx fallback
    /// is only reached for formats this method rejects.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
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
        }

        return false;
    }

    /// <summary>
    /// Vsd, Vss, Vst and Vdw can be loaded but are not listed here, so those inputs can only be
    /// converted to another format.
    /// </summary>
    public override Boolean CanSave(DocumentFormat format)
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

    public override void Load(InputContext inputContext)
    {
        conversionContext = new ConversionContext { InputContext = inputContext };

        // Whichever callback ConversionEngine.Load invokes, path or stream, builds the document
        // with the same load options.
        ConversionEngine.Load(
            conversionContext,
            path => { document = new DiagramDocument(path, GetLoadOptions(inputContext)); },
            stream => { document = new DiagramDocument(stream, GetLoadOptions(inputContext)); });
    }

    public override String[] Save2(OutputContext outputContext)
    {
        conversionContext.OutputContext = outputContext;

        // Null for every format except Svg, Tif and the single-image formats; a null value selects
        // the plain SaveFileFormat overload in the default branch.
        var saveOptions = GetSaveOptions(outputContext);

        switch (outputContext.Format)
        {
            case DocumentFormat.Svg:
            {
                var saveOptions2 = (SvgSaveOptions)saveOptions;

                // Every page is exported, one output per page. The single options object is reused
                // and its PageIndex is reset before each save from the 1-based page number, so
                // page 3 saves with PageIndex 2.
                return SavePages(conversionContext, new PageRange("all"), document.Pages.Count,
                    (pageNumber, path) =>
                    {
                        saveOptions2.PageIndex = pageNumber - 1;
                        document.Save(path, saveOptions2);
                    },
                    (pageNumber, stream) =>
                    {
                        saveOptions2.PageIndex = pageNumber - 1;
                        document.Save(stream, saveOptions2);
                    });
            }

            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            {
                // GetSaveOptions returns ImageSaveOptions3 with PageCount 1 for these formats, so
                // each save renders just the page selected by PageIndex.
                var saveOptions2 = (ImageSaveOptions3)saveOptions;

                return SavePages(conversionContext, new PageRange("all"), document.Pages.Count, (pageNumber, path) =>
                {
                    saveOptions2.PageIndex = pageNumber - 1;
                    document.Save(path, saveOptions2);
                }, (pageNumber, stream) =>
                {
                    saveOptions2.PageIndex = pageNumber - 1;
                    document.Save(stream, saveOptions2);
                });
            }

            // Tif lands here with an ImageSaveOptions3 that has no PageCount set, so it is saved
            // as one output rather than per page; Pdf, Xps, Html and the diagram formats have null
            // options and use the mapped SaveFileFormat.
            default:
                return Save3(
                    conversionContext,
                    path =>
                    {
                        if (saveOptions != null)
                            document.Save(path, saveOptions);
                        else
                            document.Save(path, GetSaveFormat(outputContext));
                    },
                    stream =>
                    {
                        if (saveOptions != null)
                            document.Save(stream, saveOptions);
                        else
                            document.Save(stream, GetSaveFormat(outputContext));
                    });
        }
    }

    /// <summary>
    /// Only drops the reference without calling anything on the document, and a later Save2 would
    /// fail until Load runs again.
    /// </summary>
    public override void Dispose()
    {
        document = null;
    }

    private static DiagramLoadFormat GetLoadFormat(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Vsdx: return DiagramLoadFormat.Vsdx;
            case DocumentFormat.Vsdm: return DiagramLoadFormat.Vsdm;
            case DocumentFormat.Vstx: return DiagramLoadFormat.Vstx;
            case DocumentFormat.Vstm: return DiagramLoadFormat.Vstm;
            case DocumentFormat.Vssx: return DiagramLoadFormat.Vssx;
            case DocumentFormat.Vssm: return DiagramLoadFormat.Vssm;
            case DocumentFormat.Vdx: return DiagramLoadFormat.Vdx;
            case DocumentFormat.Vsx: return DiagramLoadFormat.Vsx;
            case DocumentFormat.Vtx: return DiagramLoadFormat.Vtx;
            case DocumentFormat.Vsd: return DiagramLoadFormat.Vsd;
            case DocumentFormat.Vss: return DiagramLoadFormat.Vss;
            case DocumentFormat.Vst: return DiagramLoadFormat.Vst;
            case DocumentFormat.Vdw: return DiagramLoadFormat.Vdw;
            default: return DiagramLoadFormat.Vsdx;
        }
    }

    private static DiagramLoadOptions GetLoadOptions(InputContext inputContext)
    {
        var loadOptions = new DiagramLoadOptions(GetLoadFormat(inputContext));

        return loadOptions;
    }

    /// <summary>
    /// Supplies the format for the default Save2 branch when options are null and for the
    /// ImageSaveOptions3 constructors in GetSaveOptions; the Vsdx fallback covers formats CanSave
    /// rejects.
    /// </summary>
    private static SaveFileFormat GetSaveFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Vsdx: return SaveFileFormat.Vsdx;
            case DocumentFormat.Vsdm: return SaveFileFormat.Vsdm;
            case DocumentFormat.Vstx: return SaveFileFormat.Vstx;
            case DocumentFormat.Vstm: return SaveFileFormat.Vstm;
            case DocumentFormat.Vssx: return SaveFileFormat.Vssx;
            case DocumentFormat.Vssm: return SaveFileFormat.Vssm;
            case DocumentFormat.Vdx: return SaveFileFormat.Vdx;
            case DocumentFormat.Vsx: return SaveFileFormat.Vsx;
            case DocumentFormat.Vtx: return SaveFileFormat.Vtx;
            case DocumentFormat.Pdf: return SaveFileFormat.Pdf;
            case DocumentFormat.Xps: return SaveFileFormat.Xps;
            case DocumentFormat.Html: return SaveFileFormat.Html;
            case DocumentFormat.Tif: return SaveFileFormat.Tiff;
            case DocumentFormat.Svg: return SaveFileFormat.Svg;
            case DocumentFormat.Emf: return SaveFileFormat.Emf;
            case DocumentFormat.Jpg: return SaveFileFormat.Jpg;
            case DocumentFormat.Png: return SaveFileFormat.Png;
            case DocumentFormat.Gif: return SaveFileFormat.Gif;
            case DocumentFormat.Bmp: return SaveFileFormat.Bmp;
            default: return SaveFileFormat.Vsdx;
        }
    }

    private static DiagramSaveOptions GetSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Svg:
                return new SvgSaveOptions();

            case DocumentFormat.Tif:
                // Missing or non-image options fall back to a default ImageOutputOptions, so
                // Resolution can always be read.
                var imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                return new ImageSaveOptions3(GetSaveFormat(outputContext))
                {
                    Resolution = (Single) imageOutputOptions.Resolution
                };

            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
                // Reuses the variable declared in the Tif case, since all cases share one switch
                // scope.
                imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                return new ImageSaveOptions3(GetSaveFormat(outputContext))
                {
                    PageCount = 1,
                    Resolution = (Single) imageOutputOptions.Resolution
                };

            // Null tells Save2 to save with the mapped SaveFileFormat instead of an options
            // object.
            default:
                return null;
        }
    }
}
