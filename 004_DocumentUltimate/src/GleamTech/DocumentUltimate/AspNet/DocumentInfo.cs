using GleamTech.IO;

namespace GleamTech.DocumentUltimate.AspNet
{
    /// <summary>
    /// Contains information about a source document. Mainly processed by custom <see cref="GleamTech.DocumentUltimate.AspNet.IDocumentHandler">IDocumentHandler</see> components.
    /// </summary>
    public class DocumentInfo
    {
        private readonly string _uniqueId;
        private readonly string _fileName;
        private readonly DocumentFormat? _format;

        /// <summary>
        /// Creates an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentInfo">DocumentInfo</see> class.
        /// </summary>
        public DocumentInfo(string uniqueId, string fileName = null, DocumentFormat? format = null)
        {
            // Null and whitespace ids are rejected separately so the caller gets the matching
            // error.
            if (uniqueId == null)
                throw ExceptionUtil.ParameterNull(nameof(uniqueId));
            if (string.IsNullOrWhiteSpace(uniqueId))
                throw ExceptionUtil.ParameterEmptyString(nameof(uniqueId));

            _uniqueId = uniqueId;
            // Only the last path segment is kept; with no file name the id stands in, so
            // "report.docx" as an id still yields a usable name.
            _fileName = string.IsNullOrWhiteSpace(fileName) ? uniqueId : new BackSlashPath(fileName).FileName;
            // The format is inferred from the name, extension included, only when none is given;
            // unknown extensions leave it null.
            _format = format ?? DocumentFormatInfo.Get(FileName)?.Value;
        }

        /// <see cref="GleamTech.DocumentUltimate.AspNet.DocumentOptions.Document">See the related remarks for a unique identifier valid for file caching purposes</see>.
        public string UniqueId
        {
            get { return _uniqueId; }
        }

        /// <summary>
        /// The name of the document file. Returns <c>DocumentInfo.UniqueId</c> if not supplied at construction.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// The recognized document format. Returns <c>null</c> if the format isn't supported or not supplied at construction.
        /// </summary>
        public DocumentFormat? Format
        {
            get { return _format; }
        }
    }
}
