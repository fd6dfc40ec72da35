/*
 * Loads Mpp or Mpt project files, passing any password from the input options, and saves them as
 * project, spreadsheet, text, Pdf, Xps or image output. Load builds the conversion context and
 * document that Save2 uses, so Load must come first. Tif, Jpg, Png and Bmp output is saved with
 * image options that carry a resolution. Every other output format is saved with only a
 * file-format value mapped from the output format.
 */
using GleamTech.DocumentUltimate;
using ProjectManagementEngine;
using ProjectManagementEngine.Saving;

[Engine(DocumentEngine.ProjectManagement)]
internal class ProjectDocumentConverter : ConversionEngine
{
    /// <summary>
    /// Set by Load and dropped by Dispose. Save2 uses it through both of its callbacks.
    /// </summary>
    private ProjectDocument _projectManagement;
    /// <summary>
    /// Holds the input context from Load. Save2 adds the output context before saving.
    /// </summary>
    private ConversionContext _conversionContext;

    #region ConversionEngine

    public override bool CanLoad(DocumentFormat format)
    {
        if (format == DocumentFormat.Mpp || format == DocumentFormat.Mpt)
            return true;
        return false;
    }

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
        }

        return false;
    }

    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext { InputContext = inputContext };

        // Path loading and stream loading build the same load options, password included.
        Load(_conversionContext,
            path => { _projectManagement = new ProjectDocument(path, GetLoadOptions(inputContext)); },
            stream => { _projectManagement = new ProjectDocument(stream, GetLoadOptions(inputContext)); });
    }

    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;
        // Computed once and captured by both callbacks. It is non-null only for the four raster
        // image outputs.
        var options = GetSaveOptions(outputContext);

        return Save3(_conversionContext,
            path =>
            {
                // Null options mean a non-image format, which is saved from its file-format value
                // alone.
                if (options != null)
                    _projectManagement.Save(path, options);
                else
                    _projectManagement.Save(path, GetSaveFileFormat(outputContext));
            },
            stream =>
            {
                if (options != null)
                    _projectManagement.Save(stream, options);
                else
                    _projectManagement.Save(stream, GetSaveFileFormat(outputContext));
            });
    }

    public override void Dispose()
    {
        // Only drops the reference. Nothing is disposed explicitly.
        _projectManagement = null;
    }

    #endregion

    /// <summary>
    /// Every input format takes the default branch, so Mpp and Mpt load the same way with the
    /// input's password.
    /// </summary>
    private static ProjectLoadOptions GetLoadOptions(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            default:
                return new ProjectLoadOptions {Password = inputContext.Options.Password};
        }
    }

    /// <summary>
    /// Unlisted formats fall back to MicrosoftProject, so an unexpected format yields a project
    /// file rather than an error.
    /// </summary>
    private static SaveFileFormat GetSaveFileFormat(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Mpp:
                return SaveFileFormat.MicrosoftProject;
            case DocumentFormat.Mpx:
                return SaveFileFormat.MicrosoftProjectExchange;
            case DocumentFormat.Xlsx:
                return SaveFileFormat.Xlsx;
            case DocumentFormat.Xls:
                return SaveFileFormat.Xls;
            case DocumentFormat.Csv:
                return SaveFileFormat.Csv;
            case DocumentFormat.Txt:
                return SaveFileFormat.Txt;
            case DocumentFormat.Pdf:
                return SaveFileFormat.Pdf;
            case DocumentFormat.Xps:
                return SaveFileFormat.Xps;
            case DocumentFormat.Tif:
                return SaveFileFormat.Tif;
            case DocumentFormat.Jpg:
                return SaveFileFormat.Jpeg;
            case DocumentFormat.Png:
                return SaveFileFormat.Png;
            case DocumentFormat.Bmp:
                return SaveFileFormat.Bmp;
            default:
                return SaveFileFormat.MicrosoftProject;
        }
    }

    /// <summary>
    /// Image outputs get the resolution from ImageOutputOptions, or from a default instance, on
    /// both axes. For example, a resolution of 150 sets 150 horizontally and vertically. All other
    /// formats get null.
    /// </summary>
    private static ProjectSaveOptions GetSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Tif:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
                var imageOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();

                return new ImageProjectSaveOptions(GetSaveFileFormat(outputContext))
                {
                    HorizontalResolution = imageOptions.Resolution,
                    VerticalResolution = imageOptions.Resolution
                };
        }

        return null;
    }
}
