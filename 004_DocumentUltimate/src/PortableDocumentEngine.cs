/*
 * Loads PDF, XPS, Office and image inputs into one native PDF document and writes that document
 * out as PDF, XPS, OXPS, XPZ, EPUB, HTML, text, TIFF, or per-page SVG, EMF, JPEG, PNG or BMP. Load
 * builds the document from a path or a stream, then indexes its embedded files and publishes them
 * as attachments. Save writes the same document. For PDF output it first stamps watermarks, embeds
 * new attachments and regenerates a portfolio cover page. The static constructor initializes the
 * native library once and keeps its temporary and cache paths tied to the configured temporary
 * folder. Load must run before Save, because Save uses the document and context that Load stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using GleamTech;
using GleamTech.DocumentUltimate;
using GleamTech.DocumentUltimate.Resources;
using GleamTech.IO;
using GleamTech.Reflection;
using GleamTech.Util;

/// <summary>
/// The Engine attribute ties this provider to the Portable engine kind; most format work below is
/// handed to the native PDF wrappers.
/// </summary>
[Engine(DocumentEngine.Portable)]
internal class PortableDocumentEngine : EngineProviderBase
{
    #region Static

    /// <summary>
    /// Resource store under the "du" key, found through the AssemblyResourceLocator type;
    /// CreateCoverPage reads its HTML cover template from here.
    /// </summary>
    private static readonly AssemblyResourceStore AssemblyResourceStore = new AssemblyResourceStore(
        "du",
        typeof(AssemblyResourceLocator),
        null);

    /// <summary>
    /// Runs once, before the type is first used. An initialization error is written to the trace
    /// log and rethrown, so the type fails to initialize and later uses of it throw
    /// TypeInitializationException.
    /// </summary>
    static PortableDocumentEngine()
    {
        try
        {
            Initialize();
        }
        catch (Exception ex)
        {
            Trace.TraceError("PortableEngine Initialize Error: " + ex);
            throw;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Initialize()
    {
        // The platform check comes before any native call in this method.
        DocumentUltimateConfiguration.CheckPlatformSupport("PortableEngine");

        var gleamTechConfiguration = GleamTechConfiguration.Current;

        // Pushes the current temporary folder to the native library now, then subscribes so that
        // any later change to the configured folder is pushed too; both happen before native
        // initialization runs.
        OnTemporaryFolderChanged(gleamTechConfiguration.TemporaryFolder);
        gleamTechConfiguration.TemporaryFolderChanged += OnTemporaryFolderChanged;

        // Native initialization runs while access to the temporary folder is held, the same way
        // the path updates do.
        using (gleamTechConfiguration.TemporaryFolder.Access())
            PdfEngineNative.Initialize();
    }

    /// <summary>
    /// Serves as both the initial setter and the change handler for the native paths. A failure
    /// here is only traced as a warning, so neither Initialize nor the configuration event gets an
    /// exception from it.
    /// </summary>
    private static void OnTemporaryFolderChanged(TemporaryFolder newTemporaryFolder)
    {
        try
        {
            using (newTemporaryFolder.Access())
            {
                // The native temporary path and the persistent cache path both point at the same
                // folder.
                PdfEngineNative.SetTempPath(newTemporaryFolder.Path);
                PdfEngineNative.SetPersistentCachePath(newTemporaryFolder.Path);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("PortableEngine TemporaryPath Warning: " + ex);
        }
    }

    #endregion

    #region EmbeddedFileCollection

    /// <summary>
    /// Indexes a PDF's embedded files by entry name, rebuilding folder paths for portfolio entries.
    /// It also adds new embedded files and a generated cover page that lists them. One instance is
    /// built per loaded document and kept for Save, which adds attachments and then calls
    /// RemoveCoverPageIfAny.
    /// </summary>
    private class EmbeddedFileCollection
    {
        /// <summary>
        /// Matches a trailing copy number in parentheses: "report (3)" gives group 1 "report " and
        /// group 2 "3", so numbering can continue from an existing copy.
        /// </summary>
        private static readonly Regex FileNameCopyNameRegex = new Regex(@"(.*)\((\d+)\)$");

        private readonly PdfDocument _pdfDoc;

        /// <summary>
        /// Maps folder object ID to full folder path. ParseFolders fills it before embedded file
        /// names are resolved against it.
        /// </summary>
        private readonly Dictionary<int, ForwardSlashPath> _objectNumberFolderPathMap;
        /// <summary>
        /// Maps entry name to embedded file. Keys compare case-insensitively, so "A.pdf" and
        /// "a.pdf" collide.
        /// </summary>
        private readonly Dictionary<string, EmbeddedFile> _entryNameEmbeddedFileMap;

        /// <summary>
        /// Backing fields for HasAttachments and HasCoverPage, in that order.
        /// </summary>
        private bool _isPortfolio;
        private bool _pdfNeedsSave;

        public EmbeddedFileCollection(PdfDocument pdfDoc)
        {
            _pdfDoc = pdfDoc;

            _objectNumberFolderPathMap = new Dictionary<int, ForwardSlashPath>();
            _entryNameEmbeddedFileMap =
                new Dictionary<string, EmbeddedFile>(StringComparer.OrdinalIgnoreCase);

            // A /Collection dictionary in the catalog makes HasAttachments true even when no
            // embedded file is found.
            var collection = pdfDoc.GetRoot().FindObj("Collection");
            
            // Without a /Collection entry there are no folders, but the EmbeddedFiles tree is
            // still read.
            if (collection != default(PdfObject))
            {
                HasAttachments = true;

                // Folders are parsed first, because ParseEmbeddedFiles looks up each "<ID>" prefix
                // in the map this fills.
                var foldersObj = collection.FindObj("Folders");
                if (foldersObj != default(PdfObject))
                    ParseFolders(foldersObj, ForwardSlashPath.Empty);
            }

            // Here is the PDF clause that describes the case where folders are present:
            // "If a folder is associated with an embedded file, the FileAttachment
            // annotation shall not include a Name entry (as such names are
            // synthesized using the Folders and Child dictionaries), and the
            // embedded file’s EmbeddedFiles name tree key shall be given a specific
            // prefix (the full name of the embedded file being its suffix). Such
            // embedded file’s keys follow the form shown in Table 432. See
            // Example 13 in 7.3.3, "Example of Portfolios". When a new file is
            // embedded using the user interface, a folder for the file may be
            // created."
            var embeddedFiles = PdfNameTree.Find(pdfDoc, "EmbeddedFiles");
            // The name tree may be absent (null) or invalid; in that case only the /Collection
            // check above can set HasAttachments.
            if (embeddedFiles != null && embeddedFiles.IsValid())
                ParseEmbeddedFiles(embeddedFiles);

            // Any resolved embedded file also sets HasAttachments, which covers documents that
            // have attachments but no /Collection.
            if (_entryNameEmbeddedFileMap.Count > 0)
                HasAttachments = true;
        }

        /// <summary>
        /// Walks the folder tree recursively. Each folder's Name is appended to its parent path and
        /// recorded under its ID. Next siblings reuse the same parent path, while Child descends
        /// with the new path. For example, root "Docs" with child "Sub" maps the child's ID to
        /// "Docs/Sub". Recursion depth grows with both nesting and sibling count, since every Next
        /// is a recursive call.
        /// </summary>
        private void ParseFolders(PdfObject folders, ForwardSlashPath basePath)
        {
            var folderName = folders.Get("Name").Value().GetAsPDFText();
            var newPath = basePath.Append(folderName);

            // The ID is read as a number and truncated to int; a repeated ID makes Dictionary.Add
            // throw ArgumentException.
            var objectNumber = (int)folders.Get("ID").Value().GetNumber();
            _objectNumberFolderPathMap.Add(objectNumber, newPath);

            var nextFolderObj = folders.FindObj("Next");
            if (nextFolderObj != default(PdfObject))
                ParseFolders(nextFolderObj, basePath);

            var childFolderObj = folders.FindObj("Child");
            if (childFolderObj != default(PdfObject))
                ParseFolders(childFolderObj, newPath);
        }

        /// <summary>
        /// Goes through every key/value pair of the EmbeddedFiles name tree. Portfolio keys of the
        /// form "&lt;ID&gt;name" become "folder path/name", and each valid file spec is stored
        /// under the resulting name.
        /// </summary>
        private void ParseEmbeddedFiles(PdfNameTree files)
        {
            var fileEnumerator = files.GetIterator();
            while (fileEnumerator.HasNext())
            {
                var entryName = fileEnumerator.Key().GetAsPDFText();

                if (entryName.StartsWith("<"))
                {
                    var indexOfClosingTag = entryName.IndexOf('>');
                    int objectNumber;
                    ForwardSlashPath folderPath;

                    // A key is rewritten only when it has a numeric ID closed by '>' that names a
                    // known folder. For example, "<12>a.pdf" with folder 12 at "Docs" becomes
                    // "Docs/a.pdf". Any other key, angle brackets included, is kept as the name.
                    if (indexOfClosingTag > 0 &&
                        int.TryParse(entryName.Substring(1, indexOfClosingTag - 1), out objectNumber) &&
                        _objectNumberFolderPathMap.TryGetValue(objectNumber, out folderPath))
                    {
                        //Remove ID from file name
                        var actualEntryName = entryName.Substring(indexOfClosingTag + 1);

                        entryName = folderPath.Append(actualEntryName);
                    }
                }

                // Invalid file specs are skipped. Two keys that resolve to the same name, ignoring
                // case, make Add throw.
                var fileSpec = new PdfFileSpec(fileEnumerator.Value());
                if (fileSpec.IsValid())
                    _entryNameEmbeddedFileMap.Add(entryName, new EmbeddedFile(entryName, fileSpec));

                // Next is called only after Key and Value have been read, since both read the
                // iterator's current entry.
                fileEnumerator.Next();
            }
        }

        /// <summary>
        /// Returns the bytes of value as encoded by PutText. It writes the value into a throwaway
        /// indirect dictionary and reads the stored string back; AddFileSpec uses these bytes as
        /// the name-tree key.
        /// </summary>
        private byte[] PdfString(string value)
        {
            using (var pdfObj = _pdfDoc.CreateIndirectDict())
            {
                pdfObj.PutText("TempKey", value);
                return pdfObj.FindObj("TempKey").GetBuffer();
            }
        }

        /// <summary>
        /// Registers a file spec under a unique entry name in the EmbeddedFiles name tree, marks
        /// the document as a portfolio and records the file locally. The name is fileName, or the
        /// file-name part of the spec's path when fileName is blank; a name already in the map gets
        /// a copy number.
        /// </summary>
        private void AddFileSpec(PdfFileSpec fileSpec, string fileName = null)
        {
            var names = PdfNameTree.Create(_pdfDoc, "EmbeddedFiles");
            var entryName = String.IsNullOrWhiteSpace(fileName) ? new PhysicalPath(fileSpec.GetFilePath()).FileName : fileName;

            if (_entryNameEmbeddedFileMap.ContainsKey(entryName))
                entryName = GenerateUniqueFileName(entryName);

            // The key goes in as encoded text bytes from PdfString, and the value as the spec's
            // underlying object.
            names.Put(PdfString(entryName), fileSpec.GetSDFObj());

            // Creates /Collection when it is missing; View is set to T in every case, replacing
            // any existing value.
            var collectionObj = _pdfDoc.GetRoot().FindObj("Collection");
            if (collectionObj == default(PdfObject))
                collectionObj = _pdfDoc.GetRoot().PutDict("Collection");

            collectionObj.PutName("View", "T");

            _entryNameEmbeddedFileMap.Add(entryName, new EmbeddedFile(entryName, fileSpec));
            // HasCoverPage is set only here, so the last branch of RemoveCoverPageIfAny applies
            // only after an attachment has been added through this instance.
            HasAttachments = true;
            HasCoverPage = true;
        }

        //Generates a name for the state where there are two files which have the same name in an embedded file's file spec.
        private string GenerateUniqueFileName(string entryName)
        {
            // Builds "name (n).ext" in the entry's folder, raising n until the map has no such
            // key. "report.pdf" tries "report (2).pdf", then "report (3).pdf". A name already
            // ending in a copy number restarts counting from that number on its base. "report
            // (4).pdf" tries "report (4).pdf", then "report (5).pdf", and adds no extra space
            // because the base "report " already ends in one. The counter is capped at 100.
            const int totalTries = 100;

            var path = new PhysicalPath(entryName);
            var directoryName = path.Parent();
            var fileNameWithoutExtension = path.FileNameWithoutExtension;
            var extension = path.Extension;
            var fileIndex = 2; //2 because originally there are two files with same entryName but different data.
            var separator = " ";

            //Remove the copy number from file name
            var fileNameCopyNameMatch = FileNameCopyNameRegex.Match(fileNameWithoutExtension);
            if (fileNameCopyNameMatch.Success)
            {
                fileNameWithoutExtension = fileNameCopyNameMatch.Groups[1].Value;

                // An empty base, as in "(3).txt", also drops the separator, giving "(3).txt",
                // "(4).txt" and so on.
                if (fileNameWithoutExtension.Length == 0 || Char.IsWhiteSpace(fileNameWithoutExtension, fileNameWithoutExtension.Length - 1))
                    separator = String.Empty;

                // The digits come from the regex, so parsing fails only when the number exceeds
                // the int range, which throws OverflowException.
                fileIndex = int.Parse(fileNameCopyNameMatch.Groups[2].Value);
            }

            BackSlashPath uniqueEntryName;

            do
            {
                var newEntryName = fileNameWithoutExtension + separator + "(" + fileIndex + ")" + extension;
                // Entries in a folder keep their folder prefix; a root entry with an empty parent
                // stays a bare file name.
                uniqueEntryName = (BackSlashPath)(directoryName.RelativePath.Length == 0 ? newEntryName : directoryName.Append(newEntryName).ToString());

                fileIndex++;
            } while (fileIndex < totalTries && _entryNameEmbeddedFileMap.ContainsKey(uniqueEntryName));

            // The loop also stops when the counter reaches 100, and that case throws instead of
            // returning.
            if (fileIndex == totalTries)
                throw new Exception($"Could not find a copy name after {totalTries} tries for an embedded file named \"{entryName}\".");

            return uniqueEntryName;
        }

        /// <summary>
        /// True when the document has a /Collection dictionary or any embedded file, or after an
        /// attachment is added.
        /// </summary>
        public bool HasAttachments
        {
            get { return _isPortfolio; }
            private set { _isPortfolio = value; }
        }

        /// <summary>
        /// RemoveCoverPageIfAny checks this before clearing pages marked as generated covers.
        /// </summary>
        public bool HasCoverPage
        {
            get { return _pdfNeedsSave; }
            private set { _pdfNeedsSave = value; }
        }

        /// <summary>
        /// Returns the map's live values view, so files added later also appear in it.
        /// </summary>
        public IEnumerable<EmbeddedFile> GetEmbeddedFiles()
        {
            return _entryNameEmbeddedFileMap.Values;
        }

        /// <summary>
        /// The lookup ignores case; an unknown name throws rather than returning null.
        /// </summary>
        public EmbeddedFile GetEmbeddedFile(string entryName)
        {
            EmbeddedFile embeddedFile;

            if (!_entryNameEmbeddedFileMap.TryGetValue(entryName, out embeddedFile))
                throw new Exception("PDF does not contain an embedded file named \"" + entryName + "\".");

            return embeddedFile;
        }

        /// <summary>
        /// Reads the whole stream into memory, then builds an embedded file spec carrying the data,
        /// the description and the modification date.
        /// </summary>
        public void AddFromStream(Stream stream, string fileName, string description = null, DateTime? dateModified = null)
        {
            var fileSpec = EmbeddedFile.CreateFileSpec(_pdfDoc, fileName, stream.ToBytes(), description, dateModified);

            AddFileSpec(fileSpec, fileName);
        }

        /// <summary>
        /// Builds the spec from a file on disk; when fileName is blank, AddFileSpec falls back to
        /// the file name from that path.
        /// </summary>
        public void AddFromPath(string filePath, string fileName = null, string description = null)
        {
            var fileSpec = PdfFileSpec.Create(_pdfDoc, filePath, true);

            fileSpec.SetDesc(description);

            AddFileSpec(fileSpec, fileName);
        }

        /// <summary>
        /// Refreshes the generated cover so it lists the current files. With no first page, a cover
        /// is simply appended. A first page carrying the reader-download link counts as an
        /// unmodified cover: it is removed and a new cover is appended. Otherwise, once an
        /// attachment has been added and the first page is marked DUCoverPage, every page is
        /// removed before a new cover is made. A first page matching none of these is left alone,
        /// and no cover is made.
        /// </summary>
        public void RemoveCoverPageIfAny()
        {
            var firstPageObj = _pdfDoc.GetPage(1);
            if (firstPageObj == null)
            {
                CreateCoverPage();
                return;
            }

            if (IsCoverPageUnmodified(firstPageObj))
            {
                // Remove the generated cover page which would otherwise be the first page
                _pdfDoc.PageRemove(_pdfDoc.GetPageIterator(1));

                // The new cover pages go after the remaining pages, since CreateCoverPage appends
                // at the end.
                CreateCoverPage();
                return;
            }

            // Also if it's still the generated cover page (no need to search for more)
            if (HasCoverPage && firstPageObj.GetSDFObj().FindObj("DUCoverPage") != default(PdfObject))
            {
                // Remove all pages one by one
                for (int i = _pdfDoc.GetPageCount(); i >= 1; i--)
                {
                    // Counts down, so removing a page never shifts the numbers of pages still to
                    // be removed.
                    var pageObj = _pdfDoc.GetPageIterator(i);
                    _pdfDoc.PageRemove(pageObj);
                }

                // Generate a new cover page with the updated file names
                CreateCoverPage();
            }
        }

        /// <summary>
        /// Looks for a Link annotation whose action is a URI action with a fixed reader-download
        /// address, compared ignoring case; the first match returns true. Invalid annotations,
        /// other annotation types and other action types are skipped.
        /// </summary>
        private bool IsCoverPageUnmodified(PdfPage page)
        {
            var annotationCount = page.GetNumAnnots();

            for (var i = 0; i < annotationCount; i++)
            {
                var annotation = page.GetAnnot(i);
                if (!annotation.IsValid() || annotation.GetType() != PdfAnnotation.Type.e_Link)
                    continue;
                var action = new PdfAnnotationWrapper(annotation).GetAction();
                if (!action.IsValid() || action.GetType() != PdfAction.Type.e_URI)
                    continue;

                if (action.GetSDFObj().Get("URI").Value().GetAsPDFText()
                    .Equals("http://www.adobe.com/go/reader", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the $FileList placeholder of the embedded HTML template with the embedded file
        /// names, converts the HTML to PDF, and appends every resulting page to the document marked
        /// with DUCoverPage.
        /// </summary>
        private void CreateCoverPage()
        {
            // Generate new cover page with given file entries
            string template;
            using (var stream = AssemblyResourceStore.Get("Html\\PdfPortfolioCover.html").GetStream())
            using (var reader = new StreamReader(stream))
                template = reader.ReadToEnd();

            using (var stream = new MemoryStream())
            {
                var valueMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                var fileListBuilder = new StringBuilder();
                // Files are listed sorted by name. Names are HTML-encoded so characters like '<'
                // or '&' cannot break the markup; "a&b.pdf" becomes "<li>a&amp;b.pdf</li>".
                foreach (var file in GetEmbeddedFiles().OrderBy(e => e.Name))
                    fileListBuilder.AppendFormat("<li>{0}</li>", WebUtility.HtmlEncode(file.Name));

                // Each placeholder key is escaped and joined into one alternation matched ignoring
                // case. Each match is then looked up in the case-insensitive map, so "$filelist"
                // in the template is replaced as well.
                valueMap["$FileList"] = fileListBuilder.ToString();

                // Build final HTML
                template = Regex.Replace(template,
                    string.Join("|", valueMap.Keys.Select(Regex.Escape)),
                    m => valueMap[m.Value],
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                // Convert to PDF
                WordProcessingConverter.ConvertHtmlToPdf(template, stream);

                // Merge the generated cover PDF
                stream.Position = 0;
                // Reads the generated PDF from the start of the rewound memory stream; this
                // temporary document is disposed once its pages have been imported.
                using (var coverPdfDoc = new PdfDocument(stream))
                {
                    var pageObj = coverPdfDoc.GetPageIterator();
                    ArrayList coverPageListObj = new ArrayList();

                    while (pageObj.HasNext())
                    {
                        coverPageListObj.Add(pageObj.Current());
                        pageObj.Next();
                    }

                    // Imports all collected pages in one call. The returned copies in this
                    // document, not the originals, are the ones marked and appended.
                    var coverPageObj = _pdfDoc.ImportPages(coverPageListObj);

                    for (int i = 0; i != coverPageObj.Count; i++)
                    {
                        // The DUCoverPage marker is what RemoveCoverPageIfAny looks for on the
                        // first page.
                        var page = (PdfPage)coverPageObj[i];
                        //Remove this cover page when it's time to generate a new portfolio.
                        page.GetSDFObj().PutBool("DUCoverPage", true);

                        _pdfDoc.PagePushBack(page);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read-only view over one embedded file spec under its resolved entry name. Load and Save turn
    /// each one into an AttachmentInfo, with OpenStream as its reader.
    /// </summary>
    private class EmbeddedFile
    {
        private readonly PdfFileSpec _fileSpec;
        private readonly string _entryName;

        public EmbeddedFile(string entryName, PdfFileSpec fileSpec)
        {
            _entryName = entryName;
            _fileSpec = fileSpec;
        }

        public string Name => _entryName;

        /// <summary>
        /// Null when the spec has no Desc entry.
        /// </summary>
        public string Description => _fileSpec.GetSDFObj().FindObj("Desc")?.GetAsPDFText();

        /// <summary>
        /// Reads /EF/F/Params/Size; a missing entry at any level gives null.
        /// </summary>
        public long? Size => (long?)_fileSpec.GetSDFObj()
            .FindObj("EF")?.FindObj("F")?.FindObj("Params")?.FindObj("Size")?.GetNumber();

        /// <summary>
        /// Parses ModDate with the exact pattern CreateFileSpec writes. A missing entry gives null,
        /// and so does a value with anything after the seconds, such as a time-zone suffix.
        /// </summary>
        public DateTime? DateModified
        {
            get
            {
                DateTime value;
                if (DateTime.TryParseExact(
                    _fileSpec.GetSDFObj().FindObj("EF")?.FindObj("F")?.FindObj("Params")?.FindObj("ModDate")?.GetAsPDFText(),
                    "D:yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                    return value;

                return null;
            }
        }

        /// <summary>
        /// Without an /EF/F stream this returns Stream.Null, an empty stream. Otherwise it decodes
        /// the embedded data into a new temporary stream, rewinds that stream to position 0 and
        /// returns it. The caller owns and disposes the returned stream, while the native data
        /// stream is disposed here.
        /// </summary>
        public Stream OpenStream()
        {
            if (_fileSpec.GetSDFObj().FindObj("EF")?.FindObj("F") == default(PdfObject))
                return Stream.Null;

            var fileStream = _fileSpec.GetFileData();
            if (fileStream == null)
                throw new Exception("No file stream found for the embedded file \"" + Name + "\" in PDF.");

            using (fileStream)
            {
                // Copying into a temporary stream lets the result outlive the native file data,
                // which is disposed at the end of this block.
                var tempStream = GleamTechConfiguration.Current.TemporaryFolder.CreateStream();
                WriteToStream(fileStream, tempStream);
                tempStream.Flush();
                tempStream.Position = 0;

                return tempStream;
            }
        }

        /// <summary>
        /// Builds a Filespec dictionary by hand. F and UF hold the path, and Desc is added only for
        /// a non-blank description. EF is always present, but its F stream, with Params/Size and an
        /// optional ModDate, is added only when data is non-empty; for empty data, OpenStream
        /// returns Stream.Null and Size reads null.
        /// </summary>
        public static PdfFileSpec CreateFileSpec(PdfDocument pdfDoc, string path, byte[] data, string description, DateTime? dateModified)
        {
            PdfObject relatedFile = pdfDoc.CreateIndirectDict();
            relatedFile.PutName("Type", "Filespec");
            relatedFile.PutString("F", path);
            relatedFile.PutText("UF", path);

            if (!String.IsNullOrWhiteSpace(description))
                relatedFile.PutText("Desc", description);

            var embeddedFileDict = relatedFile.PutDict("EF");
            if (data.Length != 0)
            {
                var fileStreamDict = embeddedFileDict.Put("F", pdfDoc.CreateIndirectStream(data)).PutDict("Params");
                fileStreamDict.PutNumber("Size", data.Length);
                // The date is written as "D:" followed by year, month, day, hours, minutes and
                // seconds with no separators, which is the form the DateModified parser expects.
                if (dateModified != null)
                    fileStreamDict.PutText("ModDate", dateModified.Value.ToString("D:yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            }

            return new PdfFileSpec(relatedFile);
        }
    }

    #endregion

    #region IPDFDocument implementation

    /// <summary>
    /// Built by Load and used by every Save. It is null after Dispose, and also after a PDF save
    /// over its own source file.
    /// </summary>
    private PdfDocument _pdfDoc;
    /// <summary>
    /// Embedded-file index for _pdfDoc, created in Load.
    /// </summary>
    private EmbeddedFileCollection _portfolio;
    /// <summary>
    /// Load sets the input side of this context, and SaveOutputCore adds the output side before
    /// writing.
    /// </summary>
    private ConversionContext _conversionContext;

    ///<inheritdoc />
    public override bool SupportsLoad(DocumentFormat format)
    {
        // Every format listed here has a branch in Load's CreatePDFDoc that turns it into a PDF.
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Xpz:
            case DocumentFormat.Docx:
            case DocumentFormat.Doc:
            case DocumentFormat.Xlsx:
            case DocumentFormat.Pptx:
            case DocumentFormat.Tif:
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Jp2:
            case DocumentFormat.Jxr:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
            case DocumentFormat.Dib:
                return true;
            default:
                return false;
        }
    }

    ///<inheritdoc />
    public override bool SupportsSave(DocumentFormat format)
    {
        // Gif, Wmf, Dib, Jp2, Jxr and the Office formats can be loaded but not saved; Epub, Web,
        // Txt and Svg can only be saved.
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Xpz:
            case DocumentFormat.Epub:
            case DocumentFormat.Web:
            case DocumentFormat.Txt:
            case DocumentFormat.Tif:
            case DocumentFormat.Svg:
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
                return true;
            default:
                return false;
        }
    }

    //Conversions that are not possible in PortableEngine can be identified by a neat switch statement like this one.
    ///<inheritdoc />
    public override bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
    {
        // Text, SVG and image outputs are allowed only from PDF or XPS-family input, so Docx to
        // Png returns false. Any other output format falls to the base rule, as Docx to Pdf does.
        switch (saveFormat)
        {
            case DocumentFormat.Txt:
            case DocumentFormat.Svg:
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
                switch (loadFormat)
                {
                    case DocumentFormat.Pdf:
                    case DocumentFormat.Xps:
                    case DocumentFormat.Oxps:
                    case DocumentFormat.Xpz:
                        return true;
                    default:
                        return false;
                }
            default:
                return base.CanConvert(loadFormat, saveFormat);
        }
    }

    ///<inheritdoc />
    public override void Load(InputContext inputContext)
    {
        // A new context is created on each Load; SaveOutputCore later fills its output side.
        _conversionContext = new ConversionContext { InputContext = inputContext };

        CreatePDFDoc();

        _portfolio = new EmbeddedFileCollection(_pdfDoc);
        if (_portfolio.HasAttachments)
        {
            // The metadata is read now, because ToArray runs the projection; only the file data is
            // read later, through OpenStream.
            inputContext.Attachments = _portfolio.GetEmbeddedFiles().Select(embeddedFile => new AttachmentInfo
            {
                Name = embeddedFile.Name,
                Description = embeddedFile.Description,
                Size = embeddedFile.Size,
                DateModified = embeddedFile.DateModified,
                OpenRead = embeddedFile.OpenStream
            }).ToArray();
        }

        // Builds _pdfDoc from the input format, using either the path callback or the stream
        // callback of LoadFromContext. Every format SupportsLoad accepts has a case here.
        void CreatePDFDoc()
        {
            switch (inputContext.Format)
            {
                case DocumentFormat.Pdf:
                    LoadFromContext(_conversionContext,
                        filePath => _pdfDoc = new PdfDocument(filePath),
                        stream => _pdfDoc = new PdfDocument(stream));

                    // A null password skips the security handler entirely; a given password that
                    // the standard handler rejects throws.
                    if (inputContext.Options.Password != null && !_pdfDoc.InitStdSecurityHandler(inputContext.Options.Password))
                        throw new Exception("The specified password is not valid for the pdf file.");

                    break;

                case DocumentFormat.Xps:
                case DocumentFormat.Oxps:
                case DocumentFormat.Xpz:
                    _pdfDoc = new PdfDocument();
                    LoadFromContext(_conversionContext,
                        filePath => PdfConverter.FromXps(_pdfDoc, filePath),
                        stream =>
                        {
                            // The byte-array overload needs the whole stream in memory, with its
                            // length passed alongside.
                            var bytes = stream.ToBytes();
                            PdfConverter.FromXps(_pdfDoc, bytes, bytes.Length);
                        });
                    break;

                case DocumentFormat.Docx:
                case DocumentFormat.Doc:
                case DocumentFormat.Xlsx:
                case DocumentFormat.Pptx:
                    _pdfDoc = new PdfDocument();
                    LoadFromContext(_conversionContext,
                        filePath => PdfConverter.OfficeToPDF(_pdfDoc, filePath, null),
                        stream =>
                        {
                            // The Office converter is called with a path, so stream input is first
                            // copied to a temporary file with the format's default extension,
                            // whose lifetime ends with this using block.
                            using (var tempFile = GetTemporaryFileInfo(inputContext.Format))
                            {
                                using (var tempFileStream = tempFile.FileInfo.OpenWrite())
                                {
                                    stream.CopyTo(tempFileStream);
                                }

                                PdfConverter.OfficeToPDF(_pdfDoc, tempFile.FileInfo.FullName, null);
                            }
                        });
                    break;

                case DocumentFormat.Emf:
                    _pdfDoc = new PdfDocument();
                    LoadFromContext(_conversionContext,
                        filePath => PdfConverter.FromEmf(_pdfDoc, filePath),
                        stream =>
                        {
                            // EMF stream input also goes through a temporary file, because FromEmf
                            // is called with a path.
                            using (var tempFile = GetTemporaryFileInfo(inputContext.Format))
                            {
                                using (var tempFileStream = tempFile.FileInfo.OpenWrite())
                                {
                                    stream.CopyTo(tempFileStream);
                                }

                                PdfConverter.FromEmf(_pdfDoc, tempFile.FileInfo.FullName);
                            }
                        });
                    break;

                // Each TIFF frame becomes its own page.
                case DocumentFormat.Tif:
                    _pdfDoc = new PdfDocument();
                    LoadFromContext(_conversionContext,
                        filePath =>
                        {
                            // The frame sequence is lazy, and WriteImageToImagePDF consumes it
                            // inside this using block while the image is still open; each frame is
                            // disposed after conversion because disposeInput is true.
                            using (var image = Image.FromFile(filePath))
                                WriteImageToImagePDF(_pdfDoc, TiffImageHelper.EnumerateFrames(image)
                                    .Select(frame => CreatePdfImage(_pdfDoc, frame, inputContext.Format, true)));
                        },
                        stream =>
                        {
                            using (var image = Image.FromStream(stream))
                                WriteImageToImagePDF(_pdfDoc, TiffImageHelper.EnumerateFrames(image)
                                    .Select(frame => CreatePdfImage(_pdfDoc, frame, inputContext.Format, true)));
                        });
                    break;

                case DocumentFormat.Jpg:
                case DocumentFormat.Png:
                case DocumentFormat.Gif:
                case DocumentFormat.Bmp:
                case DocumentFormat.Wmf:
                case DocumentFormat.Dib:
                    // Each of these single-image formats is decoded with System.Drawing,
                    // re-encoded, and placed on one page.
                    _pdfDoc = new PdfDocument();
                    LoadFromContext(_conversionContext,
                        filePath => WriteImageToImagePDF(_pdfDoc, new[] { CreatePdfImage(_pdfDoc, filePath, inputContext.Format) }),
                        stream => WriteImageToImagePDF(_pdfDoc, new[] { CreatePdfImage(_pdfDoc, stream, inputContext.Format) }));
                    break;

                case DocumentFormat.Jp2:
                case DocumentFormat.Jxr:
                    // JPEG 2000 and JPEG XR data go to the native image loader as they are,
                    // without System.Drawing.
                    _pdfDoc = new PdfDocument();
                    LoadFromContext(_conversionContext,
                        filePath => WriteImageToImagePDF(_pdfDoc, new[] { ToPDFVImage(_pdfDoc, filePath, inputContext.Format) }),
                        stream => WriteImageToImagePDF(_pdfDoc, new[] { ToPDFVImage(_pdfDoc, stream, inputContext.Format) }));
                    break;
            }
        }
    }

    ///<inheritdoc />
    public override string[] Save(OutputContext outputContext)
    {
        // When a maximum stack size is configured, the save goes through
        // RuntimeUtil.EnsureRunWithStackSize with 1048576 bytes (1 MiB) passed; otherwise it runs
        // directly on the calling thread.
        if (DocumentUltimateConfiguration.Current.MaximumStackSize > 0)
            return RuntimeUtil.EnsureRunWithStackSize(() => SaveOutputCore(outputContext), 1048576);

        return SaveOutputCore(outputContext);
    }

    /// <summary>
    /// Saves the document and returns the output paths.
    /// Depending on file format, this can result in multiple output files.
    /// </summary>
    /// <param name="outputContext">The output context.</param>
    public string[] SaveOutputCore(OutputContext outputContext)
    {
        // SaveToContext and SavePages all receive this same context, which now holds both the
        // input and the output side.
        _conversionContext.OutputContext = outputContext;

        switch (outputContext.Format)
        {
            // PDF output changes _pdfDoc in this order: watermarks, then attachments, then the
            // cover page, then security in PrepareForSave. A later Save on the same engine
            // therefore sees all of these changes.
            case DocumentFormat.Pdf: // 1. Pdf
                var pdfOutputOptions = outputContext.Options as PdfOutputOptions;

                // 1.1. Pdf -> Pdf
                if (pdfOutputOptions?.Watermarks != null)
                {
                    foreach (var watermark in pdfOutputOptions.Watermarks)
                    {
                        // Any watermark that is not a TextWatermark is cast to ImageWatermark; any
                        // other subtype would throw InvalidCastException.
                        switch (watermark)
                        {
                            case TextWatermark textWatermark:
                                WriteTextWatermark(_pdfDoc, textWatermark);
                                break;
                            default:
                                WriteImageWatermark(_pdfDoc, (ImageWatermark)watermark);
                                break;
                        }
                    }
                }

                // Attachments from the output context are embedded before those from the PDF
                // options; a name clash in either case gets a copy number from
                // GenerateUniqueFileName.
                if (outputContext.Attachments != null)
                {
                    foreach (var attachmentInfo in outputContext.Attachments)
                    {
                        using (var stream = attachmentInfo.OpenRead())
                            _portfolio.AddFromStream(stream, attachmentInfo.Name, attachmentInfo.Description,
                                attachmentInfo.DateModified);
                    }
                }

                if (pdfOutputOptions?.Attachments != null)
                {
                    foreach (var attachment in pdfOutputOptions.Attachments)
                    {
                        using (var stream = attachment.OpenFileStream())
                            _portfolio.AddFromStream(stream, attachment.Name, attachment.Description, attachment.DateModified);
                    }
                }

                // When attachments are present, the cover page is refreshed. The output context's
                // list is then replaced by every file now in the document, including those carried
                // over from the input.
                if (_portfolio.HasAttachments)
                {
                    _portfolio.RemoveCoverPageIfAny();

                    outputContext.Attachments = _portfolio.GetEmbeddedFiles().Select(embeddedFile =>
                        new AttachmentInfo
                        {
                            Name = embeddedFile.Name,
                            Description = embeddedFile.Description,
                            Size = embeddedFile.Size,
                            DateModified = embeddedFile.DateModified,
                            OpenRead = embeddedFile.OpenStream
                        }
                    ).ToArray();
                }

                return SaveToContext(_conversionContext,
                    path =>
                    {
                        // Saving over the file the document was opened from works in steps. The
                        // document is written to a temporary file, then disposed to release the
                        // source, and the temporary file replaces the original. _pdfDoc is null
                        // afterwards, so this engine cannot save again.
                        var originalPath = _pdfDoc.GetFileName();
                        if (originalPath.Equals(path, StringComparison.OrdinalIgnoreCase))
                        {
                            using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                            {
                                using (var tempFileStream = tempFile.FileInfo.Create())
                                    _pdfDoc.Save(tempFileStream, PrepareForSave(_pdfDoc, pdfOutputOptions));

                                _pdfDoc.Dispose();
                                _pdfDoc = null;
                                File.Delete(originalPath);
                                File.Move(tempFile.FileInfo.FullName, originalPath);
                            }
                        }
                        else
                        {
                            // FileMode.Create creates the target or truncates an existing one
                            // before writing.
                            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                                _pdfDoc.Save(fileStream, PrepareForSave(_pdfDoc, pdfOutputOptions));
                        }
                    },
                    stream => _pdfDoc.Save(stream, PrepareForSave(_pdfDoc, pdfOutputOptions)));

            // The XPS, OXPS, XPZ, EPUB, TIFF, SVG and EMF converters write to a path, so stream
            // output goes through a temporary file that is then copied to the stream.
            case DocumentFormat.Xps: // 2. Xps
                return SaveToContext(_conversionContext,
                    path => PdfConverter.ToXps(_pdfDoc, path),
                    stream =>
                    {
                        using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                        {
                            PdfConverter.ToXps(_pdfDoc, tempFile.FileInfo.FullName);
                            using (var tempFileStream = tempFile.FileInfo.OpenRead())
                                tempFileStream.CopyTo(stream);
                        }
                    });

            case DocumentFormat.Oxps: // 3. Open Xps
                // OXPS reuses the XPS converter with the open-XPS option switched on.
                var openXpsConvertOptions = new PdfConverter.XpsOptions();
                openXpsConvertOptions.SetOpenXps(true);

                return SaveToContext(_conversionContext,
                    path => PdfConverter.ToXps(_pdfDoc, path, openXpsConvertOptions),
                    stream =>
                    {
                        using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                        {
                            PdfConverter.ToXps(_pdfDoc, tempFile.FileInfo.FullName, openXpsConvertOptions);

                            using (var tempFileStream = tempFile.FileInfo.OpenRead())
                                tempFileStream.CopyTo(stream);
                        }
                    });

            case DocumentFormat.Xpz: // 4. Xps Compressed
                // XPZ options are rebuilt from the output options on each call; null or other
                // option types give defaults.
                return SaveToContext(_conversionContext,
                    path => PdfConverter.ToXpz(_pdfDoc, path, PrepareForSave(outputContext.Options as XpzOutputOptions)),
                    stream =>
                    {
                        using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                        {
                            PdfConverter.ToXpz(_pdfDoc, tempFile.FileInfo.FullName, PrepareForSave(outputContext.Options as XpzOutputOptions));

                            using (var tempFileStream = tempFile.FileInfo.OpenRead())
                                tempFileStream.CopyTo(stream);
                        }
                    });

            case DocumentFormat.Epub: // 5. Epub
                return SaveToContext(_conversionContext,
                    path => PdfConverter.ToEpub(_pdfDoc, path),
                    stream =>
                    {
                        using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                        {
                            // The path branch calls ToEpub without options, while this stream
                            // branch passes a default EpubOptions.
                            PdfConverter.ToEpub(_pdfDoc, tempFile.FileInfo.FullName, new PdfConverter.EpubOptions());
                            using (var tempFileStream = tempFile.FileInfo.OpenRead())
                                tempFileStream.CopyTo(stream);
                        }
                    });

            case DocumentFormat.Web: // 6. Html
                // HTML output writes through a path only, so a stream target throws.
                var htmlOutputFiles = SaveToContext(_conversionContext,
                    path => PdfConverter.ToHtml(_pdfDoc, path),
                    stream =>
                    {
                        throw new Exception(string.Format("PortableEngine cannot save {0} format to stream. Save to a physical file or try another engine.", outputContext.Format));
                    });

                // Make sure the returned path has a trailing slash
                htmlOutputFiles[0] = new BackSlashPath(htmlOutputFiles[0]).AppendTrailingSlash();

                // The first entry had a trailing slash appended just above before the paths are
                // returned.
                return htmlOutputFiles;

            case DocumentFormat.Txt: // 7. Txt
                return SaveToContext(_conversionContext,
                    path =>
                    {
                        // One extractor is reused by calling Begin on each page in order; each
                        // page's text is followed by a line break.
                        using (var txtOutput = new PdfTextExtractor())
                        {
                            // Passing false for append overwrites any existing file.
                            using (var streamWriter = new StreamWriter(path, false))
                            {
                                var pageIterator = _pdfDoc.GetPageIterator();
                                while (pageIterator.HasNext())
                                {
                                    var page = pageIterator.Current();

                                    txtOutput.Begin(page);
                                    var text = txtOutput.GetAsText();
                                    streamWriter.WriteLine(text);

                                    pageIterator.Next();
                                }
                            }
                        }
                    },
                    stream =>
                    {
                        using (var txtOutput = new PdfTextExtractor())
                        {
                            // Disposing the writer also closes the target stream.
                            using (var streamWriter = new StreamWriter(stream))
                            {
                                var pageIterator = _pdfDoc.GetPageIterator();
                                while (pageIterator.HasNext())
                                {
                                    var page = pageIterator.Current();

                                    txtOutput.Begin(page);
                                    var text = txtOutput.GetAsText();
                                    streamWriter.WriteLine(text);

                                    pageIterator.Next();
                                }
                            }
                        }
                    });

            case DocumentFormat.Tif: // 8. Tiff
                // Missing or differently typed options fall back to default ImageOutputOptions;
                // only Resolution is used, as the TIFF DPI.
                var tiffOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                var tiffConversionOptions = new PdfConverter.TiffOptions();
                tiffConversionOptions.SetDPI(tiffOutputOptions.Resolution);

                return SaveToContext(_conversionContext,
                    path => PdfConverter.ToTiff(_pdfDoc, path, tiffConversionOptions),
                    stream =>
                    {
                        using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                        {
                            PdfConverter.ToTiff(_pdfDoc, tempFile.FileInfo.FullName, tiffConversionOptions);

                            using (var tempFileStream = tempFile.FileInfo.OpenRead())
                                tempFileStream.CopyTo(stream);
                        }
                    });

            case DocumentFormat.Svg: // 9. Svg
                // Each page becomes its own SVG with fonts and images embedded, without thumbnails
                // or an XML wrapper.
                var svgConversionOptions = new PdfConverter.SvgOptions();
                svgConversionOptions.SetEmbedFonts(true);
                svgConversionOptions.SetEmbedImages(true);
                svgConversionOptions.SetOutputThumbnails(false);
                svgConversionOptions.SetCreateXmlWrapper(false);

                // SavePages receives the range "all" and the page count, and calls back once per
                // page number.
                return SavePages(_conversionContext,
                    new PageRange("all"),
                    _pdfDoc.GetPageCount(),
                    (pageNumber, path) => PdfConverter.ToSvg(_pdfDoc.GetPage(pageNumber), path, svgConversionOptions),
                    (pageNumber, stream) =>
                    {
                        using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                        {
                            PdfConverter.ToSvg(_pdfDoc.GetPage(pageNumber), tempFile.FileInfo.FullName, svgConversionOptions);

                            using (var tempFileStream = tempFile.FileInfo.OpenRead())
                                tempFileStream.CopyTo(stream);
                        }
                    });

            case DocumentFormat.Emf: // 10. Emf
                // One EMF is written per page, with the same page-range handling as SVG.
                return SavePages(_conversionContext,
                    new PageRange("all"),
                    _pdfDoc.GetPageCount(),
                    (pageNumber, path) => PdfConverter.ToEmf(_pdfDoc.GetPage(pageNumber), path),
                    (pageNumber, stream) =>
                    {
                        using (var tempFile = GetTemporaryFileInfo(outputContext.Format))
                        {
                            PdfConverter.ToEmf(_pdfDoc.GetPage(pageNumber), tempFile.FileInfo.FullName);

                            using (var tempFileStream = tempFile.FileInfo.OpenRead())
                                tempFileStream.CopyTo(stream);
                        }
                    });

            case DocumentFormat.Jpg: // 11. Jpg
                var jpgOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // One renderer serves every page. SavePages finishes inside the using block, so
                // the renderer is disposed only after the last page.
                using (var docRenderer = new PageRenderer())
                {
                    docRenderer.SetDPI(jpgOutputOptions.Resolution);

                    return SavePages(_conversionContext,
                        new PageRange("all"),
                        _pdfDoc.GetPageCount(),
                        (pageNumber, path) =>
                            docRenderer.Export(_pdfDoc.GetPage(pageNumber), path, "JPEG"),
                        (pageNumber, stream) =>
                        {
                            // Stream targets render each page to a bitmap and encode it with
                            // System.Drawing instead of using Export.
                            using (var bitmap = docRenderer.GetBitmap(_pdfDoc.GetPage(pageNumber)))
                                bitmap.Save(stream, ImageFormat.Jpeg);
                        });
                }
            case DocumentFormat.Png: // 12. Png
                var pngOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // Same per-page pattern as JPEG, with PNG encoding and the DPI taken from
                // Resolution.
                using (var docRenderer = new PageRenderer())
                {
                    docRenderer.SetDPI(pngOutputOptions.Resolution);

                    return SavePages(_conversionContext,
                        new PageRange("all"),
                        _pdfDoc.GetPageCount(),
                        (pageNumber, path) =>
                            docRenderer.Export(_pdfDoc.GetPage(pageNumber), path, "PNG"),
                        (pageNumber, stream) =>
                        {
                            using (var bitmap = docRenderer.GetBitmap(_pdfDoc.GetPage(pageNumber)))
                                bitmap.Save(stream, ImageFormat.Png);
                        });
                }
            case DocumentFormat.Bmp: // 13. Bmp
                var bmpOutputOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // Same per-page pattern as JPEG, with BMP encoding and the DPI taken from
                // Resolution.
                using (var docRenderer = new PageRenderer())
                {
                    docRenderer.SetDPI(bmpOutputOptions.Resolution);

                    return SavePages(_conversionContext,
                        new PageRange("all"),
                        _pdfDoc.GetPageCount(),
                        (pageNumber, path) =>
                            docRenderer.Export(_pdfDoc.GetPage(pageNumber), path, "BMP"),
                        (pageNumber, stream) =>
                        {
                            using (var bitmap = docRenderer.GetBitmap(_pdfDoc.GetPage(pageNumber)))
                                bitmap.Save(stream, ImageFormat.Bmp);
                        });
                }

            default:
                // Formats with no case here write nothing and only return the output file path.
                return new[] { outputContext.File.File };
        }
    }

    /// <summary>
    /// Releases only the native document; repeated calls do nothing more.
    /// </summary>
    public override void Dispose()
    {
        if (_pdfDoc != null)
        {
            _pdfDoc.Dispose();
            _pdfDoc = null;
        }
    }

    private static TemporaryFile GetTemporaryFileInfo(DocumentFormat format)
    {
        // Temporary file carrying the default extension of format; callers wrap it in using.
        return GleamTechConfiguration.Current.TemporaryFolder.GetFile(DocumentFormatInfo.Get(format).DefaultExtension);
    }

    //Data Serialization
    private static void WriteToStream(PdfStreamData filter, Stream stream)
    {
        //Create a reader to read in filter's data stream
        //and write to the output stream on the fly.
        using (var reader = new PdfFilterStream(filter))
        {
            // Decoded data is copied in 64 KiB chunks until Read returns 0; the target stream is
            // neither flushed nor rewound here.
            var buffer = new byte[65536];
            int bytes_read;
            while ((bytes_read = reader.Read(buffer)) > 0)
            {
                stream.Write(buffer, 0, bytes_read);
            }
        }
    }

    /// <summary>
    /// Derives save flags from the options and, as a side effect, changes the document's security.
    /// Null options leave security untouched and return default flags. Otherwise, a null Password
    /// removes any encryption, while a non-null one sets the user password on the existing handler
    /// or on a new one. Linearization is added when fast web view is enabled.
    /// </summary>
    private static PdfObjectBase.PdfSaveFlags PrepareForSave(PdfDocument pdfDoc, PdfOutputOptions pdfOutputOptions)
    {
        var defaultSaveOptions = default(PdfObjectBase.PdfSaveFlags);

        if (pdfOutputOptions == null)
            return defaultSaveOptions;

        if (pdfOutputOptions.FastWebViewEnabled)
            defaultSaveOptions |= PdfObjectBase.PdfSaveFlags.e_linearized;

        if (pdfOutputOptions.Password == null)
        {
            pdfDoc.RemoveSecurity();
        }
        else
        {
            var pdfSecHandler = pdfDoc.GetSecurityHandler();
            if (pdfSecHandler == null)
            {
                pdfSecHandler = new PdfSecurityHandler();
                pdfDoc.SetSecurityHandler(pdfSecHandler);
            }

            pdfSecHandler.ChangeUserPassword(pdfOutputOptions.Password);
        }

        return defaultSaveOptions;
    }

    /// <summary>
    /// Appends one page per image, sized to the image's pixel width and height in page units, so an
    /// 800 by 600 image gives an 800 by 600 MediaBox and CropBox. The matrix scales the unit image
    /// square to fill that page. Each image is disposed once its page has been appended.
    /// </summary>
    private static void WriteImageToImagePDF(PdfDocument pdfDoc, IEnumerable<PdfImage> images)
    {
        using (var @builder = new PdfImageBuilder())
        {
            using (var writer = new PdfContentWriter())
            {
                foreach (var image in images)
                {
                    using (image)
                    {
                        var page = pdfDoc.PageCreate();
                        writer.Begin(page);
                        // A single builder serves every image, so it is reset before each one.
                        builder.Reset();

                        // Add an image using the builder.
                        var mediaBox = new PdfRect(0, 0, image.GetImageWidth(), image.GetImageHeight());
                        page.SetCropBox(mediaBox);
                        page.SetMediaBox(mediaBox);

                        var placedElement = builder.CreateImage(image,
                            new PdfMatrix(image.GetImageWidth(), 0, 0, image.GetImageHeight(), 0, 0));
                        writer.WritePlacedElement(placedElement);

                        // Finalize the page.
                        writer.End();
                        pdfDoc.PagePushBack(page);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the bitmaps as a PDF with one page per bitmap. Output must be a Stream or a string
    /// path; anything else throws InvalidCastException at the cast. Each bitmap is disposed after
    /// conversion, and passing null options leaves security unchanged.
    /// </summary>
    internal static void SaveBitmaps(IEnumerable<Bitmap> bitmaps, object output, DocumentFormat inputFormat)
    {
        using (var pdfDoc = new PdfDocument())
        {
            WriteImageToImagePDF(pdfDoc, bitmaps.Select(bitmap => CreatePdfImage(pdfDoc, bitmap, inputFormat, true)));

            if (output is Stream)
                pdfDoc.Save((Stream)output, PrepareForSave(pdfDoc, null));
            else
            {
                using (var fileStream = new FileStream((string)output, FileMode.Create, FileAccess.ReadWrite))
                    pdfDoc.Save(fileStream, PrepareForSave(pdfDoc, null));
            }
        }
    }

    /// <summary>
    /// Null options give default XpzOptions. High quality turns flattening off, keeps all content
    /// and disables page rendering; a password enables encryption.
    /// </summary>
    private static PdfConverter.XpzOptions PrepareForSave(XpzOutputOptions xpzOutputOptions)
    {
        var options = new PdfConverter.XpzOptions();

        if (xpzOutputOptions == null)
            return options;

        if (xpzOutputOptions.HighQualityEnabled)
        {
            options.SetFlattenContent(PdfConverter.FlattenFlag.e_off);
            options.SetFlattenThreshold(PdfConverter.FlattenThresholdFlag.e_keep_all);
            options.SetRenderPages(false);
        }

        if (xpzOutputOptions.Password != null)
            options.SetEncryptPassword(xpzOutputOptions.Password);

        return options;
    }

    /// <summary>
    /// Returns without error when the text is blank or the page range is null. Line endings are
    /// normalized to LF, so "A\r\nB\rC" becomes "A\nB\nC"; the normalized text is used both to
    /// create the font and for the stamp.
    /// </summary>
    private static void WriteTextWatermark(PdfDocument pdfDoc, TextWatermark textWatermark)
    {
        if (String.IsNullOrWhiteSpace(textWatermark.Text))
            return;

        if (textWatermark.PageRange == null)
            return;

        var watermarkText = Regex.Replace(textWatermark.Text, @"\r\n|\r", "\n");

        using (var stamper = CreateWatermark(textWatermark))
        {
            stamper.SetTextAlignment(ConvertToPortableTextAlignment(textWatermark.TextAlignment));

            if (textWatermark.Font != null)
            {
                // The font is created from "Name, Style" with the watermark text passed along.
                stamper.SetFont(PdfFontFactory.Create(pdfDoc, textWatermark.Font.Name + ", " + textWatermark.Font.Style,
                    watermarkText));

                // Only with UseFontSize does the point size replace the stamper's size, in both
                // dimensions.
                if (textWatermark.UseFontSize)
                {
                    stamper.SetSize(PdfWatermark.SizeType.e_font_size, textWatermark.Font.SizeInPoints, textWatermark.Font.SizeInPoints);
                }
            }

            // Color channels are scaled from 0–255 to 0–1, so R 128 becomes about 0.502; alpha is
            // passed as a fourth component.
            stamper.SetFontColor(new PdfColor(textWatermark.FontColor.R / 255.0, textWatermark.FontColor.G / 255.0,
                textWatermark.FontColor.B / 255.0, textWatermark.FontColor.A / 255.0));

            // Stamps only the pages the range yields for the current page count.
            using (var pageSet = CreatePageSet(textWatermark.PageRange, pdfDoc.GetPageCount()))
                stamper.StampText(pdfDoc, watermarkText, pageSet);
        }
    }

    /// <summary>
    /// Returns without error when the page range is null. The image is decoded with System.Drawing
    /// and re-encoded as in the Png case, which gives it Flate compression.
    /// </summary>
    private static void WriteImageWatermark(PdfDocument pdfDoc, ImageWatermark imageWatermark)
    {
        if (imageWatermark.PageRange == null)
            return;

        PdfImage stampImage;
        using (var stream = imageWatermark.OpenImageStream())
        {
            try
            {
                // A decoding failure is wrapped in an exception with a fixed message, keeping the
                // original as the inner exception.
                stampImage = CreatePdfImage(pdfDoc, stream, DocumentFormat.Png);
            }
            catch (Exception ex)
            {
                throw new Exception(@"Could not load image file for the watermark.", ex);
            }
        }

        // The image, stamper and page set are all disposed after stamping, in reverse order of
        // this using list.
        using (stampImage)
        using (var stamper = CreateWatermark(imageWatermark))
        using (var pageSet = CreatePageSet(imageWatermark.PageRange, pdfDoc.GetPageCount()))
        {
            stamper.StampImage(pdfDoc, stampImage, pageSet);
        }
    }

    /// <summary>
    /// Shared setup for text and image stamps; the caller disposes the returned stamper.
    /// Percentages arrive as 0–100 and are divided by 100. Width 50 with SizeIsPercentage becomes a
    /// relative scale of 0.5, and Opacity 75 becomes 0.75. Absolute sizes and distances are passed
    /// unchanged.
    /// </summary>
    private static PdfWatermark CreateWatermark(Watermark watermark)
    {
        PdfWatermark stamper;
        if (watermark.SizeIsPercentage)
            stamper = new PdfWatermark(PdfWatermark.SizeType.e_relative_scale, watermark.Width / 100d, watermark.Height / 100d);
        else
            stamper = new PdfWatermark(PdfWatermark.SizeType.e_absolute_size, watermark.Width, watermark.Height);

        stamper.SetAlignment(
            ConvertToPortableHorizontalAlignment(watermark.HorizontalAlignment),
            ConvertToPortableVerticalAlignment(watermark.VerticalAlignment));

        if (watermark.DistanceIsPercentage)
            stamper.SetPosition(watermark.HorizontalDistance / 100d, watermark.VerticalDistance / 100d, true);
        else
            stamper.SetPosition(watermark.HorizontalDistance, watermark.VerticalDistance, false);

        stamper.SetRotation(watermark.Rotation);

        stamper.SetOpacity(watermark.Opacity / 100d);

        stamper.SetAsBackground(watermark.InBackground);

        stamper.SetAsAnnotation(watermark.AnnotationMode);

        stamper.ShowsOnPrint(watermark.PrintVisible);

        stamper.ShowsOnScreen(watermark.ScreenVisible);

        return stamper;
    }

    /// <summary>
    /// Maps the three horizontal alignments; any other enum value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static PdfWatermark.HorizontalAlignment ConvertToPortableHorizontalAlignment(HorizontalAlignment horizontalAlignment)
    {
        switch (horizontalAlignment)
        {
            case HorizontalAlignment.Left: return PdfWatermark.HorizontalAlignment.e_horizontal_left;
            case HorizontalAlignment.Right: return PdfWatermark.HorizontalAlignment.e_horizontal_right;
            case HorizontalAlignment.Center: return PdfWatermark.HorizontalAlignment.e_horizontal_center;
            default:
                throw new ArgumentOutOfRangeException("horizontalAlignment", horizontalAlignment, null);
        }
    }

    /// <summary>
    /// Maps the three vertical alignments; any other enum value throws ArgumentOutOfRangeException.
    /// </summary>
    private static PdfWatermark.VerticalAlignment ConvertToPortableVerticalAlignment(VerticalAlignment verticalAlignment)
    {
        switch (verticalAlignment)
        {
            case VerticalAlignment.Top: return PdfWatermark.VerticalAlignment.e_vertical_top;
            case VerticalAlignment.Bottom: return PdfWatermark.VerticalAlignment.e_vertical_bottom;
            case VerticalAlignment.Center: return PdfWatermark.VerticalAlignment.e_vertical_center;
            default:
                throw new ArgumentOutOfRangeException("verticalAlignment", verticalAlignment, null);
        }
    }

    /// <summary>
    /// Maps the three text alignments; any other enum value throws ArgumentOutOfRangeException.
    /// </summary>
    private static PdfWatermark.TextAlignment ConvertToPortableTextAlignment(TextAlignment textAlignment)
    {
        switch (textAlignment)
        {
            case TextAlignment.Left: return PdfWatermark.TextAlignment.e_align_left;
            case TextAlignment.Right: return PdfWatermark.TextAlignment.e_align_right;
            case TextAlignment.Center: return PdfWatermark.TextAlignment.e_align_center;
            default:
                throw new ArgumentOutOfRangeException("textAlignment", textAlignment, null);
        }
    }

    /// <summary>
    /// Adds each page number the range yields for a document with finalPageNumber pages; the caller
    /// disposes the set.
    /// </summary>
    private static PdfPageSet CreatePageSet(PageRange pageRange, int finalPageNumber)
    {
        var pageSet = new PdfPageSet();

        foreach (var pageNumber in pageRange.Enumerate(finalPageNumber))
            pageSet.AddPage(pageNumber);

        return pageSet;
    }

    /// <summary>
    /// Builds the compression filter array for embedded images. Psd, Png, WebP, Bmp, Wmf and Dib
    /// get Flate; every other format, including Jpg, Gif, Tif, Jp2 and Jxr, gets JPEG.
    /// </summary>
    private static PdfObject CreateImageFilterSetting(DocumentFormat format)
    {
        var objSet = new PdfArrayFactory().CreateArray();
        switch (format)
        {
            case DocumentFormat.Psd:
            case DocumentFormat.Png:
            case DocumentFormat.WebP:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
            case DocumentFormat.Dib:
                objSet.PushBackName("Flate");
                break;
            default:
                objSet.PushBackName("JPEG");
                break;
        }

        return objSet;
    }

    /// <summary>
    /// Opens the file as a bitmap; the overload below disposes it after use.
    /// </summary>
    private static PdfImage CreatePdfImage(PdfDocument pdfDoc, string filePath, DocumentFormat format)
    {
        return CreatePdfImage(pdfDoc, Bitmap.FromFile(filePath), format, true);
    }

    private static PdfImage CreatePdfImage(PdfDocument pdfDoc, Stream stream, DocumentFormat format)
    {
        return CreatePdfImage(pdfDoc, Bitmap.FromStream(stream), format, true);
    }

    /// <summary>
    /// Applies the stored orientation, then re-encodes the image into a temporary stream in the
    /// encoding chosen for format. The input is disposed when asked, even if encoding fails. The
    /// stream is then rewound and turned into a PDF image with the matching filter. The temporary
    /// stream is disposed on return, after PdfImage.Create has read it.
    /// </summary>
    private static PdfImage CreatePdfImage(PdfDocument pdfDoc, Image inputImage,
        DocumentFormat format, bool disposeInput)
    {
        using (var tempFileStream = GleamTechConfiguration.Current.TemporaryFolder.CreateStream())
        {
            try
            {
                TiffImageHelper.ApplyOrientation(inputImage);
                inputImage.Save(tempFileStream, TiffImageHelper.GetImageFormat(format));
            }
            finally
            {
                if (disposeInput)
                    inputImage?.Dispose();
            }

            tempFileStream.Flush();
            tempFileStream.Position = 0;

            return PdfImage.Create(pdfDoc, tempFileStream, CreateImageFilterSetting(format));
        }
    }

    /// <summary>
    /// Passes the file to the native loader unchanged, with the JPEG filter array that
    /// CreateImageFilterSetting returns for the Jp2 and Jxr callers.
    /// </summary>
    private static PdfImage ToPDFVImage(PdfDocument pdfDoc, string filePath, DocumentFormat format)
    {
        return PdfImage.Create(pdfDoc, filePath, CreateImageFilterSetting(format));
    }

    private static PdfImage ToPDFVImage(PdfDocument pdfDoc, Stream stream, DocumentFormat format)
    {
        return PdfImage.Create(pdfDoc, stream, CreateImageFilterSetting(format));
    }

    #endregion
}
