/// <summary>
/// Converts email messages between Msg, Eml and Emlx, and renders them as Html, Mht or Pdf. Load
/// fills the conversion context and message fields that Save2 reads. Pdf is not written by the
/// email engine itself: the message is first saved as Mht into memory, and a word-processing
/// adapter then loads that Mht and saves it to the requested output.
/// </summary>
[EngineName(GleamTech.DocumentUltimate.DocumentEngine.Email)]
internal class EmailConverter : ConversionEngine
{
	private EmailMessage message;
	private GleamTech.DocumentUltimate.ConversionContext conversionContext;

	public override bool CanLoad(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		switch (format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Msg:
			case GleamTech.DocumentUltimate.DocumentFormat.Eml:
			case GleamTech.DocumentUltimate.DocumentFormat.Emlx:
				return true;

			default:
				return false;
		}
	}

	public override bool CanSave(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		switch (format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Pdf:
			case GleamTech.DocumentUltimate.DocumentFormat.Msg:
			case GleamTech.DocumentUltimate.DocumentFormat.Eml:
			case GleamTech.DocumentUltimate.DocumentFormat.Emlx:
			case GleamTech.DocumentUltimate.DocumentFormat.Html:
			case GleamTech.DocumentUltimate.DocumentFormat.Mht:
				return true;

			default:
				return false;
		}
	}

	public override void Load(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		conversionContext = new GleamTech.DocumentUltimate.ConversionContext
		{
			InputContext = inputContext
		};

		// Load options come from the input format; a format outside Msg, Eml and Emlx would get
		// null, but CanLoad admits only those three.
		LoadInput(conversionContext, path => message = EmailMessage.Load(path, BuildLoadOptions(inputContext)), stream => message = EmailMessage.Load(stream, BuildLoadOptions(inputContext)));

		// Uses the machine's local UTC offset as of the current time.
		message.TimeZoneOffset = System.TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now);
	}

	public override string[] Save2(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		conversionContext.OutputContext = outputContext;

		if (outputContext.Format == GleamTech.DocumentUltimate.DocumentFormat.Pdf)
		{
			using (var pdfMemoryHandler = new GleamTech.DocumentUltimate.MemoryInputOutputHandler())
			using (var mhtDocument = new WordProcessingEngineAdapter())
			{
				// This nested call sets conversionContext.OutputContext to the in-memory Mht
				// context, so after a Pdf save the field no longer holds the Pdf output.
				Save2(new GleamTech.DocumentUltimate.OutputContext("MemoryStream.mht", new GleamTech.DocumentUltimate.OutputOptions(GleamTech.DocumentUltimate.DocumentFormat.Mht), pdfMemoryHandler));
				// The same handler instance and name are passed to the save and to the load, which
				// connects the Mht written above to this read.
				mhtDocument.Load(new GleamTech.DocumentUltimate.InputContext("MemoryStream.mht", new GleamTech.DocumentUltimate.InputOptions(GleamTech.DocumentUltimate.DocumentFormat.Mht), pdfMemoryHandler));
				return mhtDocument.Save2(outputContext);
			}
		}

		// Pdf never gets here, so the null that BuildSaveOptions returns for it is not passed to
		// Save.
		return SaveOutput(conversionContext, path => message.Save(path, BuildSaveOptions(outputContext)), stream => message.Save(stream, BuildSaveOptions(outputContext)));
	}

	public override void Dispose()
	{
		// Clearing the field after disposing makes a second Dispose call do nothing.
		if (message != null)
		{
			message.Dispose();
			message = null;
		}
	}

	private static EmailLoadOptions BuildLoadOptions(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		switch (inputContext.Format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Msg: return new OutlookMsgLoadOptions();
			case GleamTech.DocumentUltimate.DocumentFormat.Eml: return new EmlLoadOptions();
			case GleamTech.DocumentUltimate.DocumentFormat.Emlx: return new EmlxLoadOptions();

			default: return null;
		}
	}

	private static EmailSaveOptions BuildSaveOptions(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		switch (outputContext.Format)
		{
			// Msg output uses the Unicode Outlook format and keeps the original dates and the
			// signature.
			case GleamTech.DocumentUltimate.DocumentFormat.Msg: return new OutlookMsgSaveOptions(EmailFormats.OutlookMessageFormatUnicode)
			{
				PreserveOriginalDates = true,
				PreserveSignature = true
			};
			case GleamTech.DocumentUltimate.DocumentFormat.Eml: return new EmlSaveOptions(EmailFormats.EmlFormat);
			case GleamTech.DocumentUltimate.DocumentFormat.Emlx: return new EmlSaveOptions(EmailFormats.EmlxFormat);
			case GleamTech.DocumentUltimate.DocumentFormat.Html: return new HtmlSaveOptions4()
			{
				EmbedResources = true,
				HtmlFormatOptions = HtmlFormatOptions.NormalMailStyle | HtmlFormatOptions.KeepSameInlineResourcesTogether | HtmlFormatOptions.DoNotUseAlternateViews
			};
			// The DateTime template uses the current thread culture's full date and time pattern,
			// so the rendered header dates follow that culture.
			case GleamTech.DocumentUltimate.DocumentFormat.Mht: return new MhtSaveOptions()
			{
				MhtFormatOptions = MhtFormatFlags.Mht | MhtFormatFlags.EmbedErrorHandler | MhtFormatFlags.TableAlign | MhtFormatFlags.WriteHeader,
				FormatTemplates =
				{
					["DateTime"] = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern
				}
			};

			default: return null;
		}
	}
}
