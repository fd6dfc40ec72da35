/*
 * Converts email messages in Msg, Eml or Emlx format into another email format, HTML, MHT or PDF
 * through the MailDocument API. Load stores the input file, options and handler in a
 * ConversionContext and loads the message into a field. Save must run after Load, because it
 * reuses that context and that message. PDF output takes two steps: the message is first saved as
 * HTML into a MemoryInputOutputHandler, then an HtmlMailConverter loads that HTML from the same
 * handler and writes the PDF. Dispose releases the loaded message.
 */
using GleamTech.DocumentUltimate;

[EngineNamespace(DocumentEngine.Email)]
class EmailDocumentConverter : DocumentConverter
{
	public override bool SupportsLoad(DocumentFormat format)
	{
		switch (format)
		{
			case DocumentFormat.Msg:
			case DocumentFormat.Eml:
			case DocumentFormat.Emlx:
				return true;
		}

		return false;
	}

	public override bool SupportsSave(DocumentFormat format)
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
		// The base Load calls either the path callback or the stream callback. Both pick their
		// load options from the input format, so an input format other than Msg, Eml or Emlx gets
		// null options.
		Load(_conversionContext, path => _message = MailDocument.Load(path, GetLoadOptions(inputOptions)), stream => _message = MailDocument.Load(stream, GetLoadOptions(inputOptions)));
	}

	public override string[] Save(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
	{
		// The context built in Load is changed in place, so the output fields set here stay on it
		// for any later Save.
		var conversionContext = _conversionContext;
		conversionContext.OutputFile = outputFile;
		conversionContext.OutputOptions = outputOptions;
		conversionContext.OutputHandler = outputHandler;

		if (outputOptions.Format == DocumentFormat.Pdf)
		{
			using (var memoryInputOutputHandler = new MemoryInputOutputHandler())
			using (var htmlConverter = new HtmlMailConverter())
			{
				// This recursive call takes the non-PDF branch below and writes HTML with embedded
				// resources under the name "MemoryStream.html". Load on the next line reads it
				// back through the same handler instance. The call also sets that name and handler
				// as the context's output fields.
				Save("MemoryStream.html", new OutputOptions(DocumentFormat.Html), memoryInputOutputHandler);
				htmlConverter.Load("MemoryStream.html", new InputOptions(DocumentFormat.Html), memoryInputOutputHandler);

				// The HTML converter's result is returned as is, so the reported output files come
				// from the PDF step and not from the HTML step.
				return htmlConverter.Save(outputFile, outputOptions, outputHandler);
			}
		}

		return Save(conversionContext, path => _message.Save(path, GetSaveOptions(outputOptions)), stream => _message.Save(stream, GetSaveOptions(outputOptions)));
	}

	public override void Dispose()
	{
		if (_message != null)
		{
			_message.Dispose();
			_message = null;
		}
	}

	private MailDocument _message;

	private ConversionContext _conversionContext;

	private static MailLoadOptions GetLoadOptions(InputOptions inputOptions)
	{
		switch (inputOptions.Format)
		{
			case DocumentFormat.Msg:
				return new MsgLoadOptions();
			case DocumentFormat.Eml:
				return new EmlLoadOptions();
			case DocumentFormat.Emlx:
				return new EmlxLoadOptions();
			default:
				return null;
		}
	}

	/// <summary>
	/// Maps the output format to a MailSaveFormat. Msg is written as Unicode Outlook format, and
	/// any format not listed falls back to Eml.
	/// </summary>
	private static MailSaveFormat GetSaveMessageFormat(OutputOptions outputOptions)
	{
		switch (outputOptions.Format)
		{
			case DocumentFormat.Msg:
				return MailSaveFormat.OutlookMessageFormatUnicode;
			case DocumentFormat.Eml:
				return MailSaveFormat.EmlFormat;
			case DocumentFormat.Emlx:
				return MailSaveFormat.EmlxFormat;
			case DocumentFormat.Html:
				return MailSaveFormat.HtmlFormat;
			case DocumentFormat.Mht:
				return MailSaveFormat.MHtmlFormat;
			default:
				return MailSaveFormat.EmlFormat;
		}
	}

	/// <summary>
	/// HTML output sets EmbedResources, so the saved HTML carries its resources inside itself. This
	/// matters for the PDF path, which reads back only that single HTML file.
	/// </summary>
	private static MailSaveOptions GetSaveOptions(OutputOptions outputOptions)
	{
		switch (outputOptions.Format)
		{
			case DocumentFormat.Html:
				return new HtmlMailSaveOptions
				{
					EmbedResources = true
				};
			default:
				return MailSaveOptions.CreateSaveOptions(GetSaveMessageFormat(outputOptions));
		}
	}
}
