/*
 * Converts project schedule documents read from MPP or MPX into project, spreadsheet, text, PDF,
 * XPS and image formats. Load builds the shared ConversionContext and the ProjectDocument from a
 * path or a stream, and Save2 then writes through SaveOutput. For image targets it passes export
 * options that carry the requested resolution; for every other target it passes a plain save
 * format chosen by CreateSaveOptions.
 */
using GleamTech.DocumentUltimate;

[EngineName(DocumentEngine.ProjectManagement)]
internal class ProjectConverter : ConversionEngine
{
    /// <summary>
    /// Set by Load and read by Save2. Dispose only clears this reference.
    /// </summary>
    private ProjectDocument _project;

    /// <summary>
    /// Holds the input side from Load; Save2 adds the output side before calling SaveOutput.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Only MPX and MPP are accepted as input; every other format returns false.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Mpx:
            case DocumentFormat.Mpp:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Each format listed here has a matching case in CreateSaveOptions, so none of them reaches
    /// its MPP fallback.
    /// </summary>
    public override bool CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Xlsx:
            case DocumentFormat.Xls:
            case DocumentFormat.Csv:
            case DocumentFormat.Mpp:
            case DocumentFormat.Mpx:
            case DocumentFormat.Txt:
            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
                return true;

            default:
                return false;
        }
    }

    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };

        // Both lambdas build the same load options, so the password applies to path and stream
        // input alike.
        LoadInput(_conversionContext, path => _project = new ProjectDocument(path, CreateLoadOptions(inputContext)),
                                      stream => _project = new ProjectDocument(stream, CreateLoadOptions(inputContext)));
    }

    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;
        // Non-null only for Tif, Jpg, Png and Bmp targets.
        var saveExportOptions = CreateSaveExportOptions(outputContext);

        return SaveOutput(_conversionContext, path =>
        {
            if (saveExportOptions != null)
            {
                _project.Save(path, saveExportOptions);
            }
            else
            {
                // Without export options, the format enum alone selects how the project is
                // written.
                _project.Save(path, CreateSaveOptions(outputContext));
            }
        }, stream =>
        {
            if (saveExportOptions != null)
            {
                _project.Save(stream, saveExportOptions);
            }
            else
            {
                _project.Save(stream, CreateSaveOptions(outputContext));
            }
        });
    }

    /// <summary>
    /// Only drops the reference; no Dispose call is made on the document here.
    /// </summary>
    public override void Dispose()
    {
        _project = null;
    }


    /// <summary>
    /// The switch has only a default case, so every input format gets the same options, carrying
    /// just the password. Options must be non-null.
    /// </summary>
    private static ProjectLoadOptions CreateLoadOptions(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            default:
                return new ProjectLoadOptions
                {
                    Password = inputContext.Options.Password
                };
        }
    }

    /// <summary>
    /// Maps each savable format to the engine's file format. Xls maps to XLS_97, and any unlisted
    /// format falls back to MPP.
    /// </summary>
    private static ProjectManagementEngine.Saving.SaveFileFormat CreateSaveOptions(OutputContext outputContext)
    {

        switch (outputContext.Format)
        {
            case DocumentFormat.Mpp:
                return ProjectManagementEngine.Saving.SaveFileFormat.MPP;
            case DocumentFormat.Mpx:
                return ProjectManagementEngine.Saving.SaveFileFormat.MPX;
            case DocumentFormat.Xlsx:
                return ProjectManagementEngine.Saving.SaveFileFormat.XLSX;
            case DocumentFormat.Xls:
                return ProjectManagementEngine.Saving.SaveFileFormat.XLS_97;

            case DocumentFormat.Csv:
                return ProjectManagementEngine.Saving.SaveFileFormat.CSV;
            case DocumentFormat.Txt:
                return ProjectManagementEngine.Saving.SaveFileFormat.TEXT;

            case DocumentFormat.Pdf:
                return ProjectManagementEngine.Saving.SaveFileFormat.PDF;
            case DocumentFormat.Xps:
                return ProjectManagementEngine.Saving.SaveFileFormat.XPS;

            case DocumentFormat.Tif:
                return ProjectManagementEngine.Saving.SaveFileFormat.TIFF;
            case DocumentFormat.Jpg:
                return ProjectManagementEngine.Saving.SaveFileFormat.JPEG;
            case DocumentFormat.Png:
                return ProjectManagementEngine.Saving.SaveFileFormat.PNG;
            case DocumentFormat.Bmp:
                return ProjectManagementEngine.Saving.SaveFileFormat.BMP;

            default:
                return ProjectManagementEngine.Saving.SaveFileFormat.MPP;
        }
    }

    /// <summary>
    /// Returns null for non-image targets, which sends Save2 into the plain save-format branch.
    /// </summary>
    private static ProjectExportOptions CreateSaveExportOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
                {
                    var imageOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                    // The image options wrap the same save format, so the encoder still follows
                    // the target. A resolution of 300 is applied as 300 on both axes, kept as a
                    // float without rounding.
                    return new ProjectImageSaveOptions(CreateSaveOptions(outputContext))
                    {
                        HorizontalResolution = (float)imageOutputOptions.Resolution,
                        VerticalResolution = (float)imageOutputOptions.Resolution
                    };
                }

            default:
                return null;
        }
    }
}
