/*
 * Describes one uploaded file: how it arrived, its name, size, content type, an optional stream
 * and, once finished, its hash. Size and hash are settable only inside this assembly, where upload
 * completion overwrites them.
 */
using System.IO;

namespace GleamTech.Web
{   
    public class UploadInfo
    {
        public UploadInfo(UploadMethod uploadMethod, string fileName, long fileSize, string fileContentType)
        {
            UploadMethod = uploadMethod;
            FileName = fileName;
            FileSize = fileSize;
            FileContentType = fileContentType;
        }

        public UploadMethod UploadMethod { get; private set; }
        public string FileName { get; private set; }
        public long FileSize { get; internal set; }
        public string FileContentType { get; private set; }
        public Stream FileStream { get; set; }
        public string FileHash { get; internal set; }        
    }
}
