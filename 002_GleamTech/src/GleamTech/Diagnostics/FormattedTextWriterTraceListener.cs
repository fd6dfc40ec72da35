/*
 * Prefixes plain writes with the local time and lays out trace events as a timestamped,
 * type-tagged first line, with continuation lines indented to match.
 */
using System;
using System.Diagnostics;

namespace GleamTech.Diagnostics
{
    /// <summary>
    /// Writes trace output in a formatted way.
    /// </summary>
    public class FormattedTextWriterTraceListener : TextWriterTraceListener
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
            // The bracketed type is left-aligned in 15 columns, e.g. "[Warning]" (9 chars) gets 6
            // trailing spaces, so messages line up across event types.
            string prefixFirstLine = string.Format("[{0}] {1,-15}", DateTime.Now, "[" + eventType + "]");
            string prefixRestLines = new string(' ', prefixFirstLine.Length);

            // Calling base.Write directly skips this class's Write override, so the timestamp is
            // not added a second time.
            base.Write(prefixFirstLine);

            if (message != null)
            {
                string[] messageLines = message.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                for (int i = 0; i < messageLines.Length; i++)
                {
                    if (i > 0)
                        base.Write(prefixRestLines);

                    base.WriteLine(messageLines[i]);
                }
            }
        }
    }
}
