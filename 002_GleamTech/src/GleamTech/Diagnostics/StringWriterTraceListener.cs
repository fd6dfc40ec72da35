using System.IO;

namespace GleamTech.Diagnostics
{
    /// <summary>
    /// Writes trace output to a string that could be saved to a stream.
    /// </summary>
    public class StringWriterTraceListener : FormattedTextWriterTraceListener
    {
        private readonly StringWriter stringWriter;

        public StringWriterTraceListener()
        {
            stringWriter = new StringWriter();
            Writer = stringWriter;
        }
        
        public void Save(Stream stream)
        {
            // Flushed first so buffered trace text reaches the builder before it is copied.
            Flush();
            // Disposing the StreamWriter also closes the caller's stream.
            using (var sw = new StreamWriter(stream))
            {
                var sb = stringWriter.GetStringBuilder();
                sw.Write(sb.ToString());
            }
        }
    }
}
