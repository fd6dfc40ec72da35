/*
 * Keeps the formatted trace output in an in-memory string buffer that can later be copied to a
 * stream.
 */
using System.IO;
using System.Text;

namespace GleamTech.Util
{
    public class StringTraceListener : FormattedTextTraceListener
    {
        private readonly StringWriter stringWriter;

        public StringTraceListener()
            : base()
        {
            stringWriter = new StringWriter();
            Writer = stringWriter;
        }

        public void Save(Stream stream)
        {
            // The buffer is never cleared, so each Save writes everything logged since
            // construction.
            Flush();

            // Disposing the StreamWriter also closes the caller's stream.
            using (StreamWriter streamWriter = new StreamWriter(stream))
            {
                StringBuilder sb = stringWriter.GetStringBuilder();
                streamWriter.Write(sb.ToString());
            }
        }
    }
}
