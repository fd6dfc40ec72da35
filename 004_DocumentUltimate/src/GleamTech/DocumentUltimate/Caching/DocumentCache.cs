/*
 * Builds and maintains a file cache in which each source document becomes a chain of derived
 * files: an optional copy of the original, a PDF conversion, an xpz file produced from that PDF,
 * and a JSON record describing them all. CreateCacheInfo derives every key from one source key,
 * and each later key is built on the previous one, so a change in the document or its options
 * changes every key below it. SaveCacheInfo persists that record. GetOrAddPdf and GetOrAddXpz
 * create files on demand, and the PDF conversion writes the attachments it finds back into the
 * record. Embedded attachments are addressed by pipe-separated paths such as "a.pdf|b.docx", which
 * are resolved one level at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GleamTech.Caching;
using GleamTech.FileProviders;
using GleamTech.FileSystems;
using GleamTech.IO;
using GleamTech.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GleamTech.DocumentUltimate.Caching
{
    public class DocumentCache : FileCache
    {
        /// <summary>
        /// Auto type names let polymorphic values, such as the FileProvider in the record,
        /// round-trip as their concrete type. Enums are written as names rather than numbers. The
        /// same settings also produce the option strings that become part of the cache keys.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };
        private static readonly JsonSerializer _jsonSerializer = JsonSerializer.Create(_jsonSerializerSettings);

        private  readonly DocumentUltimateConfiguration _configuration;
        /// <summary>
        /// Result of the license check made once in the constructor, later passed to
        /// GetRenderWatermarks when building the PDF options.
        /// </summary>
        private readonly bool _transformationSupported;
        
        private readonly bool _encryptionEnabled;
        private readonly bool _keepVariations;

        public DocumentCache(Location location, bool encryptionEnabled = true, bool keepVariations = false, DocumentUltimateConfiguration configuration = null)
            : base(location)
        {
            _encryptionEnabled = encryptionEnabled;
            _keepVariations = keepVariations;

            // Falls back to the current global configuration when none is given, and the license
            // check below is made against whichever configuration is used.
            _configuration = configuration ?? DocumentUltimateConfiguration.Current;
            _transformationSupported = _configuration.IsLicensed();
        }

        public bool EncryptionEnabled
        {
            get { return _encryptionEnabled; }
        }

        public bool KeepVariations
        {
            get { return _keepVariations; }
        }

        /// <summary>
        /// Collects everything needed to produce and find the cached files without converting
        /// anything. Nothing is written to the cache until SaveCacheInfo is called.
        /// </summary>
        public DocumentCacheInfo CreateCacheInfo(FileProvider document, DocumentCacheOptions documentCacheOptions = null)
        {
            if (document == null)
                throw ExceptionUtil.ParameterNull("document");

            if (documentCacheOptions == null)
                documentCacheOptions = new DocumentCacheOptions();

            var cacheInfo = new DocumentCacheInfo();
            var documentInfo = document.GetInfo();

            cacheInfo.Document = document;
            cacheInfo.DocumentFileName = documentInfo.Name;
            cacheInfo.DownloadFileName = documentCacheOptions.DownloadFileName;

            var extension = new BackSlashPath(documentInfo.Name).ExtensionWithoutDot;

            // A name without an extension gets the default extension of the requested format. For
            // example, "report" with a format whose default extension is docx becomes
            // "report.docx", so the copy key and later steps have an extension to work with.
            if (extension.Length == 0 && documentCacheOptions.Format != DocumentFormat.Unknown)
            {
                extension = DocumentFormatInfo.Get(documentCacheOptions.Format).DefaultExtension;
                cacheInfo.DocumentFileName += "." + extension;
            }

            // An explicit format wins over detection from the name, and a name that cannot be
            // detected gives Unknown. Detection uses the original name, which only matters when no
            // format was given.
            var documentFormat = documentCacheOptions.Format != DocumentFormat.Unknown
                ? documentCacheOptions.Format
                : (DocumentFormatInfo.Get(documentInfo.Name) != null
                    ? DocumentFormatInfo.Get(documentInfo.Name).Value
                    : DocumentFormat.Unknown);

            // Input options are chosen for converting this format to PDF.
            cacheInfo.InputOptions = documentCacheOptions.GetInputOptionsFor(documentFormat, DocumentFormat.Pdf, cacheInfo.DocumentFileName);

            // When neither the size nor the modification date is known, the key is built from the
            // provider's file and name instead. When only one is known, the missing one is
            // replaced by -1 or DateTime.MinValue.
            if (documentInfo.Size == null && documentInfo.DateModified == null)
            {
                cacheInfo.CacheSourceKey = new FileCacheSourceKey(
                    document.File,
                    cacheInfo.DocumentFileName,
                    null);
            }
            else
            {
                cacheInfo.CacheSourceKey = new FileCacheSourceKey(
                    cacheInfo.DocumentFileName,
                    documentInfo.Size ?? -1,
                    documentInfo.DateModified ?? DateTime.MinValue,
                    null);
            }

            // A provider that reports it cannot be serialized gets its content copied into the
            // cache under a key marked "original". PendingCopy defers the actual copy to
            // SaveCacheInfo, and the later reads in GetOrAddPdf and OpenDocumentStream use this
            // copy instead of the provider.
            if (!document.CanSerialize)
            {
                cacheInfo.CacheCopyKey = new FileCacheKey(cacheInfo.CacheSourceKey, extension, new[] { "original" });
                cacheInfo.PendingCopy = true;
            }

            cacheInfo.PdfOutputOptions = new PdfOutputOptions
            {
                Watermarks = documentCacheOptions.GetRenderWatermarks(_transformationSupported),
                Attachments = documentCacheOptions.Attachments.ToArray()
            };

            // With encryption enabled, the xpz password is the source key's value, so the password
            // changes whenever the source key does.
            cacheInfo.XpzOutputOptions = new XpzOutputOptions
            {
                Password = EncryptionEnabled ? cacheInfo.CacheSourceKey.Value : null,
                HighQualityEnabled = documentCacheOptions.HighQualityEnabled
            };

            // The serialized input and PDF options become part of the PDF key, so different
            // options lead to different PDF keys. KeepVariations decides whether they go in the
            // third or the fourth argument of FileCacheKey.
            var pdfVariationKeys = new[]
            {
                JsonConvert.SerializeObject(cacheInfo.InputOptions, _jsonSerializerSettings),
                JsonConvert.SerializeObject(cacheInfo.PdfOutputOptions, _jsonSerializerSettings)
            };

            cacheInfo.CachePdfKey = new FileCacheKey(
                cacheInfo.CacheSourceKey,
                "pdf",
                KeepVariations ? pdfVariationKeys : null,
                KeepVariations ? null : pdfVariationKeys);

            var xpzVariationKeys = new[]
            {
                JsonConvert.SerializeObject(cacheInfo.XpzOutputOptions, _jsonSerializerSettings)
            };

            // The xpz key builds on the PDF key plus its own serialized xpz options, so any change
            // to the source or the PDF options also changes it.
            cacheInfo.CacheXpzKey = new FileCacheKey(
                cacheInfo.CachePdfKey,
                "xpz",
                KeepVariations ? xpzVariationKeys : null,
                KeepVariations ? null : xpzVariationKeys);
            
            // The record is stored under a key derived from the xpz key, so loading it requires a
            // key built from the same document and options.
            cacheInfo.CacheInfoKey = new FileCacheKey(cacheInfo.CacheXpzKey, "json");

            return cacheInfo;
        }

        /// <summary>
        /// Writes the record as indented JSON, but first copies the original document if that copy
        /// is still pending.
        /// </summary>
        public void SaveCacheInfo(DocumentCacheInfo cacheInfo)
        {
            if (cacheInfo == null)
                throw ExceptionUtil.ParameterNull("cacheInfo");

            // Attachments is null when this record has not yet been through a PDF conversion.
            // Carrying over the list stored under the same key keeps attachments found by an
            // earlier conversion.
            if (cacheInfo.Attachments == null)
            {
                //File already cached before, possibly another document transform can be preserved from older cache info
                var oldCacheInfo = LoadCacheInfo(cacheInfo.CacheInfoKey, false, true);

                if (oldCacheInfo != null)
                    cacheInfo.Attachments = oldCacheInfo.Attachments;
            }

            if (cacheInfo.PendingCopy)
            {
                GetOrAdd(cacheInfo.CacheCopyKey, cacheFileStream =>
                {
                    using (var documentStream = cacheInfo.Document.OpenRead())
                        documentStream.CopyTo(cacheFileStream);
                });

                // The flag is cleared only after the copy succeeds, so a failed copy is attempted
                // again on the next save.
                cacheInfo.PendingCopy = false;
            }
            
            AddOrUpdate(cacheInfo.CacheInfoKey, cacheFileStream =>
            {
                using (var streamWriter = new StreamWriter(cacheFileStream))
                {
                    using (var jsonWriter = new JsonTextWriter(streamWriter))
                    {
                        jsonWriter.Formatting = Formatting.Indented;
                        // Errors collects the exceptions that RecordError swallowed. It is cleared
                        // first so only this write's errors cause the throw, and the throw happens
                        // inside the factory passed to AddOrUpdate.
                        cacheInfo.Errors.Clear();
                        _jsonSerializer.Serialize(jsonWriter, cacheInfo);
                        if (cacheInfo.Errors.Count > 0)
                            throw new Exception("Error serializing document cache info.",
                                new AggregateException(cacheInfo.Errors));
                    }
                }
            });
        }

        /// <summary>
        /// Throws or returns null when no record exists, depending on throwIfNotExists. With
        /// ignoreDeserializationErrors set, a record is returned even if some of its members failed
        /// to deserialize.
        /// </summary>
        public DocumentCacheInfo LoadCacheInfo(FileCacheKey cacheInfoKey, bool throwIfNotExists = true, bool ignoreDeserializationErrors = false)
        {
            var cacheItem = Get(cacheInfoKey);

            if (cacheItem == null)
            {
                if (throwIfNotExists)
                    throw new Exception("Document cache info is not found.");

                return null;
            }

            using (var stream = cacheItem.OpenRead())
            using (var streamReader = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(streamReader))
            {
                var cacheInfo = _jsonSerializer.Deserialize<DocumentCacheInfo>(jsonTextReader);

                if (!ignoreDeserializationErrors && cacheInfo != null && cacheInfo.Errors.Count > 0)
                    throw new Exception("Error deserializing document cache info.",
                        new AggregateException(cacheInfo.Errors));

                return cacheInfo;
            }
        }

        /// <summary>
        /// Full warm-up: builds and saves the record, then produces the xpz, whose factory in turn
        /// produces the PDF if it is missing.
        /// </summary>
        public FileCacheItem PreCacheDocument(FileProvider document, DocumentCacheOptions documentCacheOptions = null)
        {
            DocumentCacheInfo cacheInfo = CreateCacheInfo(document, documentCacheOptions);
            SaveCacheInfo(cacheInfo);

            return GetOrAddXpz(cacheInfo);
        }
        
        /// <summary>
        /// attachment may be a nested path such as "a.zip|b.docx". The main PDF is always obtained
        /// first, and the path is then walked one name at a time.
        /// </summary>
        public FileCacheItem GetOrAddPdf(DocumentCacheInfo cacheInfo, string attachment = null)
        {
            if (cacheInfo == null)
                throw ExceptionUtil.ParameterNull("cacheInfo");

            var cachePdfItem = GetOrAdd(cacheInfo.CachePdfKey, cacheFileStream =>
            {
                Stream sourceStream;

                // A cached copy exists only for providers that could not be serialized. If that
                // copy has gone from the cache, there is no source left to convert.
                if (cacheInfo.CacheCopyKey != null)
                {
                    var originalCopyItem = Get(cacheInfo.CacheCopyKey);

                    if (originalCopyItem == null)
                        throw new Exception("Source copy in cache folder does not exist so conversion to PDF failed.");

                    sourceStream = originalCopyItem.OpenRead();
                }
                else
                {
                    sourceStream = cacheInfo.Document.OpenRead();
                }

                using (sourceStream)
                {
                    var documentConverter = new DocumentConverter(sourceStream, cacheInfo.InputOptions, _configuration);

                    documentConverter.IntegratedMode = true;
                    var result = documentConverter.ConvertTo(cacheFileStream, cacheInfo.PdfOutputOptions);
                    // The conversion reports the attachments found in the document. Saving the
                    // record right away makes them available to later requests that load it.
                    cacheInfo.Attachments = result.Attachments;

                    SaveCacheInfo(cacheInfo); //We need to update cache info as we have updated original Attachments value
                }
            });

            // Empty segments from doubled or trailing separators are dropped, so "a.pdf||b.docx|"
            // yields a.pdf and then b.docx.
            if (!string.IsNullOrWhiteSpace(attachment))
            {
                var attachmentNames = new Queue<string>(attachment.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                return GetOrAddPdf(cacheInfo, cachePdfItem, attachmentNames);
            }

            return cachePdfItem;
        }

        /// <summary>
        /// Converts the first queued attachment of the given PDF to its own PDF, keyed under the
        /// parent PDF's key plus the attachment name. It then recurses on that result until the
        /// queue is empty. For "a.pdf|b.docx", this makes the PDF of a.pdf, then the PDF of the
        /// b.docx embedded in that.
        /// </summary>
        private FileCacheItem GetOrAddPdf(DocumentCacheInfo cacheInfo, FileCacheItem cachePdfItem, Queue<string> attachmentNames)
        {
            String attachmentName = attachmentNames.Dequeue();

            var cacheAttachmentKey = new FileCacheKey(
                cachePdfItem.Key,
                "pdf",
                new[] { attachmentName });

            FileCacheItem cacheEmbeddedPdfItem = GetOrAdd(cacheAttachmentKey, cacheFileStream =>
            {
                using (var pdfStream = cachePdfItem.OpenRead())
                using (OpenEmbeddedAttachment(pdfStream, attachmentName, out AttachmentInfo attachmentInfo))
                using (Stream attachmentStream = attachmentInfo.OpenRead())
                {
                    var attachmentFileProvider = new StreamFileProvider(attachmentInfo.Name, attachmentStream)
                    {
                        RewindAfterRead = false
                    };

                    var documentConverter = new DocumentConverter(attachmentFileProvider, configuration: _configuration);

                    documentConverter.IntegratedMode = true;
                    // Only the watermarks and the fast web view setting are carried over from the
                    // record's PDF options. The attachment is converted without the record's input
                    // options.
                    var result = documentConverter.ConvertTo(cacheFileStream, new PdfOutputOptions
                    {
                        Watermarks = cacheInfo.PdfOutputOptions.Watermarks,
                        FastWebViewEnabled = cacheInfo.PdfOutputOptions.FastWebViewEnabled
                    });

                    //Also add documents found in embedded pdf to cache info
                    cacheInfo.Attachments = cacheInfo.Attachments.Concat(
                        result.Attachments.Select(a =>
                        {
                            // Each nested name is prefixed with its parent's name and a pipe, so
                            // every entry in Attachments is a full path of the kind that
                            // GetOrAddPdf and OpenDocumentStream accept.
                            a.Name = attachmentName + "|" + a.Name;
                            return a;
                        })).ToArray();

                    SaveCacheInfo(cacheInfo); //We need to update cache info as we have updated original Attachments value
                }
            });
            
            if (attachmentNames.Count > 0)
            {
                return GetOrAddPdf(cacheInfo, cacheEmbeddedPdfItem, attachmentNames);
            }

            return cacheEmbeddedPdfItem;
        }
        
        public FileCacheItem GetOrAddXpz(DocumentCacheInfo cacheInfo, string attachment = null)
        {
            if (cacheInfo == null)
                throw ExceptionUtil.ParameterNull("cacheInfo");
            
            // An attachment gets its own xpz key under the main PDF key, with the attachment path
            // as its only extra part. The xpz options still come from the record, so the password
            // is the document's own.
            var cacheXpzKey = !string.IsNullOrWhiteSpace(attachment)
                ? new FileCacheKey(cacheInfo.CachePdfKey, "xpz", new[] { attachment })
                : cacheInfo.CacheXpzKey;

            return GetOrAdd(cacheXpzKey, cacheFileStream =>
            {
                using (var pdfStream = GetOrAddPdf(cacheInfo, attachment).OpenRead())
                {
                    var documentConverter = new DocumentConverter(pdfStream, new InputOptions(DocumentFormat.Pdf), _configuration);
                    documentConverter.IntegratedMode = true;

                    documentConverter.ConvertTo(cacheFileStream, cacheInfo.XpzOutputOptions);
                }
            });
        }

        /// <summary>
        /// Looks up the xpz using the same key rule as GetOrAddXpz, but never creates it.
        /// </summary>
        internal FileCacheItem GetExistingXpz(DocumentCacheInfo cacheInfo, string attachment)
        {
            var cacheXpzKey = !string.IsNullOrWhiteSpace(attachment)
                ? new FileCacheKey(cacheInfo.CachePdfKey, "xpz", new[] { attachment })
                : cacheInfo.CacheXpzKey;

            return Get(cacheXpzKey);
        }

        /// <summary>
        /// Returns the bytes of the original document, or of an embedded attachment, together with
        /// its modification time and size. The caller is responsible for disposing the stream.
        /// </summary>
        internal Stream OpenDocumentStream(DocumentCacheInfo cacheInfo, string attachment, out DateTime? dateModified, out long? size)
        {
            if (!string.IsNullOrWhiteSpace(attachment))
            {
                // The path is split into its last name and the rest. For "a.pdf|b.docx", the stack
                // pops b.docx, and reversing the remaining top-first enumeration restores "a.pdf",
                // whose PDF contains b.docx. A single name leaves the rest empty, which selects
                // the main PDF.
                var attachmentNames = new Stack<string>(attachment.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                var attachmentName = attachmentNames.Pop();
                var renderingAttachmentNames = string.Join("|", attachmentNames.Reverse());

                var renderingItem = GetOrAddPdf(cacheInfo, renderingAttachmentNames);

                Stream renderingStream = renderingItem.OpenRead(); //Will be disposed when attachment is disposed
                var attachmentDisposable = OpenEmbeddedAttachment(renderingStream, attachmentName, out AttachmentInfo attachmentInfo);

                // The time reported is that of the cached PDF holding the attachment, while the
                // size is the attachment's own.
                dateModified = renderingItem.DateModified;
                size = attachmentInfo.Size;

                // Disposing the returned stream first releases the object returned by
                // OpenEmbeddedAttachment and then the PDF stream. Both are kept open while the
                // attachment is read.
                var returnStream = new DisposeCallbackStream(
                    attachmentInfo.OpenRead(),
                    null,
                    () =>
                {
                    attachmentDisposable.Dispose();
                    renderingStream.Dispose();
                });

                return returnStream;
            }
            else if (cacheInfo.CacheCopyKey != null)
            {
                // The cached copy is used for providers that could not be serialized.
                var copyItem = Get(cacheInfo.CacheCopyKey);

                if (copyItem == null)
                    throw new Exception("Copy of original document stream does not exist in cache folder.");

                dateModified = copyItem.DateModified;
                size = copyItem.Size;

                return copyItem.OpenRead();
            }
            else
            {
                var documentInfo = cacheInfo.Document.GetInfo();

                dateModified = documentInfo.DateModified;
                size = documentInfo.Size;
                
                return cacheInfo.Document.OpenRead();
            }
        }
        
        /// <summary>
        /// Loads the PDF with the portable engine and returns the first attachment whose name
        /// matches case-insensitively, throwing if none does. The engine itself is returned for the
        /// caller to dispose once it has finished with attachmentInfo, as both callers here do.
        /// </summary>
        internal IDisposable OpenEmbeddedAttachment(Stream pdfStream, string attachment, out AttachmentInfo attachmentInfo)
        {
            var engine = EngineProviderBase.CreateEngine(DocumentEngine.Portable);

            var inputContext = new InputContext(
                new StreamFileProvider("InputStream.pdf", pdfStream) { RewindAfterRead = false }, 
                new InputOptions(DocumentFormat.Pdf));

            engine.Load(inputContext);

            attachmentInfo = inputContext.Attachments?.FirstOrDefault(a => a.Name.Equals(attachment, StringComparison.OrdinalIgnoreCase));

            if (attachmentInfo == null)
                throw new Exception($"PDF does not contain an embedded file named \"{attachment}\".");

            return engine;
        }
    }
}
