/*
 * Adapts a project-management engine to the document converter contract. Load stores the input
 * settings in a shared conversion context and hands the base class a path factory and a stream
 * factory, each building the engine document with the password taken from the input options. Save
 * has to run after Load, because it adds the output settings to that context. It then writes
 * everything in one call, using image options for raster targets and a plain engine file type for
 * any other format.
 */
using GleamTech.DocumentUltimate;
using ProjectManagementEngine;
using ProjectManagementEngine.Saving;

[EngineNamespace(DocumentEngine.ProjectManagement)]
internal class ProjectFileConverter : DocumentConverter
{
    #region Instance Fields

    private ProjectDocument _project;
    private ConversionContext _conversionContext;

    #endregion

    #region Instance Methods

    /// <summary>
    /// Mpt counts as project input here, but CanSaveFormat does not list it, so it can be read but
    /// not written.
    /// </summary>
    public override bool IsProjectFormat(DocumentFormat format)
    {
        if (format == DocumentFormat.Mpp ||
            format == DocumentFormat.Mpt)
            return true;

        return false;
    }

    /// <summary>
    /// Output formats this converter accepts. Each one has its own case in GetSaveFileFormat, so
    /// none of them reaches the MPP default.
    /// </summary>
    public override bool CanSaveFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Mpp:
            case DocumentFormat.Mpx:
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xls:
            case DocumentFormat.Csv:
            case DocumentFormat.Xml:
            case DocumentFormat.Txt:
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
                return true;
        }

        return false;
    }

    public override void Load(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        _conversionContext = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // Each factory stores the new document in _project, and Save later writes from that field.
        Load(_conversionContext, filePath => _project = new ProjectDocument(filePath, GetLoadOptions(inputOptions)), st => _project = new ProjectDocument(st, GetLoadOptions(inputOptions)));
    }

    public override string[] Save(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        _conversionContext.OutputFile = outputFile;
        _conversionContext.OutputOptions = outputOptions;
        _conversionContext.OutputHandler = outputHandler;

        // The result is null for every format except the raster ones, and those formats save by
        // file type alone.
        var saveOptions = GetSaveOptions(outputOptions);

        // Unlike the diagram converter, no per-page callbacks are passed here, so image output is
        // produced by a single save call.
        return Save(_conversionContext, path =>
        {
            if (saveOptions != null)
                _project.Save(path, saveOptions);
            else
                _project.Save(path, GetSaveFileFormat(outputOptions));
        },
        stream =>
        {
            if (saveOptions != null)
                _project.Save(stream, saveOptions);
            else
                _project.Save(stream, GetSaveFileFormat(outputOptions));
        });
    }

    public override void Dispose()
    {
        // Only drops the document reference, so Save cannot be used after this.
        _project = null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Copies the input password into the load options, the same way for every input format.
    /// </summary>
    private static ProjectLoadOptions GetLoadOptions(InputOptions inputOptions)
    {
        switch (inputOptions.Format)
        {
            default:
                var result = new ProjectLoadOptions();
                result.Password = inputOptions.Password;
                return result;
        }
    }

    /// <summary>
    /// Maps each output format to the engine file type. Any format not listed falls back to MPP.
    /// </summary>
    private static SaveFileFormat GetSaveFileFormat(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Mpp: return SaveFileFormat.MPP;
            case DocumentFormat.Mpx: return SaveFileFormat.MPX;
            case DocumentFormat.Xlsx: return SaveFileFormat.XLSX;
            case DocumentFormat.Xls: return SaveFileFormat.XLS;
            case DocumentFormat.Csv: return SaveFileFormat.CSV;
            case DocumentFormat.Xml: return SaveFileFormat.XML;
            case DocumentFormat.Txt: return SaveFileFormat.Text;
            case DocumentFormat.Pdf: return SaveFileFormat.PDF;
            case DocumentFormat.Xps: return SaveFileFormat.XPS;
            case DocumentFormat.Tif: return SaveFileFormat.TIFF;
            case DocumentFormat.Jpg: return SaveFileFormat.JPEG;
            case DocumentFormat.Png: return SaveFileFormat.PNG;
            case DocumentFormat.Bmp: return SaveFileFormat.BMP;
            default: return SaveFileFormat.MPP;
        }
    }

    private static ProjectSaveOptions GetSaveOptions(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
                // When the output options are not image options, a default ImageOutputOptions
                // instance supplies the resolution.
                var imageOutputOptions = outputOptions as ImageOutputOptions ?? new ImageOutputOptions();
                return new ProjectImageSaveOptions(GetSaveFileFormat(outputOptions))
                {
                    HorizontalResolution = (float)imageOutputOptions.Resolution,
                    VerticalResolution = (float)imageOutputOptions.Resolution
                };
            default:
                return null;
        }
    }

    #endregion
}
