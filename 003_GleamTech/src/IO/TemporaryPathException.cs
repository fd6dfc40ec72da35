namespace GleamTech.IO
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The exception that is thrown when temporary path is not found or there is a problem with accessing it.
    /// </summary>
    [DataContract(Namespace = Constants.XmlNamespace)]
    #pragma warning disable 615, 616
    [Serializable]
    #pragma warning restore 615, 616
    public class TemporaryPathException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryPathException"/> class.
        /// </summary>
        public TemporaryPathException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryPathException"/> class.
        /// </summary>
        public TemporaryPathException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
