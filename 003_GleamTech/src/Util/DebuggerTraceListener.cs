/*
 * Turns each trace event into a "[source] [eventType]: " header followed by the message. Every
 * message line after the first gets a "- " prefix, and the whole block goes out through a single
 * WriteLine call.
 */
using System;
using System.Diagnostics;

namespace GleamTech.Util
{
    internal class DebuggerTraceListener : DefaultTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            string formattedMessage = string.Format("[{0}] [{1}]: ", source, eventType);

            // Because "\r\n" is listed first, "a\r\nb" splits into "a" and "b" with no empty piece
            // in between.
            var messageSplit = message.Split(new[] {"\r\n", "\r", "\n"}, StringSplitOptions.None);

            for (int i = 0; i < messageSplit.Length; i++)
            {
                if (i > 0)
                    formattedMessage += "- ";

                formattedMessage += messageSplit[i] + Environment.NewLine;
            }

            WriteLine(formattedMessage);
        }
    }
}
