/*
 * Adapts a mail library to the converter framework: it loads messages, lists their attachments,
 * and writes them to other mail formats or HTML, MHT or PDF. Load reads the message with
 * format-specific options and stamps the local time-zone offset. It then publishes attachment
 * metadata with lazy content access on the input context. Save writes directly through the mail
 * library for most targets. PDF is a two-stage conversion: the message is first saved as MHT to a
 * temporary file, and a word-processing converter then renders that file.
 */
using GleamTech.DocumentUltimate;
using GleamTech.FileProviders;
using GleamTech.IO;
using System;
using System.IO;
using System.Linq;
using System.Threading;

[Engine(GleamTech.DocumentUltimate.DocumentEngine.Email)]
internal class EmailConverter : EngineProviderBase
{
	private MailMessage message;

	private GleamTech.DocumentUltimate.ConversionContext conversionContext;

	public override bool SupportsLoad(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		// Unsigned subtraction accepts enum values 53 through 55 only; anything below 53 wraps to
		// a large number and is rejected.
		if ((uint)(format - 53) <= 2u)
		{
			return true;
		}
		return false;
	}

	public override bool SupportsSave(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		// PDF, values 53 to 55 and values 57 to 58 are accepted; the same wrap-around trick bounds
		// each range.
		if (format == GleamTech.DocumentUltimate.DocumentFormat.Pdf || (uint)(format - 53) <= 2u || (uint)(format - 57) <= 1u)
		{
			return true;
		}
		return false;
	}

	public override void Load(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		conversionContext = new GleamTech.DocumentUltimate.ConversionContext
		{
			InputContext = inputContext
		};
		LoadFromContext(conversionContext, delegate(string path)
		{
			message = MailMessage.Load(path, GetInputMessageFormat(inputContext));
		}, delegate(Stream stream)
		{
			message = MailMessage.Load(stream, GetInputMessageFormat(inputContext));
		});
		// Uses the offset in effect right now, so a daylight-saving change between messages yields
		// a different offset.
		message.TimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
		// An embedded message whose name lacks an eml extension (any case) gets ".eml" appended,
		// so "Reply" becomes "Reply.eml" while "Reply.EML" stays. A negative size becomes null,
		// and so does a DateTime.MinValue modification date. OpenRead defers reading until the
		// stream is requested.
		inputContext.Attachments = message.Attachments.Select((MailAttachment attachment) => new GleamTech.DocumentUltimate.AttachmentInfo
		{
			Name = (attachment.IsEmbeddedMessage && !new PhysicalPath(attachment.Name).ExtensionWithoutDot.Equals("eml", StringComparison.OrdinalIgnoreCase)) ? (attachment.Name + ".eml") : attachment.Name,
			Description = attachment.ContentDisposition.DispositionType + " (" + ((MailPart)attachment).ContentType.MediaType + ")",
			Size = ((attachment.ContentDisposition.Size > -1) ? new long?(attachment.ContentDisposition.Size) : ((long?)null)),
			DateModified = ((attachment.ContentDisposition.ModificationDate != DateTime.MinValue) ? new DateTime?(attachment.ContentDisposition.ModificationDate) : ((DateTime?)null)),
			OpenRead = () => ((MailPart)attachment).ContentStream
		}).ToArray();
	}

	public override string[] Save(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		conversionContext.OutputContext = outputContext;
		if (outputContext.Format == GleamTech.DocumentUltimate.DocumentFormat.Pdf)
		{
			using (TemporaryFileProvider temporaryFileProvider = new TemporaryFileProvider("TemporaryFile.mht"))
			{
				// The nested Save takes the Mht case, replacing conversionContext.OutputContext
				// with the temporary one before writing the MHT file.
				Save(new GleamTech.DocumentUltimate.OutputContext(temporaryFileProvider, new GleamTech.DocumentUltimate.OutputOptions(GleamTech.DocumentUltimate.DocumentFormat.Mht)));
				using (WordProcessingConverter wordProcessingConverter = new WordProcessingConverter())
				{
					wordProcessingConverter.Load(new GleamTech.DocumentUltimate.InputContext(temporaryFileProvider, new GleamTech.DocumentUltimate.InputOptions(GleamTech.DocumentUltimate.DocumentFormat.Mht)));
					// The temporary provider stays in scope until this save returns, so the MHT
					// file exists throughout rendering.
					return wordProcessingConverter.Save(outputContext);
				}
			}
		}
		return SaveToContext(conversionContext, delegate(string path)
		{
			message.Save(path, GetOutputMessageFormat(outputContext));
		}, delegate(Stream stream)
		{
			message.Save(stream, GetOutputMessageFormat(outputContext));
		});
	}

	public override void Dispose()
	{
		// The null check makes a second Dispose, or a Dispose before Load, do nothing.
		if (message != null)
		{
			message.Dispose();
			message = null;
		}
	}

	private static MailLoadOptions GetInputMessageFormat(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		// Formats other than these three yield null options.
		return inputContext.Format switch
		{
			GleamTech.DocumentUltimate.DocumentFormat.Eml => new EmlLoadOptions(),
			GleamTech.DocumentUltimate.DocumentFormat.Emlx => new EmlxLoadOptions(),
			GleamTech.DocumentUltimate.DocumentFormat.Msg => new MsgLoadOptions(),
			_ => null,
		};
	}

	private static MailSaveOptions GetOutputMessageFormat(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		return outputContext.Format switch
		{
			GleamTech.DocumentUltimate.DocumentFormat.Eml => new EmlSaveOptions(MailFormatKind.EmlFormat),
			GleamTech.DocumentUltimate.DocumentFormat.Emlx => new EmlSaveOptions(MailFormatKind.EmlxFormat),
			GleamTech.DocumentUltimate.DocumentFormat.Html => new HtmlSaveOptions3
			{
				ResourceRenderingMode = ResourceRenderingMode.Inline,
				HtmlFormatOptions = HtmlFormatOptions.WriteHeader | HtmlFormatOptions.WriteCompleteEmailAddress | HtmlFormatOptions.RenderCalendarEvent
			},
			GleamTech.DocumentUltimate.DocumentFormat.Mht => new MhtSaveOptions
			{
				FormatTemplates = { ["DateTime"] = (Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern + " UTCzzz") },
				MhtFormatOptions = MhtFormatOptions.WriteHeader | MhtFormatOptions.WriteOutlineAttachments | MhtFormatOptions.WriteCompleteEmailAddress | MhtFormatOptions.RenderCalendarEvent,
				SaveAttachments = false
			},
			GleamTech.DocumentUltimate.DocumentFormat.Msg => new MsgSaveOptions(MailFormatKind.OutlookMessageFormatUnicode)
			{
				PreserveOriginalDates = true,
				PreserveSignature = true
			},
			_ => null,
		};
	}
}
