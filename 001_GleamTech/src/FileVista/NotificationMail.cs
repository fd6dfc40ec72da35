/*
 * Builds the notification mail for one event once, then produces a MailMessage for each recipient.
 * The constructor maps the notification type to an event type, looks up the localized subject and
 * body text, and lays out the body with the type, user, IP address, date, time and description.
 * GetMailMessage then fills the recipient's name into the body with string.Format and addresses
 * the mail. Because the body is a format string, text from users is escaped by EscapeFormat before
 * it is appended.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using GleamTech.Globalization;

namespace GleamTech.FileVista
{
    public class NotificationMail
    {
        #region Private Fields

        /// <summary>
        /// Only single notification types have an entry here. A combined flag value, or any other
        /// value, makes the lookup in the constructor throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<NotificationTypes, EventTypes> NotificationEventTypeMappings =
            new Dictionary<NotificationTypes, EventTypes>
            {
                {
                    NotificationTypes.OnFailure,
                    EventTypes.Failure
                },
                {
                    NotificationTypes.OnBrowse,
                    EventTypes.Browse
                },
                {
                    NotificationTypes.OnCreate,
                    EventTypes.Create
                },
                {
                    NotificationTypes.OnDelete,
                    EventTypes.Delete
                },
                {
                    NotificationTypes.OnRename,
                    EventTypes.Rename
                },
                {
                    NotificationTypes.OnCopy,
                    EventTypes.Copy
                },
                {
                    NotificationTypes.OnMove,
                    EventTypes.Move
                },
                {
                    NotificationTypes.OnCompress,
                    EventTypes.Compress
                },
                {
                    NotificationTypes.OnExtract,
                    EventTypes.Extract
                },
                {
                    NotificationTypes.OnUpload,
                    EventTypes.Upload
                },
                {
                    NotificationTypes.OnDownload,
                    EventTypes.Download
                },
                {
                    NotificationTypes.OnPreview,
                    EventTypes.Preview
                }
            };

        private readonly MailAddress _from;

        private readonly string _subject;

        private readonly string _body;

        #endregion

        #region Constructors

        public NotificationMail(Language language, string fromEmail, NotificationTypes notificationType, 
            string currentUserName, string ipAddress, string description)
        {
            _from = new MailAddress(fromEmail);

            // The mapped event type's enum name forms the language key, so the event type names
            // and the language entry keys must match.
            string eventTypeString = language.GetEntry("FileVista.Event." + NotificationEventTypeMappings[notificationType]);

            _subject = language.GetEntry("666",
                FileVistaConfiguration.AssemblyInfo.Product, eventTypeString);

            // Reading the clock once keeps the date line and the time line consistent with each
            // other.
            DateTime now = DateTime.Now;

            // Localized texts are appended unescaped, so any {0} in them becomes the recipient's
            // name. Any other brace sequence in them must be valid for string.Format.
            StringBuilder bodyBuilder = new StringBuilder(language.GetEntry("667"));

            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            bodyBuilder.Append("- ");
            bodyBuilder.Append(language.GetEntry("646"));
            bodyBuilder.Append(" -");
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            bodyBuilder.Append(language.GetEntry("Label.Column.Type"));
            bodyBuilder.Append(":");
            bodyBuilder.AppendLine();
            bodyBuilder.Append("\t");
            bodyBuilder.Append(eventTypeString);
            bodyBuilder.AppendLine();
            bodyBuilder.Append(language.GetEntry("Label.Column.User"));
            bodyBuilder.Append(":");
            bodyBuilder.AppendLine();
            bodyBuilder.Append("\t");
            bodyBuilder.Append(EscapeFormat(currentUserName));
            bodyBuilder.AppendLine();
            // When an IP address is given, it goes in parentheses on the line after the user name.
            if (!string.IsNullOrEmpty(ipAddress))
            {
                bodyBuilder.Append(" (");
                bodyBuilder.Append(ipAddress);
                bodyBuilder.Append(")");
            }
            bodyBuilder.AppendLine();
            bodyBuilder.Append(language.GetEntry("617"));
            bodyBuilder.Append(":");
            bodyBuilder.AppendLine();
            bodyBuilder.Append("\t");
            // "d" and "T" are the short date and long time patterns of the current culture, not of
            // the mail's language.
            bodyBuilder.Append(now.ToString("d"));
            bodyBuilder.AppendLine();
            bodyBuilder.Append(language.GetEntry("618"));
            bodyBuilder.Append(":");
            bodyBuilder.AppendLine();
            bodyBuilder.Append("\t");
            bodyBuilder.Append(now.ToString("T"));
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            bodyBuilder.Append("- ");
            bodyBuilder.Append(language.GetEntry("Label.Column.Description"));
            bodyBuilder.Append(" -");
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            // The description goes into the format string with its braces doubled, so
            // string.Format keeps them as literal text.
            bodyBuilder.Append(EscapeFormat(description));

            _body = bodyBuilder.ToString();
        }

        #endregion

        #region Public Methods

        public MailMessage GetMailMessage(string toEmail, string toName, string toFullName)
        {
            // The display name falls back to the account name when the full name is null or empty.
            // string.Format throws FormatException if the body holds an unmatched or out-of-range
            // placeholder.
            return new MailMessage
            {
                From = _from,
                To = { new MailAddress(toEmail, string.IsNullOrEmpty(toFullName) ? toName : toFullName) },
                Subject = _subject,
                Body = string.Format(_body, toName)
            };
        }

        private static string EscapeFormat(string value)
        {
            // Doubling braces turns "a{b}" into "a{{b}}", which string.Format prints back as
            // "a{b}". A null value passes through, and StringBuilder then appends nothing.
            return value == null ? null : value.Replace("{", "{{").Replace("}", "}}");
        }

        #endregion
    }
}
