/*
 * A trace listener that writes to a file and prefixes each message with the local time. If opening
 * the file throws IOException, one retry uses a randomized name; any other failure leaves Writer
 * unset.
 */
using System;
using System.Diagnostics;
using System.IO;

internal class TimestampedFileTraceListener : TextWriterTraceListener
{
    public TimestampedFileTraceListener(string fileName)
    {
        var filePath = fileName;
        var folderPath = Path.GetDirectoryName(fileName);

        for (var attempt = 0; attempt < 2; attempt++)
        {
            try
            {
                if (!string.IsNullOrEmpty(folderPath))
                    Directory.CreateDirectory(folderPath);
                Writer = new StreamWriter(filePath, false);
            }
            catch (IOException)
            {
                // For example, "logs/app.log" becomes "logs/app-k3x9q2vb.log", where the random
                // part is the eight-character stem from GetRandomFileName; a second IOException
                // ends the loop.
                filePath = Path.Combine(folderPath, string.Format("{0}-{1}{2}",
                    Path.GetFileNameWithoutExtension(fileName),
                    Path.GetFileNameWithoutExtension(Path.GetRandomFileName()),
                    Path.GetExtension(fileName)));
                continue;
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception)
            {
            }

            break;
        }
    }

    public override void Write(string message)
    {
        // Each Write and WriteLine call gets its own stamp, so TraceEvent writes through base to
        // stamp its output only once.
        base.Write(string.Format("[{0}] {1}", DateTime.Now, message));
    }

    public override void WriteLine(string message)
    {
        base.WriteLine(string.Format("[{0}] {1}", DateTime.Now, message));
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        // The event type is put in brackets and left-aligned in 15 characters, so "[Error]" is
        // followed by 8 spaces.
        var header = string.Format("[{0}] {1, -15}", DateTime.Now, "[" + eventType + "]");
        base.Write(header);

        var indentLength = header.Length;
        // Continuation lines are indented by the header length, so a multi-line message lines up
        // under its first line.
        var lines = message.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

        for (var lineIndex = 0; lineIndex < lines.Length; lineIndex++)
        {
            if (lineIndex > 0)
            {
                for (var i = 0; i < indentLength; i++)
                    base.Write(" ");
            }

            base.WriteLine(lines[lineIndex]);
        }
    }
}
