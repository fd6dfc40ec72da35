using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GleamTech.Reflection;
using GleamTech.Util;
using GleamTech.IO;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Provides metadata about supported document formats.
    /// </summary>
    public class DocumentFormatInfo
    {
        #region Instantiation

        private readonly HashSet<string> _extensions;
        internal DocumentFormatGroup formatGroup;
        private readonly DocumentFormat _format;
        private readonly string _defaultExtension;
        private readonly string _description;
        
        /// <summary>
        /// Static fields are filled by the static constructor, which builds every format's info
        /// once, before any lookup.
        /// </summary>
        private static readonly Type _documentFormatType;
        private static readonly Dictionary<DocumentFormat, DocumentFormatInfo> _formatInfos;
        private static readonly Dictionary<string, DocumentFormatInfo> _extensionFormatInfos;

        private DocumentFormatInfo(DocumentFormat format)
        {
            // The enum value's name is looked up as a field so its attributes can be read; the
            // field name also gives the default extension, e.g. format Docx gives "docx".
            var formatField = _documentFormatType.GetField(format.ToString());
            _format = format;
            _defaultExtension = formatField.Name.ToLowerInvariant();
            // Extensions compare case-insensitively, so "DOCX" and "docx" count as one entry and
            // the default extension is always included.
            _extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { DefaultExtension };

            var groupAttribute = formatField.GetCustomAttribute<FormatGroupAttribute>();
            if (groupAttribute != null)
                formatGroup = groupAttribute.Group;

            // Each FileExtensionAttribute adds an alternate extension; a repeat of the default
            // extension is ignored by the set.
            foreach (var extensionAttribute in formatField.GetCustomAttributes<FileExtensionAttribute>())
                _extensions.Add(extensionAttribute.Extension.ToLowerInvariant());

            var descriptionAttribute = formatField.GetCustomAttribute<DescriptionAttribute>();
            if (descriptionAttribute != null)
                _description = descriptionAttribute.Description;
        }

        #endregion

        #region Fields & Properties

        /// <summary>
        /// Gets the document format of current <see cref="DocumentFormatInfo"/>.
        /// </summary>
        public DocumentFormat Value
        {
            get { return _format; }
        }

        /// <summary>
        /// Gets the group info the document format belongs to.
        /// </summary>
        public DocumentFormatGroupInfo Group
        {
            get { return DocumentFormatGroupInfo.Get(formatGroup); }
        }

        /// <summary>
        /// Gets the default extension name for files of current document format.
        /// </summary>
        public string DefaultExtension
        {
            get { return _defaultExtension; }
        }

        /// <summary>
        /// Gets all extension names for document files of this format type.
        /// This list includes the <see cref="DefaultExtension"/> of current <see cref="DocumentFormatInfo"/>.
        /// </summary>
        public IEnumerable<string> Extensions
        {
            get { return _extensions; }
        }

        /// <summary>
        /// Gets the description of current document format.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Indicates whether current document format is supported for
        /// loading or saving for specified engine.
        /// </summary>
        /// <param name="formatSupport"><see cref="DocumentFormatSupport"/> enumeration value.</param>
        /// <param name="engine"><see cref="DocumentEngine"/> enumeration value.</param>
        /// <returns><code>true</code> if format is supported; <code>false</code> otherwise.</returns>
        public bool SupportedFor(DocumentFormatSupport formatSupport, DocumentEngine engine)
        {
            var engineName = engine.ToString();

            switch (formatSupport)
            {
                // The single-engine overload checks only the named engine; an engine that cannot
                // be resolved counts as unsupported.
                case DocumentFormatSupport.Load: return SupportedForLoad(engineName);
                case DocumentFormatSupport.Save: return SupportedForSave(engineName);
                case DocumentFormatSupport.Both: return SupportedForLoad(engineName) && SupportedForSave(engineName);
                case DocumentFormatSupport.Either: return SupportedForLoad(engineName) || SupportedForSave(engineName);
                case DocumentFormatSupport.None: return !SupportedForLoad(engineName) && !SupportedForSave(engineName);
            }

            // Reached only for a DocumentFormatSupport value not listed above.
            return false;
        }

        /// <summary>
        /// Indicates whether current document format is supported for
        /// loading or saving for specified engines
        /// </summary>
        /// <param name="formatSupport"><see cref="DocumentFormatSupport"/> enumeration value.</param>
        /// <param name="engineFilter"><see cref="DocumentEngineFilter"/> enumeration value.</param>
        /// <returns><code>true</code> if format is supported; <code>false</code> otherwise.</returns>
        public bool SupportedFor(DocumentFormatSupport formatSupport, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
        {
            switch (formatSupport)
            {
                case DocumentFormatSupport.Load: return SupportedForLoad(engineFilter);
                case DocumentFormatSupport.Save: return SupportedForSave(engineFilter);
                case DocumentFormatSupport.Both: return SupportedForLoad(engineFilter) && SupportedForSave(engineFilter);
                case DocumentFormatSupport.Either: return SupportedForLoad(engineFilter) || SupportedForSave(engineFilter);
                case DocumentFormatSupport.None: return !SupportedForLoad(engineFilter) && !SupportedForSave(engineFilter);
            }

            return false;
        }

        private bool SupportedForLoad(string engineName)
        {
            // Any failure to resolve the engine or query it is reported as unsupported rather than
            // thrown.
            try
            {
                return ConversionEngine.GetEngineByName(engineName).CanLoad(Value);
            }
            catch
            {
                return false;
            }
        }

        private bool SupportedForLoad(DocumentEngineFilter engineFilter)
        {
            switch (engineFilter)
            {
                case DocumentEngineFilter.All: return ConversionEngine.GetEngineNames().All(SupportedForLoad);
                case DocumentEngineFilter.Any: return ConversionEngine.GetEngineNames().Any(SupportedForLoad);
                // None here means "no engine can load", so it is true only when none can.
                case DocumentEngineFilter.None: return !ConversionEngine.GetEngineNames().Any(SupportedForLoad);
            }

            return false;
        }

        private bool SupportedForSave(string engineName)
        {
            try
            {
                return ConversionEngine.GetEngineByName(engineName).CanSave(Value);
            }
            catch
            {
                return false;
            }
        }

        private bool SupportedForSave(DocumentEngineFilter engineFilter)
        {
            switch (engineFilter)
            {
                case DocumentEngineFilter.All: return ConversionEngine.GetEngineNames().All(SupportedForSave);
                case DocumentEngineFilter.Any: return ConversionEngine.GetEngineNames().Any(SupportedForSave);
                // As with loading, None is true only when no engine can save the format.
                case DocumentEngineFilter.None: return !ConversionEngine.GetEngineNames().Any(SupportedForSave);
            }

            return false;
        }

        /// <summary>
        /// Returns a string that represents current document format.
        /// </summary>
        public override string ToString() { return Description; }

        #endregion

        #region Static members

        static DocumentFormatInfo()
        {
            _documentFormatType = typeof(DocumentFormat);
            _formatInfos = new Dictionary<DocumentFormat, DocumentFormatInfo>();
            _extensionFormatInfos = new Dictionary<string, DocumentFormatInfo>(StringComparer.OrdinalIgnoreCase);

            // Every enum value gets an entry, including values such as Detect if the enum declares
            // them.
            foreach (var format in Enum<DocumentFormat>.GetValues())
            {
                var documentFormatInfo = new DocumentFormatInfo(format);
                _formatInfos.Add(format, documentFormatInfo);

                foreach (var extension in documentFormatInfo.Extensions)
                    _extensionFormatInfos.Add(extension, documentFormatInfo);
            }
        }

        /// <summary>
        /// Gets the collection of document formats that are supported for
        /// the specified <see cref="DocumentFormatSupport"/> and <see cref="DocumentEngine"/>.
        /// </summary>
        /// <param name="formatSupport"><see cref="DocumentFormatSupport"/> enumeration value.</param>
        /// <param name="engine"><see cref="DocumentEngine"/> enumeration value.</param>
        public static IEnumerable<DocumentFormatInfo> Enumerate(DocumentFormatSupport formatSupport, DocumentEngine engine)
        {
            foreach (var pair in _formatInfos)
            {
                var documentFormatInfo = pair.Value;

                if (documentFormatInfo.SupportedFor(formatSupport, engine))
                    yield return documentFormatInfo;
            }
        }

        /// <summary>
        /// Gets the collection of document formats that are supported for
        /// the specified <see cref="DocumentFormatSupport"/> and <see cref="DocumentEngineFilter"/>.
        /// </summary>
        /// <param name="formatSupport"><see cref="DocumentFormatSupport"/> enumeration value.</param>
        /// <param name="engineFilter"><see cref="DocumentEngineFilter"/> enumeration value.</param>
        public static IEnumerable<DocumentFormatInfo> Enumerate(
            DocumentFormatSupport formatSupport = DocumentFormatSupport.Either,
            DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
        {
            foreach (var pair in _formatInfos)
            {
                var documentFormatInfo = pair.Value;

                if (documentFormatInfo.SupportedFor(formatSupport, engineFilter))
                    yield return documentFormatInfo;
            }
        }

        /// <summary>
        /// Gets the collection of all extensions that are supported for
        /// the specified <see cref="DocumentFormatSupport"/> and <see cref="DocumentEngine"/>.
        /// </summary>
        /// <param name="formatSupport"><see cref="DocumentFormatSupport"/> enumeration value.</param>
        /// <param name="engine"><see cref="DocumentEngine"/> enumeration value.</param>
        public static IEnumerable<string> EnumerateExtensions(DocumentFormatSupport formatSupport, DocumentEngine engine)
        {
            // One entry per extension, so a format with three extensions can yield three strings.
            foreach (var pair in _extensionFormatInfos)
            {
                var documentFormatInfo = pair.Value;

                if (documentFormatInfo.SupportedFor(formatSupport, engine))
                    yield return pair.Key;
            }
        }

        /// <summary>
        /// Gets the collection of all extensions that are supported for
        /// the specified <see cref="DocumentFormatSupport"/> and <see cref="DocumentEngineFilter"/>.
        /// </summary>
        /// <param name="formatSupport"><see cref="DocumentFormatSupport"/> enumeration value.</param>
        /// <param name="engineFilter"><see cref="DocumentEngineFilter"/> enumeration value.</param>
        public static IEnumerable<string> EnumerateExtensions(
            DocumentFormatSupport formatSupport = DocumentFormatSupport.Either,
            DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
        {
            foreach (var pair in _extensionFormatInfos)
            {
                var documentFormatInfo = pair.Value;

                if (documentFormatInfo.SupportedFor(formatSupport, engineFilter))
                    yield return pair.Key;
            }
        }

        /// <summary>
        /// Gets <see cref="DocumentFormatInfo"/> object representing document format
        /// of specified file by just file's extension.
        /// </summary>
        /// <param name="file">Name or path of a document file.</param>
        public static DocumentFormatInfo Get(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return null;

            var path = new BackSlashPath(file);
            // For "report.PDF" the extension is "PDF"; the lookup ignores case.
            var extension = path.ExtensionWithoutDot;

            // A name with no extension, such as ".docx" or "docx", falls back to the file name
            // with leading dots removed, so a bare extension string also resolves.
            if (extension.Length == 0)
                extension = path.FileName.TrimStart('.');

            DocumentFormatInfo result;
            if (_extensionFormatInfos.TryGetValue(extension, out result))
                return result;

            // Null, not an exception, signals an unknown extension or an empty name.
            return null;
        }

        /// <summary>
        /// Gets <see cref="DocumentFormatInfo"/> object for a specified <see cref="DocumentFormat"/>
        /// enumeration value.
        /// </summary>
        /// <param name="format"><see cref="DocumentFormat"/> enumeration value.</param>
        public static DocumentFormatInfo Get(DocumentFormat format)
        {
            DocumentFormatInfo result;
            if (_formatInfos.TryGetValue(format, out result))
                return result;

            return null;
        }

        #endregion
    }
}
