using System.IO;
using System.Text;

namespace GleamTech.IO
{
    /// <summary>
    /// A text writer into memory (UTF-8 without BOM); GetStream gives what was written, from its
    /// start.
    /// </summary>
    public class MemoryStreamWriter : StreamWriter
    {
        public MemoryStreamWriter()
            : base(new System.IO.MemoryStream(), new UTF8Encoding(false))
        {
        }

        public Stream GetStream()
        {
            Flush();
            BaseStream.Position = 0;
            return BaseStream;
        }
    }
}
