/*
 * Builds, stores and reads back the cache entries that let a document be shown from converted
 * files instead of being converted on every request. GetCacheInfo describes a document from one of
 * three sources: a DocumentSource, a document handler type, or a file name with a location. From
 * that it derives a chain of cache keys: source, an optional source copy, PDF, XPZ and a JSON info
 * file. GetOrAddXpz converts the PDF produced by GetOrAddPdf, so the PDF entry is created first if
 * it is missing. SaveCacheInfo and LoadCacheInfo persist the DocumentCacheInfo with the same
 * static serializer, so another process can continue the work from the info key alone.
 */
namespace GleamTech.DocumentUltimate.AspNet
{
    using System.Collections.Generic;
    using System.IO;
    using System;

    using GleamTech.Caching;
    using GleamTech.FileSystems;
    using GleamTech.IO;
    using GleamTech.Util;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    using JsonSerializer = Newtonsoft.Json.JsonSerializer;

    /// <summary>
    /// Cache manager for documents.
    /// </summary>
    public class DocumentCache : FileCache
    {
        /// <summary>
        /// Both the cache-key parts and the saved info file are serialized with these settings.
        /// StringEnumConverter writes enums by name. TypeNameHandling.Auto writes a type name
        /// whenever the runtime type differs from the declared type, so derived option classes keep
        /// their type when the info file is read back.
        /// </summary>
        private static readonly JsonSerializerSettings CacheInfoJsonSettings =
            new JsonSerializerSettings
            {
                ContractResolver = new StringJsonContractResolver(),
                TypeNameHandling = TypeNameHandling.Auto,
                Converters = new List<JsonConverter> { new StringEnumConverter() }
            };

        /// <summary>
        /// A single shared serializer built from the same settings, used by SaveCacheInfo and
        /// LoadCacheInfo.
        /// </summary>
        private static readonly JsonSerializer cacheInfoJsonSerializer = JsonSerializer.Create(CacheInfoJsonSettings);

        private readonly DocumentUltimateConfiguration _configuration;
        private readonly bool _hasValidLicense;
        private readonly string _eventOwnerName;
        private readonly bool _encryptionEnabled;
        private readonly bool _keepVariations;

        /// <summary>
        /// Creates a DocumentCache instance.
        /// </summary>
        public DocumentCache(Location location, bool encryptionEnabled = true, bool keepVariations = false,
            DocumentUltimateConfiguration configuration = null) : base(location)
        {
            _encryptionEnabled = encryptionEnabled;
            _keepVariations = keepVariations;
            // A null configuration falls back to DocumentUltimateConfiguration.Current.
            _configuration = configuration ?? DocumentUltimateConfiguration.Current;
            // The license is checked once, here, and the result is reused by GetCacheInfo when it
            // chooses watermarks for every document.
            _hasValidLicense = _configuration.HasValidLicense();
            _eventOwnerName = "[DocumentLocation]:";
        }

        /// <summary>
        /// Gets whether the cached documents are encrypted.
        /// </summary>
        public bool EncryptionEnabled
        {
            get { return _encryptionEnabled; }
        }

        /// <summary>
        /// Gets whether user options of the documents are in the cache keys.
        /// If not, only the first cached version of documents will be available where the user options are ignored.
        /// </summary>
        public bool KeepVariations
        {
            get { return _keepVariations; }
        }

        /// <summary>
        /// Returns a <see cref="DocumentCacheInfo"/> for the given document options.
        /// </summary>
        public DocumentCacheInfo GetCacheInfo(DocumentOptions documentOptions)
        {
            if (documentOptions == null)
                throw ExceptionUtil.ParameterNull("documentOptions");

            var cacheInfo = new DocumentCacheInfo();

            // There are three mutually exclusive ways to identify the document. A DocumentSource
            // takes priority, then a handler type, and otherwise Document is treated as a file in
            // a location.
            if (documentOptions.DocumentSource != null)
            {
                var documentInfo = documentOptions.DocumentSource.Info;

                cacheInfo.DocumentFileName = documentInfo.FileName;
                cacheInfo.InputOptions = documentOptions.GetInputOptions(documentInfo.Format ?? DocumentFormat.Unknown, DocumentFormat.Pdf, documentInfo);

                // For a DocumentSource, the source key comes from the source's own unique id and
                // file name rather than from file metadata.
                cacheInfo.CacheSourceKey = new FileCacheSourceKey(documentInfo.UniqueId, documentInfo.FileName);

                // Add a copy of the source document to the cache folder for later conversions
                var sourceExtension = new BackSlashPath(documentInfo.FileName).ExtensionWithoutDot;

                // When the file name has no extension but the format is known, the format's
                // default extension is used for the cached copy.
                if (sourceExtension.Length == 0 && documentInfo.Format != null)
                    sourceExtension = DocumentFormatInfo.Get(documentInfo.Format.Value).DefaultExtension;

                // The copy key is derived from the source key plus an "original" part, which keeps
                // it apart from converted entries of the same source.
                cacheInfo.CacheCopyKey = new FileCacheKey(cacheInfo.CacheSourceKey, sourceExtension,
                    new[] { "original" });

                // GetOrAdd writes the copy only if it is not already cached. GetOrAddPdf later
                // converts from this cached copy instead of going back to the DocumentSource.
                GetOrAdd(cacheInfo.CacheCopyKey, cacheFileStream => documentOptions.DocumentSource.CopyToStream(cacheFileStream));
            }
            else if (documentOptions.DocumentHandlerType != null)
            {
                if (documentOptions.Document == null)
                    throw ExceptionUtil.ParameterNull("Document");

                if (string.IsNullOrWhiteSpace(documentOptions.Document))
                    throw ExceptionUtil.ParameterEmptyString("Document");

                // The handler type needs a public parameterless constructor. GetOrAddPdf creates a
                // separate instance when it converts the document.
                var documentHandler = (IDocumentHandler)Activator.CreateInstance(documentOptions.DocumentHandlerType);
                var documentInfo = documentHandler.GetInfo(documentOptions.Document, documentOptions.DocumentHandlerParameters);

                // A handler that returns no info stops the method, because the file name, format
                // and source key all depend on it.
                if (documentInfo == null)
                    throw ExceptionUtil.ParameterNull("documentInfo");

                cacheInfo.Document = documentOptions.Document;
                cacheInfo.DocumentHandlerType = documentOptions.DocumentHandlerType;
                cacheInfo.DocumentHandlerParameters = documentOptions.DocumentHandlerParameters;

                cacheInfo.DocumentFileName = documentInfo.FileName;
                cacheInfo.InputOptions = documentOptions.GetInputOptions(documentInfo.Format ?? DocumentFormat.Unknown, DocumentFormat.Pdf, documentInfo);
                cacheInfo.CacheSourceKey = new FileCacheSourceKey(documentInfo.UniqueId, documentInfo.FileName);
            }
            else
            {
                if (documentOptions.Document == null)
                    throw ExceptionUtil.ParameterNull("Document");

                if (string.IsNullOrWhiteSpace(documentOptions.Document))
                    throw ExceptionUtil.ParameterEmptyString("Document");

                var document = documentOptions.Document;
                var documentLocation = documentOptions.DocumentLocation;

                // With no location, Document is taken as a full path and split. For example,
                // "C:\Docs\a.docx" becomes document "a.docx" in location "C:\Docs".
                if (documentLocation == null)
                {
                    var documentPath = new BackSlashPath(document);

                    document = documentPath.FileName;
                    documentLocation = documentPath.Parent().ToString();
                }

                IFile documentFile;

                // The file system is only opened to read the file's metadata here; GetOrAddPdf
                // opens it again to read the content.
                using (var fileSystem = documentLocation.CreateFileSystem(_eventOwnerName))
                {
                    documentFile = fileSystem.GetFile(document);
                }

                cacheInfo.Document = document;
                cacheInfo.DocumentLocation = documentLocation;
                cacheInfo.DocumentFileName = documentFile.Name;

                // An explicit DocumentFormat wins. Otherwise the format is inferred from the
                // document name, falling back to Unknown.
                cacheInfo.InputOptions = documentOptions.GetInputOptions(
                    (documentOptions.DocumentFormat != DocumentFormat.Unknown) ? documentOptions.DocumentFormat : (DocumentFormatInfo.Get(document) ?? DocumentFormatInfo.Unknown).Value,
                    DocumentFormat.Pdf, null);

                // Keying on name, size and modification date means that changing the file produces
                // a new source key, and so new PDF and XPZ entries.
                cacheInfo.CacheSourceKey = new FileCacheSourceKey(documentFile.Name, documentFile.Size, documentFile.DateModified);
            }

            // Trial watermarks depend on the license flag captured in the constructor. They become
            // part of the PDF key, so watermarked and clean output are cached separately.
            cacheInfo.PdfOutputOptions = new PdfOutputOptions { Watermarks = documentOptions.GetWatermarksWithTrial(_hasValidLicense) };
            cacheInfo.XpzOutputOptions = new XpzOutputOptions
            { 
                Password = EncryptionEnabled ? cacheInfo.CacheSourceKey.Value : null,
                HighQualityEnabled = documentOptions.HighQualityEnabled
            };

            // The JSON of the input and PDF options forms the variable part of the PDF key.
            var pdfKeyParts = new[]
            {
                JsonConvert.SerializeObject(cacheInfo.InputOptions, CacheInfoJsonSettings),
                JsonConvert.SerializeObject(cacheInfo.PdfOutputOptions, CacheInfoJsonSettings)
            };

            // With KeepVariations, the option parts are required parts of the key, so each option
            // set gets its own PDF. Without it they are only expected parts, and, as the
            // KeepVariations summary describes, the first cached version is served whatever the
            // options.
            cacheInfo.CachePdfKey = new FileCacheKey(cacheInfo.CacheSourceKey, "pdf",
                requiredParts: (KeepVariations ? pdfKeyParts : null), expectedParts: (KeepVariations ? null : pdfKeyParts));

            var xpzKeyParts = new[]
            {
                JsonConvert.SerializeObject(cacheInfo.XpzOutputOptions, CacheInfoJsonSettings),
            };

            // The XPZ key is built on top of the PDF key, so any change that produces a different
            // PDF key also produces a different XPZ key.
            cacheInfo.CacheXpzKey = new FileCacheKey(cacheInfo.CachePdfKey, "xpz",
                requiredParts: (KeepVariations ? xpzKeyParts : null), expectedParts: (KeepVariations ? null : xpzKeyParts));

            // The info key hangs off the XPZ key, so one info file exists per XPZ variation.
            cacheInfo.CacheInfoKey = new FileCacheKey(cacheInfo.CacheXpzKey, "json");

            return cacheInfo;
        }

        /// <summary>
        /// Saves the given cache info to the cache folder.
        /// This is useful when the cache info needs to be fetched from a client or worker.
        /// </summary>
        public void SaveCacheInfo(DocumentCacheInfo cacheInfo)
        {
            // AddOrUpdate overwrites any existing info file, so the file always reflects the
            // latest GetCacheInfo result for that key.
            AddOrUpdate(cacheInfo.CacheInfoKey, cacheFileStream =>
            {
                using (var streamWriter = new StreamWriter(cacheFileStream))
                using (var jsonWriter = new JsonTextWriter(streamWriter))
                {
                    jsonWriter.Formatting = Formatting.Indented;

                    cacheInfoJsonSerializer.Serialize(jsonWriter, cacheInfo);
                }
            });
        }

        /// <summary>
        /// Loads the cache info with the given cache info key from the cache folder.
        /// This is useful when the cache info needs to be fetched from a client or worker.
        /// </summary>
        public DocumentCacheInfo LoadCacheInfo(FileCacheKey cacheInfoKey)
        {
            // A missing entry is reported as an exception rather than as null, so callers never
            // receive a null info.
            var cacheItem = Get(cacheInfoKey);

            if (cacheItem == null)
                throw new Exception("Document cache info is not found.");

            using (var jsonStream = cacheItem.OpenRead())
            using (var streamReader = new StreamReader(jsonStream))
            using (var jsonReader = new JsonTextReader(streamReader))
                return cacheInfoJsonSerializer.Deserialize<DocumentCacheInfo>(jsonReader);
        }
        
        /// <summary>
        /// Caches the given document according to the document options for future renders.
        /// </summary>
        public FileCacheItem PreCacheDocument(DocumentOptions documentOptions)
        {
            // The info is saved before any conversion starts, so a client or worker can load it by
            // key while the XPZ is still being produced.
            var cacheInfo = GetCacheInfo(documentOptions);

            SaveCacheInfo(cacheInfo);

            return GetOrAddXpz(cacheInfo);
        }

        /// <summary>
        /// Gets or adds the document in PDF format according to the cache information provided.
        /// </summary>
        public FileCacheItem GetOrAddPdf(DocumentCacheInfo cacheInfo)
        {
            // The converter runs only when the PDF key has no entry yet. Each branch below matches
            // one branch of GetCacheInfo, depending on which fields the info carries.
            return GetOrAdd(cacheInfo.CachePdfKey, cacheFileStream =>
            {
                // If the original document file is in the cache, use that instead
                if (cacheInfo.CacheCopyKey != null)
                {
                    var documentItem = Get(cacheInfo.CacheCopyKey);
                    // The copy is written during GetCacheInfo. If it has been removed from the
                    // cache since then, conversion fails here instead of reading the source again.
                    if (documentItem == null)
                        throw new Exception("Source copy in cache folder does not exist so conversion to PDF failed.");

                    using (var cacheCopyStream = documentItem.OpenRead())
                    {
                        var converter = new DocumentConverter(cacheCopyStream, cacheInfo.InputOptions, _configuration) { IntegratedMode = true };
                        converter.ConvertTo(cacheFileStream, cacheInfo.PdfOutputOptions);
                    }
                }
                else if (cacheInfo.DocumentHandlerType != null)
                {
                    var converter = new DocumentConverter(cacheInfo.Document, cacheInfo.InputOptions, new InputHandlerAdapter((IDocumentHandler)Activator.CreateInstance(cacheInfo.DocumentHandlerType), cacheInfo.DocumentHandlerParameters), _configuration) { IntegratedMode = true };
                    converter.ConvertTo(cacheFileStream, cacheInfo.PdfOutputOptions);
                }
                else
                {
                    // Both the file system and the document stream are disposed after conversion;
                    // only the converted PDF remains, in the cache stream.
                    using (var fileSystem = cacheInfo.DocumentLocation.CreateFileSystem(_eventOwnerName))
                    using (var documentStream = fileSystem.OpenFile(cacheInfo.Document))
                    {
                        var converter = new DocumentConverter(documentStream, cacheInfo.InputOptions, _configuration) { IntegratedMode = true };
                        converter.ConvertTo(cacheFileStream, cacheInfo.PdfOutputOptions);
                    }
                }
            });
        }

        /// <summary>
        /// Gets or adds the document in XPZ format according to the cache information provided.
        /// </summary>
        public FileCacheItem GetOrAddXpz(DocumentCacheInfo cacheInfo)
        {
            // XPZ is always produced from the PDF entry, so a missing PDF is converted first,
            // inside this callback.
            return GetOrAdd(cacheInfo.CacheXpzKey, cacheFileStream =>
            {
                using (var pdfStream = GetOrAddPdf(cacheInfo).OpenRead())
                {
                    // The input is always treated as PDF, whatever the original format, because
                    // the stream is the cached PDF.
                    var converter = new DocumentConverter(pdfStream, new InputOptions(DocumentFormat.Pdf), _configuration) { IntegratedMode = true };
                    converter.ConvertTo(cacheFileStream, cacheInfo.XpzOutputOptions);
                }
            });
        }
    }
}
