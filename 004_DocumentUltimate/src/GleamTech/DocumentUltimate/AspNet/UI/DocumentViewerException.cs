using System;
using GleamTech.IO;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <summary>
    /// The exception that is thrown when a <see cref="DocumentViewer"/> produces an error.
    /// </summary>
    public sealed class DocumentViewerException : SafePathException<DocumentViewerException>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewerException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DocumentViewerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewerException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public DocumentViewerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewerException"/> class with a specified embedded exception object.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public DocumentViewerException(Exception innerException) : base(innerException)
        {
        }
    }
}
