/*
 * Sends formatted trace output to a text file and creates its directory first.
 */
using System;
using System.IO;

namespace GleamTech.Util
{
    public class TextFileTraceListener : FormattedTextTraceListener
    {
        public TextFileTraceListener(string fileName)
        {
            string actualFileName = fileName;
            string directoryName = Path.GetDirectoryName(fileName);

            // There are at most two attempts. If the first fails with an IOException, for example
            // because the file is already in use, a new name is built and tried once more.
            for (int i = 0; i < 2; i++)
                try
                {
                    if (!string.IsNullOrEmpty(directoryName))
                        Directory.CreateDirectory(directoryName);

                    Writer = new StreamWriter(actualFileName, false);
                    break;
                }
                catch (IOException)
                {
                    // The new name keeps the directory and extension and inserts a random part.
                    // For example, "trace.log" becomes "trace-<8 random chars>.log".
                    actualFileName = Path.Combine(directoryName,
                       string.Format("{0}-{1}{2}",
                       Path.GetFileNameWithoutExtension(fileName),
                       Path.GetFileNameWithoutExtension(Path.GetRandomFileName()),
                       Path.GetExtension(fileName)));
                }
                catch (UnauthorizedAccessException)
                {
                    // For access or other errors the constructor returns without assigning a
                    // writer.
                    return;
                }
                catch (Exception)
                {
                    return;
                }
        }
    }
}
