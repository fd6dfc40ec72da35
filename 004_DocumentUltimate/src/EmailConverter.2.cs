/*
 * Loads EML, EMLX and MSG messages into an EmailDocument and writes them out as an email format,
 * HTML, MHT or PDF. LoadInput must run first, because it creates the conversion context and the
 * message that SaveOutput and Dispose use. The email engine never writes PDF itself: SaveOutput
 * first renders HTML into memory, then hands it to a WordProcessingConverter that writes the final
 * file.
 */
using System.IO;

using GleamTech.DocumentUltimate;

using EmailEngine;
using EmailEngine.EmailOptions;

[DocumentEngine(DocumentEngine.Email)]
internal class EmailConverter : ConverterBase
{
    #region Instance Fields

    /// <summary>
    /// Set by the loader delegate that LoadInput passes to the base Load, read by SaveOutput and
    /// released by Dispose.
    /// </summary>
    private EmailDocument _mailMessage;

    /// <summary>
    /// LoadInput creates this context and SaveOutput fills in its output details, so calling
    /// SaveOutput first fails on a null context.
    /// </summary>
    private ConversionContext _context;

    #endregion

    #region Constructors

    #endregion

    #region Instance Methods

    public override bool IsEmailLoadFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Eml:
            case DocumentFormat.Emlx:
            case DocumentFormat.Msg:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Pdf is listed because SaveOutput reaches it through an HTML intermediate, not through
    /// EmailDocument.Save.
    /// </summary>
    public override bool CanRenderEmailFormat(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Eml:
            case DocumentFormat.Emlx:
            case DocumentFormat.Msg:
            case DocumentFormat.Mht:
            case DocumentFormat.Html:
                return true;

            default:
                return false;
        }
    }

    public override void LoadInput(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
    {
        _context = new ConversionContext
        {
            InputFile = inputFile,
            InputOptions = inputOptions,
            InputHandler = inputHandler
        };

        // Both delegates rebuild the load options from the input format, so a format other than
        // Eml, Emlx or Msg passes null options to EmailDocument.Load.
        Load(_context, path => _mailMessage = EmailDocument.Load(path, GetEmailLoadOptions(inputOptions)), inputStream => _mailMessage = EmailDocument.Load(inputStream, GetEmailLoadOptions(inputOptions)));
    }

    public override string[] SaveOutput(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
    {
        // These options are built before the PDF check. For Pdf output, GetMailSaveType falls
        // through to its default, so they are EML options that the PDF route never uses.
        var emailSaveOptions = GetEmailSaveOptions(outputOptions);
        _context.OutputFile = outputFile;
        _context.OutputOptions = outputOptions;
        _context.OutputHandler = outputHandler;

        if (outputOptions.Format == DocumentFormat.Pdf)
        {
            using (var memoryInputOutputHandler = new MemoryInputOutputHandler())
            using (var wordProcessingConverter = new WordProcessingConverter())
            {
                // This call re-enters the method with Html, so it takes the non-PDF path and
                // overwrites the context's output fields with the in-memory target. The same name
                // and handler are then passed to LoadInput, so it reads back what was just
                // written.
                SaveOutput("MemoryStream.html", new OutputOptions(DocumentFormat.Html),
                    memoryInputOutputHandler);

                wordProcessingConverter.LoadInput("MemoryStream.html",
                    new InputOptions(DocumentFormat.Html),
                    memoryInputOutputHandler);

                // Returns the word-processing converter's result for the real output, and both
                // helpers are disposed once it returns.
                return wordProcessingConverter.SaveOutput(outputFile, outputOptions,
                    outputHandler);
            }
        }

        return Save(_context, path => _mailMessage.Save(path, emailSaveOptions), outputStream => _mailMessage.Save(outputStream, emailSaveOptions));
    }

    /// <summary>
    /// Clearing the field makes a second Dispose call do nothing, and the context is left as it is.
    /// </summary>
    public override void Dispose()
    {
        if (_mailMessage != null)
        {
            _mailMessage.Dispose();
            _mailMessage = null;
        }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Only the three email input formats are mapped, and any other format yields null.
    /// </summary>
    private static EmailLoadOptions GetEmailLoadOptions(InputOptions inputOptions)
    {
        EmailLoadOptions loadOptions;

        switch (inputOptions.Format)
        {
            case DocumentFormat.Msg:
                loadOptions = new MsgLoadOptions();
                break;

            case DocumentFormat.Eml:
                loadOptions = new EmlLoadOptions();
                break;

            case DocumentFormat.Emlx:
                loadOptions = new EmlxLoadOptions();
                break;

            default:
                loadOptions = null;
                break;
        }

        return loadOptions;
    }

    private static EmailFormat GetMailSaveType(OutputOptions outputOptions)
    {
        switch (outputOptions.Format)
        {
            case DocumentFormat.Msg:
                return EmailFormat.OutlookMessageFormatUnicode;
            case DocumentFormat.Eml:
                return EmailFormat.EmlFormat;
            case DocumentFormat.Emlx:
                return EmailFormat.EmlxFormat;
            case DocumentFormat.Html:
                return EmailFormat.HtmlFormat;
            case DocumentFormat.Mht:
                return EmailFormat.MHtmlFormat;
            default:
                return EmailFormat.EmlFormat;
        }
    }

    /// <summary>
    /// HTML gets its own options with resources embedded, and this also covers the HTML stage of
    /// the PDF route. Every other format uses the factory options for the EmailFormat that
    /// GetMailSaveType maps it to.
    /// </summary>
    private static EmailSaveOptions GetEmailSaveOptions(OutputOptions outputOptions)
    {
        EmailSaveOptions saveOptions;

        switch (outputOptions.Format)
        {
            case DocumentFormat.Html:
                saveOptions = new HtmlSaveOptions2
                {
                    EmbedResources = true
                };
                break;

            default:
                saveOptions = EmailSaveOptions.CreateSaveOptions(GetMailSaveType(outputOptions));
                break;
        }

        return saveOptions;
    }

    #endregion
}
