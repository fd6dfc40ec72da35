/*
 * Presents one uploaded file of a System.Web request as IHttpFormFile; AspNetRequest.Files builds
 * one per posted file.
 */
using System.IO;
using System.Web;

namespace GleamTech.AspNet.NetFramework
{
    /// <summary>
    /// IHttpFormFile over System.Web's HttpPostedFile.
    /// </summary>
    public class AspNetFormFile : IHttpFormFile
    {
        private readonly HttpPostedFile _file;

        /// <summary>
        /// name is the form field the file was posted under, separate from FileName, the file name
        /// sent by the client.
        /// </summary>
        public AspNetFormFile(string name, HttpPostedFile file)
        {
            Name = name;
            _file = file;
        }

        public object Original => _file;

        public string Name { get; }

        public string FileName => _file.FileName;

        public string ContentType => _file.ContentType;

        /// <summary>
        /// HttpPostedFile reports an int length, widened to long for the interface.
        /// </summary>
        public long ContentLength => _file.ContentLength;

        public Stream OpenReadStream()
        {
            return _file.InputStream;
        }

        public void SaveAs(string fileName)
        {
            _file.SaveAs(fileName);
        }
    }
}
