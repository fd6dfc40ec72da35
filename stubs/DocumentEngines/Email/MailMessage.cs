// Stand-in for the commercial e-mail engine (MailMessage, its attachments and parts, load and save
// options), called by EmailConverter.cs. Built on MimeKit: EML/EMLX messages are read and written by
// it; MSG (Outlook's binary format) cannot be read or written by the stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;

public class MailMessage : IDisposable
{
    private readonly MimeMessage _message;

    private MailMessage(MimeMessage message)
    {
        _message = message;
    }

    public static MailMessage Load(string path, MailLoadOptions loadOptions)
    {
        using (var stream = File.OpenRead(path))
            return Load(stream, loadOptions);
    }

    public static MailMessage Load(Stream stream, MailLoadOptions loadOptions)
    {
        // MsgLoadOptions always throws here, whereas the engine's MailMessage loads Outlook MSG
        // files.
        if (loadOptions is MsgLoadOptions)
            throw new NotSupportedException("The e-mail engine stand-in cannot read the binary MSG format.");
        return new MailMessage(MimeMessage.Load(stream));
    }

    /// <summary>
    /// The offset the message's date is shown in.
    /// </summary>
    public TimeSpan TimeZoneOffset { get; set; }

    public IEnumerable<MailAttachment> Attachments => _message.Attachments.Select(a => new MailAttachment(a));

    public void Save(string path, MailSaveOptions saveOptions)
    {
        using (var stream = File.Create(path))
            Save(stream, saveOptions);
    }

    public void Save(Stream stream, MailSaveOptions saveOptions)
    {
        switch (saveOptions)
        {
            case EmlSaveOptions _:
                _message.WriteTo(stream);
                break;
            case HtmlSaveOptions3 html:
                // Only WriteHeader is read here; ResourceRenderingMode and the other
                // HtmlFormatOptions flags change nothing, unlike in the engine.
                StandIns.Writer.WriteText(stream, ToHtml((html.HtmlFormatOptions & HtmlFormatOptions.WriteHeader) != 0, null));
                break;
            case MhtSaveOptions mht:
                mht.FormatTemplates.TryGetValue("DateTime", out var dateFormat);
                // Only WriteHeader is read from MhtFormatOptions here; the other flags, such as
                // WriteOutlineAttachments, change nothing, unlike in the engine.
                var body = new BodyBuilder { HtmlBody = ToHtml((mht.MhtFormatOptions & MhtFormatOptions.WriteHeader) != 0, dateFormat) };
                if (mht.SaveAttachments)
                    foreach (var attachment in _message.Attachments.OfType<MimePart>())
                        body.Attachments.Add(attachment);
                new MimeMessage(_message.From, _message.To, _message.Subject, body.ToMessageBody()).WriteTo(stream);
                break;
            // MsgSaveOptions, like any other unlisted options class, throws here, whereas the
            // engine writes MSG files; PreserveOriginalDates and PreserveSignature are never read.
            default:
                throw new NotSupportedException("The e-mail engine stand-in cannot write the binary MSG format.");
        }
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// The message's body as HTML, below a header block of its sender, recipients, date and subject.
    /// </summary>
    private string ToHtml(bool writeHeader, string dateFormat)
    {
        var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(_message.Subject) + "</title></head><body>");
        if (writeHeader)
        {
            var date = _message.Date.ToOffset(TimeZoneOffset);
            html.Append("<table>");
            foreach (var field in new[] { new[] { "From", _message.From.ToString() }, new[] { "To", _message.To.ToString() }, new[] { "Cc", _message.Cc.ToString() },
                         new[] { "Date", dateFormat != null ? date.ToString(dateFormat.Replace("UTCzzz", "'UTC'zzz")) : date.ToString("R") }, new[] { "Subject", _message.Subject } })
                if (!string.IsNullOrEmpty(field[1]))
                    html.AppendFormat("<tr><th>{0}:</th><td>{1}</td></tr>", field[0], WebUtility.HtmlEncode(field[1]));
            html.Append("</table><hr>");
        }

        if (_message.HtmlBody != null)
            html.Append(System.Text.RegularExpressions.Regex.Replace(_message.HtmlBody, @"(?is)^.*<body[^>]*>|</body>.*$", ""));
        else
            foreach (var line in StandIns.Reader.SplitLines(_message.TextBody ?? string.Empty))
                html.AppendFormat("<p>{0}</p>", WebUtility.HtmlEncode(line));
        return html.Append("</body></html>").ToString();
    }
}

public class MailPart
{
    internal readonly MimeEntity Entity;

    internal MailPart(MimeEntity entity) => Entity = entity;

    public MailContentType ContentType => new MailContentType(Entity.ContentType.MimeType);

    /// <summary>
    /// The decoded content, or the embedded message as written.
    /// </summary>
    public Stream ContentStream
    {
        get
        {
            var stream = new MemoryStream();
            if (Entity is MessagePart message)
                message.Message.WriteTo(stream);
            else
                ((MimePart)Entity).Content.DecodeTo(stream);
            stream.Position = 0;
            return stream;
        }
    }
}

public class MailAttachment : MailPart
{
    internal MailAttachment(MimeEntity entity) : base(entity)
    {
    }

    public bool IsEmbeddedMessage => Entity is MessagePart;

    public string Name => (Entity as MimePart)?.FileName ?? Entity.ContentDisposition?.FileName ?? (Entity as MessagePart)?.Message.Subject ?? "attachment";

    public MailContentDisposition ContentDisposition => new MailContentDisposition(Entity.ContentDisposition);
}

public class MailContentType
{
    internal MailContentType(string mediaType) => MediaType = mediaType;

    public string MediaType { get; }
}

public class MailContentDisposition
{
    internal MailContentDisposition(ContentDisposition disposition)
    {
        DispositionType = disposition?.Disposition ?? "attachment";
        Size = disposition?.Size ?? -1;
        ModificationDate = disposition?.ModificationDate?.DateTime ?? DateTime.MinValue;
    }

    public string DispositionType { get; }

    public long Size { get; }

    public DateTime ModificationDate { get; }
}

public abstract class MailLoadOptions
{
}

public class EmlLoadOptions : MailLoadOptions
{
}

public class EmlxLoadOptions : MailLoadOptions
{
}

public class MsgLoadOptions : MailLoadOptions
{
}

public enum MailFormatKind { EmlFormat, EmlxFormat, OutlookMessageFormatUnicode }

public abstract class MailSaveOptions
{
}

public class EmlSaveOptions : MailSaveOptions
{
    public EmlSaveOptions(MailFormatKind format) => Format = format;

    internal MailFormatKind Format { get; }
}

public class MsgSaveOptions : MailSaveOptions
{
    public MsgSaveOptions(MailFormatKind format) => Format = format;

    internal MailFormatKind Format { get; }

    public bool PreserveOriginalDates { get; set; }

    public bool PreserveSignature { get; set; }
}

public enum ResourceRenderingMode { Inline, Embedded }

[Flags]
public enum HtmlFormatOptions { None = 0, WriteHeader = 1, WriteCompleteEmailAddress = 2, RenderCalendarEvent = 4 }

[Flags]
public enum MhtFormatOptions { None = 0, WriteHeader = 1, WriteOutlineAttachments = 2, WriteCompleteEmailAddress = 4, RenderCalendarEvent = 8 }

public class HtmlSaveOptions3 : MailSaveOptions
{
    public ResourceRenderingMode ResourceRenderingMode { get; set; }

    public HtmlFormatOptions HtmlFormatOptions { get; set; }
}

public class MhtSaveOptions : MailSaveOptions
{
    public Dictionary<string, string> FormatTemplates { get; } = new Dictionary<string, string>();

    public MhtFormatOptions MhtFormatOptions { get; set; }

    public bool SaveAttachments { get; set; }
}
