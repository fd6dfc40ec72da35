/*
 * Prefixes every written line with the current local time. TraceEvent writes a timestamp plus a
 * padded event-type header, then lays out multi-line messages so that each continuation line
 * starts at the same column as the first line's text.
 */
using System;
using System.Diagnostics;

namespace GleamTech.Util
{
    public class FormattedTextTraceListener : TextWriterTraceListener
    {
        public override void Write(string message)
        {
            base.Write(string.Format("[{0}] {1}", DateTime.Now, message));
        }

        public override void WriteLine(string message)
        {
            base.WriteLine(string.Format("[{0}] {1}", DateTime.Now, message));
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // The event type in brackets is left-aligned in a 15-character field. For example
            // "[Error]" is padded with 8 spaces, so messages of different event types line up.
            var logHeader = string.Format("[{0}] {1, -15}", DateTime.Now, string.Format("[{0}]", eventType));

            // These calls go to base.Write and base.WriteLine on purpose, because the overrides in
            // this class would stamp a second timestamp onto the header and onto each line.
            base.Write(logHeader);

            var logHeaderLength = logHeader.Length;

            var messageSplit = message.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            for (int i = 0; i < messageSplit.Length; i++)
            {
                if (i > 0)
                {
                    for (int j = 0; j < logHeaderLength; j++)
                        base.Write(" ");
                }

                base.WriteLine(messageSplit[i]);
            }
        }

    }
}
