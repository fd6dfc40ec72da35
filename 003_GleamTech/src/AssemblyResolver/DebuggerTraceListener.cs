/*
 * Writes trace events to the debugger output, prefixing each with source and event type and
 * marking continuation lines of multi-line messages with a dash.
 */
using System;
using System.Diagnostics;

namespace GleamTech.AssemblyResolver
{
    internal class DebuggerTraceListener : DefaultTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            var m = string.Format("[{0}] [{1}]: ", source, eventType);
            // All three newline styles are split on, so mixed endings still yield one part per
            // line.
            var messageParts = message.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            for (var i = 0; i < messageParts.Length; i++)
            {
                // For source S, type Error and message a\nb this gives [S] [Error]: a, then - b,
                // each ending in a newline.
                if (i > 0) m += "- ";
                m += messageParts[i] + Environment.NewLine;
            }

            WriteLine(m);
        }
    }
}
