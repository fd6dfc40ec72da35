using System;
using System.IO;
using GleamTech.IO;

namespace GleamTech.DocumentUltimate.AspNet
{
    /// <summary>
    /// Contains information about a source document, which needs to be processed dynamically at runtime. Source might need to be processed by an
    /// <see cref="GleamTech.DocumentUltimate.AspNet.IDocumentHandler">IDocumentHandler</see> component before anyway.
    /// </summary>
    public class DocumentSource
    {
        private readonly DocumentInfo _info;
        private readonly Action<Stream> _copyToStream;

        /// <summary>
        /// Every public constructor goes through here, so Info is never null.
        /// </summary>
        private DocumentSource(DocumentInfo documentInfo)
        {
            if (documentInfo == null)
                throw ExceptionUtil.ParameterNull(nameof(documentInfo));

            _info = documentInfo;
        }

        /// <summary>
        /// Creates an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentSource">DocumentSource</see> class.
        /// </summary>
        public DocumentSource(DocumentInfo documentInfo, StreamResult documentStream) : this(documentInfo)
        {
            // Reading is deferred to CopyToStream; a null stream only fails when the copy runs,
            // not at construction.
            _copyToStream = targetStream =>
            {
                if (documentStream == null)
                    throw ExceptionUtil.ParameterNull(nameof(documentStream));

                // The source stream is disposed after a single copy, so this delegate can be run
                // only once successfully.
                using (documentStream.Stream)
                    documentStream.Stream.CopyTo(targetStream);
            };
        }

        /// <summary>
        /// Creates an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentSource">DocumentSource</see> class.
        /// </summary>
        public DocumentSource(DocumentInfo documentInfo, Func<StreamResult> documentStreamCallback) : this(documentInfo)
        {
            // The callback runs on each copy, so a new stream is obtained every time.
            _copyToStream = targetStream =>
            {
                if (documentStreamCallback == null)
                    throw ExceptionUtil.ParameterNull(nameof(documentStreamCallback));

                var documentStream = documentStreamCallback();

                if (documentStream == null)
                    throw ExceptionUtil.ParameterNull(nameof(documentStream));

                using (documentStream.Stream)
                    documentStream.Stream.CopyTo(targetStream);
            };
        }

        /// <summary>
        /// Creates an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentSource">DocumentSource</see> class.
        /// </summary>
        public DocumentSource(DocumentInfo documentInfo, byte[] documentBytes) : this(documentInfo)
        {
            // The same byte array is written on every call, so the copy can be repeated.
            _copyToStream = targetStream =>
            {
                if (documentBytes == null)
                    throw ExceptionUtil.ParameterNull(nameof(documentBytes));

                targetStream.Write(documentBytes, 0, documentBytes.Length);
            };
        }

        /// <summary>
        /// Creates an instance of the <see cref="GleamTech.DocumentUltimate.AspNet.DocumentSource">DocumentSource</see> class.
        /// </summary>
        public DocumentSource(DocumentInfo documentInfo, Func<byte[]> documentBytesCallback) : this(documentInfo)
        {
            _copyToStream = targetStream =>
            {
                if (documentBytesCallback == null)
                    throw ExceptionUtil.ParameterNull(nameof(documentBytesCallback));

                var documentBytes = documentBytesCallback();

                if (documentBytes == null)
                    throw ExceptionUtil.ParameterNull(nameof(documentBytes));

                targetStream.Write(documentBytes, 0, documentBytes.Length);
            };
        }

        /// <summary>
        /// The <see cref="GleamTech.DocumentUltimate.AspNet.DocumentInfo">DocumentInfo</see> instance described by the document source.
        /// </summary>
        public DocumentInfo Info
        {
            get { return _info; }
        }

        internal Action<Stream> CopyToStream
        {
            get { return _copyToStream; }
        }
    }
}
