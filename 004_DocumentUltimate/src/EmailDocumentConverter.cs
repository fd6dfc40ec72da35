/*
 * Loads an email message from Msg, Eml or Emlx input and writes it as one of those formats, as
 * Html or Mht, or as Pdf. Load must run before Save2, because Load creates the shared conversion
 * context and the message that Save2 uses. Pdf is made in two stages. The message is first saved
 * as Mht into an in-memory handler. A word-processing converter then loads that Mht and writes the
 * Pdf. Reader and writer option objects are picked per format by the two static helpers.
 */
using System;
using System.Threading;
using GleamTech.DocumentUltimate;

[Engine(DocumentEngine.Email)]
internal class EmailDocumentConverter : ConversionEngine
{
    /// <summary>
    /// Set by Load and cleared by Dispose. Save2 reads it, so Save2 must come after Load and before
    /// Dispose.
    /// </summary>
    private EmailDocument _mailMessage;
    /// <summary>
    /// Created in Load with only the input side. Save2 fills in the output side before saving.
    /// </summary>
    private ConversionContext _conversionContext;

    #region ConversionEngine

    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Msg:
            case DocumentFormat.Eml:
            case DocumentFormat.Emlx:
                return true;

            default:
                return false;
        }
    }

    public override bool CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Msg:
            case DocumentFormat.Eml:
            case DocumentFormat.Emlx:
            case DocumentFormat.Html:
            case DocumentFormat.Mht:
                return true;

            default:
                return false;
        }
    }

    public override void Load(InputContext inputContext)
    {
        _conversionContext = new ConversionContext {InputContext = inputContext};

        // The base Load receives one callback for a path and one for a stream. Both callbacks pick
        // their reader from the input format through GetLoadOptions.
        Load(_conversionContext,
            path => { _mailMessage = EmailDocument.Load(path, GetLoadOptions(inputContext)); },
            stream => { _mailMessage = EmailDocument.Load(stream, GetLoadOptions(inputContext)); });

        // Uses the machine's UTC offset at load time. For example, a server two hours ahead of UTC
        // gives +02:00.
        _mailMessage.TimeZoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
    }

    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;

        // The recursive Save2 call below takes the Mht branch and writes into the memory handler
        // under the name "MemoryStream.mht". The same name and handler let the word-processing
        // converter read that Mht back.
        if (outputContext.Format == DocumentFormat.Pdf)
        {
            using (var streamManager = new MemoryInputOutputHandler())
            using (var htmlProvider = new WordProcessingConverter())
            {
                Save2(new OutputContext("MemoryStream.mht", new OutputOptions(DocumentFormat.Mht), streamManager));
                htmlProvider.Load(new InputContext("MemoryStream.mht", new InputOptions(DocumentFormat.Mht), streamManager));

                // The Pdf goes to the caller's output context. The memory handler and the
                // converter are both disposed when the using blocks end.
                return htmlProvider.Save2(outputContext);
            }
        }

        return Save3(_conversionContext,
            path => _mailMessage.Save(path, GetSaveOptions(outputContext)),
            stream => _mailMessage.Save(stream, GetSaveOptions(outputContext)));
    }

    public override void Dispose()
    {
        if (_mailMessage != null)
        {
            _mailMessage.Dispose();
            _mailMessage = null;
        }
    }

    #endregion

    /// <summary>
    /// Returns the reader for the input format. Any other format yields null, and CanLoad accepts
    /// only these three.
    /// </summary>
    private static EmailReader GetLoadOptions(InputContext inputContext)
    {
        switch (inputContext.Format)
        {
            case DocumentFormat.Msg:
                return new MsgReader();
            case DocumentFormat.Eml:
                return new EmlReader();
            case DocumentFormat.Emlx:
                return new EmlxReader();
            default:
                return null;
        }
    }

    /// <summary>
    /// Pdf falls to the null default here. Save2 returns through its Mht route before it can pass
    /// Pdf to this method.
    /// </summary>
    private static EmailWriterOptions GetSaveOptions(OutputContext outputContext)
    {
        switch (outputContext.Format)
        {
            case DocumentFormat.Msg:
                // Msg output uses the Unicode Outlook message variant and keeps the original dates
                // and signature.
                var msgFormatOptions = new MsgWriterOptions(EmailFormatKind.OutlookMessageFormatUnicode);
                msgFormatOptions.PreserveOriginalDates = true;
                msgFormatOptions.PreserveSignature = true;
                return msgFormatOptions;

            case DocumentFormat.Eml:
                return new EmlWriterOptions(EmailFormatKind.EmlFormat);

            case DocumentFormat.Emlx:
                return new EmlWriterOptions(EmailFormatKind.EmlxFormat);
                
            case DocumentFormat.Html:
                var htmlFormatOptions = new HtmlWriterOptions();
                // Html output embeds resources and includes encoding, subject and style
                // information.
                htmlFormatOptions.EmbedResources = true;
                htmlFormatOptions.HtmlFormatOptions = HtmlFormatOptions.IncludeEncoding | HtmlFormatOptions.IncludeSubject | HtmlFormatOptions.IncludeStyle;
                return htmlFormatOptions;

            case DocumentFormat.Mht:
                var mhtFormatOptions = new MhtWriterOptions();
                mhtFormatOptions.MhtFormatOptions = MhtFormatOptions.ModernFormat | MhtFormatOptions.WriteHeaders | MhtFormatOptions.SkipContentId | MhtFormatOptions.WriteCompleteEmailAddress;
                // Dates in the Mht, and in the Pdf made from it, follow the current thread
                // culture's full pattern. For example, en-US gives dddd, MMMM d, yyyy h:mm:ss tt.
                mhtFormatOptions.FormatTemplates["DateTime"] = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                return mhtFormatOptions;

            default:
                return null;
        }
    }
}
