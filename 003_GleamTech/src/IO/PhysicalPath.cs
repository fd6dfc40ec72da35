namespace GleamTech.IO
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a physical path.
    /// </summary>
    [DataContract(Namespace = Constants.XmlNamespace)]
    #pragma warning disable 615, 616
    [Serializable]
    #pragma warning restore 615, 616
    public sealed class PhysicalPath : PathBase<PhysicalPath>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicalPath"/> class.
        /// </summary>
        public PhysicalPath(string path) : base(path, Path.DirectorySeparatorChar)
        {
        }


        /// <summary>
        /// Converts the specified string to physical path.
        /// </summary>
        /// <param name="value">A string to convert to physical path.</param>
        /// <returns>Physical path.</returns>
        public static implicit operator PhysicalPath(string value) { return (value == null ? null : new PhysicalPath(value)); }

        /// <summary>
        /// Converts the specified physical path to string.
        /// </summary>
        /// <param name="value">A physical path to convert to string.</param>
        /// <returns>String.</returns>
        public static implicit operator string(PhysicalPath value) { return (value == null ? null : value.ToString()); }


        /// <summary>
        /// Represents an empty physical path.
        /// </summary>
        public static PhysicalPath Empty = new PhysicalPath(string.Empty);


        /// <summary>
        /// Used by CreateInstance to build derived paths without reparsing. The parts list is taken
        /// as is.
        /// </summary>
        private PhysicalPath(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash) : base(rootName, root, parts, pathSeparator, hasTrailingSlash)
        {
        }

        /// <summary>
        /// Parses the string with the platform directory separator.
        /// </summary>
        protected override PhysicalPath CreateInstance(string path) { return new PhysicalPath(path); }
        /// <summary>
        /// pathSeparator is passed through unchanged, so derived paths keep the separator of their
        /// source.
        /// </summary>
        protected override PhysicalPath CreateInstance(string rootName, string root, List<string> parts, char pathSeparator, bool hasTrailingSlash) { return new PhysicalPath(rootName, root, parts, pathSeparator, hasTrailingSlash); }
    }
}
