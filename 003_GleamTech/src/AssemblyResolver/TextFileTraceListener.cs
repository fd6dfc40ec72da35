/*
 * Trace listener that writes timestamped lines to a text file. The constructor opens the file,
 * overwriting it, and if the name is taken by an IO error it tries once more under a randomized
 * name in the same folder. TraceEvent aligns multi-line messages under a fixed-width header.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GleamTech.AssemblyResolver
{
    internal class TextFileTraceListener : TextWriterTraceListener
    {
        public TextFileTraceListener(string fileName)
        {
            var newFileName = fileName;

            // At most two attempts; if neither opens a file, Writer is left unassigned.
            for (var i = 0; i < 2; i++)
            {
                try
                {
                    Writer = new StreamWriter(newFileName, false);
                }
                catch (IOException)
                {
                    // Builds e.g. log-abc123.txt from log.txt, taking only the random file name's
                    // base part.
                    newFileName = Path.Combine(
                        Path.GetDirectoryName(fileName),
                        string.Format("{0}-{1}{2}",
                            Path.GetFileNameWithoutExtension(fileName),
                            Path.GetFileNameWithoutExtension(Path.GetRandomFileName()),
                            Path.GetExtension(fileName)));
                    // Only IOException retries; any other error ends the loop at once.
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    /* ignore this error */
                }
                catch (Exception)
                {
                    /* ignore any exception */
                }

                break;
            }
        }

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
            // Type is left-aligned in 15 columns, e.g. [Warning] plus 6 spaces, so message text
            // starts at the same column for common types.
            var spaces = string.Format("[{0}] {1,-15}: ", DateTime.Now, "[" + eventType.ToString() + "]");
            // Calls go to base so this class's Write and WriteLine do not add another timestamp to
            // each piece.
            base.Write(spaces);

            var spacesLength = spaces.Length;
            var messageParts = message.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            for (var i = 0; i < messageParts.Length; i++)
            {
                if (i > 0)
                {
                    // Continuation lines are indented by the header's full length so they line up
                    // under the first line's text.
                    for (var j = 0; j < spacesLength; j++)
                        base.Write(" ");
                }

                base.WriteLine(messageParts[i]);
            }
        }
    }
}
