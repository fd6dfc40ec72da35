/*
 * Formats trace events for the attached debugger as "[source] [type]: " followed by the message,
 * with each extra line indented two spaces.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace GleamTech.Diagnostics
{
    /// <summary>
    /// Writes trace output to attached debugger.
    /// </summary>
    public class DebuggerTraceListener : DefaultTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            string prefixFirst = string.Format("[{0}] [{1}]: ", source, eventType);
            string prefixRest = new string(' ', 2);

            StringBuilder sb = new StringBuilder();
            sb.Append(prefixFirst);

            if (message != null)
            {
                // Splitting on all three line-ending forms keeps the continuation indent right
                // whatever produced the text.
                string[] messageLines = message.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                for (int i = 0; i < messageLines.Length; i++)
                {
                    if (i > 0)
                        sb.Append(prefixRest);

                    sb.AppendLine(messageLines[i]);
                }
            }

            // The whole entry goes out in one Write; a null message writes only the prefix, with
            // no newline.
            Write(sb.ToString());
        }
    }
}
