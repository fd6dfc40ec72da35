/*
 * Converts documents by first turning every supported input into one in-memory PDF document and
 * then rendering that document into the requested output format. Load picks a path by input
 * format: PDFs are opened directly, XPS-family, Office and EMF inputs go through PdfConverter, and
 * raster images become one page per image through AddImagesToPdf. Save2 reads that same document
 * and either writes a whole-document format through SaveOutput or writes one file per page through
 * SavePages. Both methods share the loaded document and a ConversionContext, so Load must run
 * before Save2, and Dispose releases the document afterwards. A static constructor sets up the
 * native engine once and points its temporary and cache paths at the configured temporary folder,
 * following later changes to that folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GleamTech;
using GleamTech.DocumentUltimate;
using GleamTech.IO;

[EngineName("GleamTech.DocumentUltimate.DocumentEngine.Portable")]
internal class PortableEngine : ConversionEngine
{
    /// <summary>
    /// The single intermediate document that every Load branch fills and every Save2 branch reads;
    /// it stays null until Load handles a format, and Dispose releases it.
    /// </summary>
    private PdfDocument _pdfDoc;
    /// <summary>
    /// Created by Load with the input side only; Save2 adds the output side to the same object, so
    /// calling Save2 without a prior Load finds this null.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Lists the 18 input formats that Load has a branch for; each of them ends up as pages in
    /// _pdfDoc.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
    {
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

    /// <summary>
    /// Lists the 13 output formats that Save2 has a dedicated branch for.
    /// </summary>
    public override bool CanSave(DocumentFormat format)
    {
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

    /// <summary>
    /// Text, SVG, EMF and raster outputs are rendered from the intermediate PDF page by page, and
    /// this engine only allows them for PDF and the XPS family. For example Docx to Png returns
    /// false here, while Docx to Pdf falls through to the base class rule.
    /// </summary>
    public override bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
    {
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

    public override void Load(InputContext inputContext)
    {
        // A new context per Load so no input from an earlier load carries over into the next save.
        _conversionContext = new ConversionContext {InputContext = inputContext};            
        
        switch (inputContext.Format)
        {
            #region (Load) PDF/XPS/OXPS/XPZ

            // LoadInput calls either the path callback or the stream callback depending on how the
            // input was supplied; each branch below gives both forms.
            case DocumentFormat.Pdf:
                LoadInput(_conversionContext, path => _pdfDoc = new PdfDocument(path),
                    s => _pdfDoc = new PdfDocument(s));
                // Without a password the document is left as opened; with one, the standard
                // security handler must accept it, otherwise loading fails with an exception
                // instead of producing unreadable output later.
                if (inputContext.Options.Password != null)
                    if (!_pdfDoc.InitStdSecurityHandler(inputContext.Options.Password))
                        throw new Exception("The specified password is not valid for the pdf file.");
                break;
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Xpz:
                // XPS-family input is appended into an empty document rather than opened as one.
                _pdfDoc = new PdfDocument();
                LoadInput(_conversionContext, path => PdfConverter.FromXps(_pdfDoc, path),
                    s => {
                        // The stream is read fully into memory so the byte-array overload of
                        // FromXps can be used with the exact length.
                        var buffer = s.ToBytes(null);
                        PdfConverter.FromXps(_pdfDoc, buffer, buffer.Length);
                    });
                break;

            #endregion

            #region (Load) Office

            case DocumentFormat.Docx:
            case DocumentFormat.Doc:
            case DocumentFormat.Xlsx:
            case DocumentFormat.Pptx:
                // Office conversion takes only a file path, so stream input is first copied to a
                // temporary file.
                _pdfDoc = new PdfDocument();
                LoadInput(_conversionContext, path => PdfConverter.OfficeToPDF(_pdfDoc, path, null),
                    s => {
                        // The temporary file carries the format's default extension and is
                        // disposed when the block ends, after the conversion has finished.
                        using (var tempFile = CreateTemporaryFile(inputContext.Format))
                        {
                            // The write stream is closed by this inner using before OfficeToPDF
                            // opens the file, so the converter sees the complete file.
                            using (var fs = tempFile.FileInfo.OpenWrite())
                                s.CopyTo(fs);
                            PdfConverter.OfficeToPDF(_pdfDoc, tempFile.FileInfo.FullName, null);
                        }
                    });
                break;

            #endregion

            #region (Load) EMF

            case DocumentFormat.Emf:
                // Same pattern as Office input: FromEmf is given a path, so stream input goes
                // through a temporary file first.
                _pdfDoc = new PdfDocument();
                LoadInput(_conversionContext, path => PdfConverter.FromEmf(_pdfDoc, path),
                    s => {
                        using (var tempFile = CreateTemporaryFile(inputContext.Format))
                        {
                            using (var fs = tempFile.FileInfo.OpenWrite())
                                s.CopyTo(fs);
                            PdfConverter.FromEmf(_pdfDoc, tempFile.FileInfo.FullName);
                        }
                    });
                break;

            #endregion

            #region (Load) TIF

            case DocumentFormat.Tif:
                // A multi-page TIF becomes one PDF page per frame.
                _pdfDoc = new PdfDocument();
                LoadInput(_conversionContext, path =>
                    {
                        // The bitmap must stay open for the whole AddImagesToPdf call because
                        // Select is lazy and each frame is read only while the pages are being
                        // built.
                        using (var bitmap = new Bitmap(path))
                            AddImagesToPdf(_pdfDoc,
                                ImageTools.EnumerateFrames(bitmap)
                                    .Select(frame => CreateNativeImage(_pdfDoc, frame, inputContext.Format)));
                    },
                    s =>
                    {
                        // Stream form of the same frame loop; the using again has to enclose
                        // AddImagesToPdf for the lazy frame sequence.
                        using (var bitmap = new Bitmap(s))
                            AddImagesToPdf(_pdfDoc,
                                ImageTools.EnumerateFrames(bitmap)
                                    .Select(frame => CreateNativeImage(_pdfDoc, frame, inputContext.Format)));
                    });
                break;

            #endregion

            #region (Load) JPG/PNG/GIF/BMP/WMF/DIB

            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
            case DocumentFormat.Dib:
                // These formats are decoded into a Bitmap with EXIF orientation applied and
                // re-encoded before being placed, giving exactly one page per input.
                _pdfDoc = new PdfDocument();
                LoadInput(_conversionContext, path => AddImagesToPdf(_pdfDoc,
                        new []{CreateImage(_pdfDoc, path, inputContext.Format)}),
                    s => AddImagesToPdf(_pdfDoc,
                        new [] {CreateImage(_pdfDoc, s, inputContext.Format)}));
                break;

            #endregion

            #region (Load) JP2/JXR

            case DocumentFormat.Jp2:
            case DocumentFormat.Jxr:
                // JP2 and JXR data are handed to PdfImage.Create as they are, with no Bitmap
                // decoding step; a single page results.
                _pdfDoc = new PdfDocument();
                LoadInput(_conversionContext, path => AddImagesToPdf(_pdfDoc,
                        new[] { CreateNativeImage(_pdfDoc, path, inputContext.Format) }),
                    s => AddImagesToPdf(_pdfDoc,
                        new[] { CreateNativeImage(_pdfDoc, s, inputContext.Format) }));
                break;

            #endregion
        }
    }

    public override string[] Save2(OutputContext outputContext)
    {
        // Completes the context created by Load so SaveOutput and SavePages see both input and
        // output.
        _conversionContext.OutputContext = outputContext;            
        
        switch (outputContext.Format)
        {
            #region (Save) PDF
            // Watermarks are stamped into _pdfDoc itself before saving, so they stay in the
            // in-memory document after this call.
            case DocumentFormat.Pdf:
                var pdfOutputOptions = outputContext.Options as PdfOutputOptions;
                if (pdfOutputOptions?.Watermarks != null)
                    foreach (var watermark in pdfOutputOptions.Watermarks)
                    {
                        // Every watermark that is not a TextWatermark is cast to ImageWatermark;
                        // any other Watermark subtype would throw an InvalidCastException here.
                        var textWatermark = watermark as TextWatermark;
                        if (textWatermark != null)
                            AddTextWatermark(_pdfDoc, textWatermark);
                        else
                            AddImageWatermark(_pdfDoc, (ImageWatermark)watermark);
                    }
                return SaveOutput(_conversionContext, path =>
                    {
                        // Saving over the very file the document was opened from cannot write into
                        // that file directly, so this case is detected with a case-insensitive
                        // path comparison.
                        var sameFile = _pdfDoc.GetFileName()
                            .Equals(path, StringComparison.OrdinalIgnoreCase);
                        if (sameFile)
                        {
                            // Writes the new PDF to a temporary file first, then disposes the
                            // document to let go of the source file, deletes the source and moves
                            // the temporary file into its place. After this branch _pdfDoc is
                            // null, so Dispose has nothing left to release.
                            using (var tempFile = CreateTemporaryFile(outputContext.Format))
                            {
                                using (var fs = tempFile.FileInfo.Create())
                                {
                                    _pdfDoc.Save(fs, CreateSaveOptions(_pdfDoc, pdfOutputOptions));
                                }
                                _pdfDoc.Dispose();
                                _pdfDoc = null;
                                
                                File.Delete(path);
                                File.Move(tempFile.FileInfo.FullName, path);
                            }                                
                        }
                        else
                        {
                            // FileMode.Create truncates any existing file at the target path.
                            using (
                                var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                                _pdfDoc.Save(fs, CreateSaveOptions(_pdfDoc, pdfOutputOptions));
                        }
                    }, stream => _pdfDoc.Save(stream, CreateSaveOptions(_pdfDoc, pdfOutputOptions)));
            #endregion

            #region (Save) XPS/OXPS
            case DocumentFormat.Xps:
                // XPS output: the path form writes directly, the stream form writes a temporary
                // file and copies it into the caller's stream.
                return SaveOutput(_conversionContext,
                    path => PdfConverter.ToXps(_pdfDoc, path),
                    stream => {
                        using (var tempFile = CreateTemporaryFile(outputContext.Format))
                        {
                            PdfConverter.ToXps(_pdfDoc, tempFile.FileInfo.FullName);
                            using (var fs = tempFile.FileInfo.OpenRead())
                                fs.CopyTo(stream);
                        }
                    });
            case DocumentFormat.Oxps:
                // OXPS differs from XPS only by this option switching the writer to the OpenXPS
                // flavour; it is shared by both the path and stream callbacks.
                var oxpsOptions = new PdfConverter.XpsSaveOptions();
                oxpsOptions.SetOpenXps(true);
                return SaveOutput(_conversionContext,
                    path => PdfConverter.ToXps(_pdfDoc, path, oxpsOptions),
                    stream => {
                        using (var tempFile = CreateTemporaryFile(outputContext.Format))
                        {
                            PdfConverter.ToXps(_pdfDoc, tempFile.FileInfo.FullName,
                                oxpsOptions);
                            using (var fs = tempFile.FileInfo.OpenRead())
                                fs.CopyTo(stream);
                        }
                    });
            #endregion

            #region (Save) XPZ

            case DocumentFormat.Xpz:
                // Built once and shared by both callbacks; a null or non-XPZ options object gives
                // default converter options.
                var xpzOptions = CreateXpzConvertOptions(outputContext.Options as XpzOutputOptions);
                return SaveOutput(_conversionContext, path => PdfConverter.ToXpz(_pdfDoc, path, xpzOptions), stream => {
                    using (var tempFile = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToXpz(_pdfDoc, tempFile.FileInfo.FullName, xpzOptions);
                        using (var fs = tempFile.FileInfo.OpenRead())
                            fs.CopyTo(stream);
                    }
                });

            #endregion

            #region (Save) EPUB

            case DocumentFormat.Epub:
                // The path callback uses ToEpub's default overload while the stream callback
                // passes a fresh EpubSaveOptions into a temporary file that is then copied into
                // the stream.
                return SaveOutput(_conversionContext, path => PdfConverter.ToEpub(_pdfDoc, path), stream => {
                    using (var tempFile = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToEpub(_pdfDoc, tempFile.FileInfo.FullName,
                            new PdfConverter.EpubSaveOptions());
                        using (var fs = tempFile.FileInfo.OpenRead())
                            fs.CopyTo(stream);
                    }
                });

            #endregion

            #region (Save) HTML

            case DocumentFormat.Web:
                // HTML output can only go to a physical location; asking for a stream raises an
                // exception naming the format.
                var webResults = SaveOutput(_conversionContext, path => PdfConverter.ToHtml(_pdfDoc, path), stream =>
                    {
                        throw new Exception(string.Format(
                           "PortableEngine cannot save {0} format to stream. Save to a physical file or try another engine.",
                           outputContext.Format));
                    });
                // The first returned path gets a trailing slash appended before being returned.
                webResults[0] = new BackSlashPath(webResults[0]).AppendTrailingSlash();
                return webResults;

            #endregion

            #region (Save) TXT

            case DocumentFormat.Txt:
                return SaveOutput(_conversionContext,
                    path =>
                    {
                        // Text is pulled page by page; WriteLine ends each page's text with a
                        // newline, so pages are separated by at least one line break. The false
                        // argument makes the writer overwrite an existing file rather than append.
                        using (var reader = new TextExtractor())
                        using (var writer = new StreamWriter(path, false))
                        {
                            // The iterator is advanced only after the current page has been
                            // processed; moving Next before reading would skip the first page.
                            PageIterator<PdfPage> itr = _pdfDoc.GetPageIterator();
                            while (itr.HasNext())
                            {
                                var currentPage = itr.Current();
                                reader.Begin(currentPage);
                                var currentPageText = reader.GetAsText();
                                writer.WriteLine(currentPageText);
                                itr.Next();
                            }
                        }
                    },
                    stream => {
                        // Stream form of the same page loop as the path form above.
                        using (var reader = new TextExtractor())
                        using (var writer = new StreamWriter(stream))
                        {
                            PageIterator<PdfPage> itr = _pdfDoc.GetPageIterator();
                            while (itr.HasNext())
                            {
                                var currentPage = itr.Current();
                                reader.Begin(currentPage);
                                var currentPageText = reader.GetAsText();
                                writer.WriteLine(currentPageText);
                                itr.Next();
                            }
                        }
                    });

            #endregion

            #region (Save) TIF
            
            case DocumentFormat.Tif:
                // A missing or differently typed options object falls back to default
                // ImageOutputOptions, whose Resolution becomes the TIFF DPI.
                var tifOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                var tifConvertOptions = new PdfConverter.TiffSaveOptions();
                tifConvertOptions.SetDPI(tifOptions.Resolution);
                return SaveOutput(_conversionContext,
                    path => PdfConverter.ToTiff(_pdfDoc, path, tifConvertOptions),
                    stream => {
                        using (var tempFile = CreateTemporaryFile(outputContext.Format))
                        {
                            PdfConverter.ToTiff(_pdfDoc, tempFile.FileInfo.FullName, tifConvertOptions);
                            using (var fs = tempFile.FileInfo.OpenRead())
                                fs.CopyTo(stream);
                        }
                    });
                   
            #endregion

            #region (Save) SVG

            case DocumentFormat.Svg:
                // Fonts and images are embedded into each SVG, and thumbnails and the XML wrapper
                // are turned off; the same options object serves every page.
                var svgOptions = new PdfConverter.SvgSaveOptions();
                svgOptions.SetEmbedFonts(true);
                svgOptions.SetEmbedImages(true);
                svgOptions.SetOutputThumbnails(false);
                svgOptions.SetCreateXmlWrapper(false);                                       
                // One SVG per page: SavePages is given the page range "all" and the page count,
                // and calls back with each page number.
                return SavePages(_conversionContext, new PageRange("all"), _pdfDoc.GetPageCount(),
                    (pageNumber, path) => PdfConverter.ToSvg(_pdfDoc.GetPage(pageNumber), path, svgOptions),
                    (pageNumber, stream) => {
                        using (var tempFile = CreateTemporaryFile(outputContext.Format))
                        {
                            PdfConverter.ToSvg(_pdfDoc.GetPage(pageNumber), tempFile.FileInfo.FullName, svgOptions);
                            using (var fs = tempFile.FileInfo.OpenRead())
                                fs.CopyTo(stream);
                        }
                    });

            #endregion

            #region (Save) EMF

            case DocumentFormat.Emf:
                // One EMF per page, through a temporary file when the target is a stream.
                return SavePages(_conversionContext, new PageRange("all"), _pdfDoc.GetPageCount(),
                    (pageNumber, path) => PdfConverter.ToEmf(_pdfDoc.GetPage(pageNumber), path),
                    (pageNumber, stream) => {
                        using (var tempFile = CreateTemporaryFile(outputContext.Format))
                        {
                            PdfConverter.ToEmf(_pdfDoc.GetPage(pageNumber), tempFile.FileInfo.FullName);
                            using (var fs = tempFile.FileInfo.OpenRead())
                                fs.CopyTo(stream);
                        }
                    });

            #endregion

            #region (Save) JPG

            case DocumentFormat.Jpg:
                var jpgOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // The exporter is captured by the per-page callbacks and disposed in finally, so
                // SavePages has to finish every page before returning.
                var jpgDraw = new BitmapExporter();
                try
                {
                    // Resolution from the output options, or the default from a new
                    // ImageOutputOptions, sets the rendering DPI.
                    jpgDraw.SetDPI(jpgOptions.Resolution);
                    return SavePages(_conversionContext, new PageRange("all"), _pdfDoc.GetPageCount(),
                        (pageNumber, path) => jpgDraw.Export(_pdfDoc.GetPage(pageNumber), path, "JPEG"),
                        (pageNumber, stream) => {
                            using (
                                var bitmap = jpgDraw.GetBitmap(_pdfDoc.GetPage(pageNumber)))
                                bitmap.Save(stream, ImageFormat.Jpeg);
                        });
                }
                finally
                {
                    jpgDraw?.Dispose();
                }

            #endregion

            #region (Save) PNG

            case DocumentFormat.Png:
                var pngOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // Same structure as the JPG branch, with PNG as the export format.
                var pngDraw = new BitmapExporter();
                try
                {
                    pngDraw.SetDPI(pngOptions.Resolution);
                    return SavePages(_conversionContext, new PageRange("all"), _pdfDoc.GetPageCount(),
                        (pageNumber, path) => pngDraw.Export(_pdfDoc.GetPage(pageNumber), path, "PNG"),
                        (pageNumber, stream) => {
                            using (
                                var bitmap = pngDraw.GetBitmap(_pdfDoc.GetPage(pageNumber)))
                                bitmap.Save(stream, ImageFormat.Png);
                        });
                }
                finally
                {
                    pngDraw?.Dispose();
                }
            #endregion

            #region (Save) BMP
            case DocumentFormat.Bmp:
                var bmpOptions = outputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
                // Same structure as the JPG branch, with BMP as the export format.
                var bmpDraw = new BitmapExporter();
                try
                {
                    bmpDraw.SetDPI(bmpOptions.Resolution);
                    return SavePages(_conversionContext, new PageRange("all"), _pdfDoc.GetPageCount(),
                        (pageNumber, path) => bmpDraw.Export(_pdfDoc.GetPage(pageNumber), path, "BMP"),
                        (pageNumber, stream) => {
                            using (
                                var bitmap = bmpDraw.GetBitmap(_pdfDoc.GetPage(pageNumber)))
                                bitmap.Save(stream, ImageFormat.Bmp);
                        });
                }
                finally
                {
                    bmpDraw?.Dispose();
                }

            #endregion

            #region return the original file
            // Reached only for formats CanSave does not list; nothing is written and the output
            // file path from the context is returned unchanged.
            default:
                return new[] { outputContext.File };
                #endregion
        }
    }

    #region IDisposable
    /// <summary>
    /// Setting the field to null after disposing makes a second Dispose call do nothing.
    /// </summary>
    public override void Dispose()
    {            
        if (_pdfDoc != null)
        {
            _pdfDoc.Dispose();
            _pdfDoc = null;
        }                                        
    }
    #endregion

    #region Helpers

    /// <summary>
    /// The temporary file is placed in the configured temporary folder and named with the format's
    /// default extension, so a converter given the path sees a file of the expected type; callers
    /// dispose it to remove it.
    /// </summary>
    private static TemporaryFile CreateTemporaryFile(DocumentFormat format)
    {
        return GleamTechConfiguration.Current.TemporaryFolder.GetFile(
            DocumentFormatInfo.Get(format).DefaultExtension);
    }

    /// <summary>
    /// Copies all data from a PDF filter to the stream in chunks of 64*1024 = 65536 bytes, stopping
    /// when Read returns 0.
    /// </summary>
    private static void CopyTo(PdfFilter filter, Stream stream)
    {
        using (var readerOut = new FilterStream(filter))
        {
            var buffer = new byte[64*1024];
            int count;
            while ((count = readerOut.Read(buffer)) > 0)
                stream.Write(buffer, 0, count);
        }
    }

    /// <summary>
    /// Builds the save flags and also changes the document's security as a side effect, so it must
    /// be called right before saving.
    /// </summary>
    private static PdfObject.SaveFlags CreateSaveOptions(PdfDocument pdfDoc,
        PdfOutputOptions pdfOutputOptions)
    {
        var saveOptions = new PdfObject.SaveFlags();

        // With no PDF options, default flags are returned and the document's existing security
        // handler is left untouched.
        if (pdfOutputOptions == null)
            return saveOptions;

        // Fast web view maps to a linearized save.
        if (pdfOutputOptions.FastWebViewEnabled)
            saveOptions |= PdfObject.SaveFlags.e_linearized;

        // A null password removes security, so an encrypted input saved without a password is
        // written unencrypted.
        if (pdfOutputOptions.Password == null)
            pdfDoc.RemoveSecurity();
        else
        {
            // An existing handler is reused and only its user password changes; a new handler is
            // created only when the document has none.
            var securityHandler = pdfDoc.GetSecurityHandler();
            if (securityHandler == null)
            {
                securityHandler = new SecurityHandler();
                pdfDoc.SetSecurityHandler(securityHandler);
            }
            securityHandler.ChangeUserPassword(pdfOutputOptions.Password);
        }

        return saveOptions;
    }

    /// <summary>
    /// Appends one page per image, sized to the image's pixel dimensions, at one PDF unit per
    /// pixel: an 800x600 image gives an 800x600 page. An empty sequence adds no pages.
    /// </summary>
    private static void AddImagesToPdf(PdfDocument pdfDoc, IEnumerable<PdfImage> images)
    {
        using (var builder = new PdfImageBuilder())
        using (var writer = new PdfContentWriter())
        {
            foreach (var image in images)
                using (image)
                {
                    var page = pdfDoc.PageCreate();
                    writer.Begin(page);
                    // Clears builder state left from the previous image before creating the next
                    // placed element.
                    builder.Reset();
                    var buffer = new PdfRect(0, 0, image.GetImageWidth(), image.GetImageHeight());
                    // Crop box and media box are set to the same rectangle so the visible area
                    // equals the full page.
                    page.SetCropBox(buffer);
                    page.SetMediaBox(buffer);
                    // PDF draws an image into a unit square, so this matrix scales it to width by
                    // height with its origin at the page's lower-left corner, filling the page
                    // exactly.
                    var placedImage = builder.CreateImage(image,
                        new PdfMatrix(image.GetImageWidth(), 0, 0, image.GetImageHeight(), 0, 0));
                    writer.WritePlacedElement(placedImage);
                    // The content writer is ended before the page is pushed onto the document, so
                    // the page is appended with its content complete.
                    writer.End();
                    pdfDoc.PagePushBack(page);
                }
        }
    }

    /// <summary>
    /// Builds a PDF from bitmaps, one page each, and saves it to output, which is either a Stream
    /// or a file path string; any other object type fails the string cast. Each bitmap is disposed
    /// by CreateImage once its image data has been made.
    /// </summary>
    internal static void ConvertBitmaps(
        IEnumerable<Bitmap> bitmaps, object output, DocumentFormat inputFormat)
    {
        using (var pdfDoc = new PdfDocument())
        {
            AddImagesToPdf(pdfDoc, bitmaps.Select(bitmap => CreateImage(pdfDoc, bitmap, inputFormat)));

            var outputStream = output as Stream;
            if (outputStream != null)
                pdfDoc.Save(outputStream, CreateSaveOptions(pdfDoc, null));
            else
                using (var fs = new FileStream((string)output, FileMode.Create, FileAccess.ReadWrite))
                    pdfDoc.Save(fs, CreateSaveOptions(pdfDoc, null));
        }
    }

    /// <summary>
    /// A null options object gives default XPZ settings.
    /// </summary>
    private static PdfConverter.XpzSaveOptions CreateXpzConvertOptions(XpzOutputOptions xpzOutputOptions)
    {
        var convertOptions = new PdfConverter.XpzSaveOptions();
        if (xpzOutputOptions == null)
            return convertOptions;

        // High quality turns off content flattening, sets the highest flatten threshold and stops
        // pages from being rendered as images.
        if (xpzOutputOptions.HighQualityEnabled)
        {
            convertOptions.SetFlattenContent(0);
            convertOptions.SetFlattenThreshold(PdfConverter.FlattenThreshold.e_highest);
            convertOptions.SetRenderPages(false);
        }

        if (xpzOutputOptions.Password != null)
            convertOptions.SetEncryptPassword(xpzOutputOptions.Password);

        return convertOptions;
    }

    /// <summary>
    /// Stamps text onto the pages named by the watermark's page range; null or whitespace text, or
    /// a null range, stamps nothing.
    /// </summary>
    private static void AddTextWatermark(PdfDocument pdfDoc, TextWatermark textWatermark)
    {
        if (string.IsNullOrWhiteSpace(textWatermark.Text))
            return;

        var pageRange = textWatermark.PageRange;
        if (pageRange == null)
            return;

        // Normalizes line endings to "\n": "A\r\nB\rC" becomes "A\nB\nC". The \r\n alternative is
        // tried first so a CRLF pair becomes one break rather than two.
        var text = Regex.Replace(textWatermark.Text, @"\r\n|\r", "\n");

        using (var staticStamper = CreateStaticStamper(textWatermark))
        {
            staticStamper.SetTextAlignment(ToNativeObject(textWatermark.TextAlignment));

            if (textWatermark.Font != null)
            {
                // The font is described by name and style joined with a comma, for example "Arial,
                // Bold", and the watermark text is passed along with it.
                staticStamper.SetFont(PdfFont.Create(
                    pdfDoc, textWatermark.Font.Name + ", " + textWatermark.Font.Style, text));

                // Only with UseFontSize is the stamp sized by font points, with minimum and
                // maximum both set to SizeInPoints; otherwise the size from CreateStaticStamper
                // stays in effect.
                if (textWatermark.UseFontSize)
                    staticStamper.SetSize(PdfWatermark.WatermarkSizeMode.e_font_size,
                        textWatermark.Font.SizeInPoints,
                        textWatermark.Font.SizeInPoints);
            }

            // Color channels are scaled from 0–255 to 0–1: R = 255 gives 1.0 and A = 128 gives
            // about 0.502.
            staticStamper.SetFontColor(new PdfColor(
                textWatermark.FontColor.R/255.0,
                textWatermark.FontColor.G/255.0,
                textWatermark.FontColor.B/255.0,
                textWatermark.FontColor.A/255.0));

            // The page set is built against the current page count, so an open-ended range stops
            // at the last page.
            using (var newPageRange = CreatePageRange(pageRange, pdfDoc.GetPageCount()))
                staticStamper.StampText(pdfDoc, text, newPageRange);
        }
    }

    /// <summary>
    /// The image source is chosen in order: stream, then bitmap, then file path; with none of them
    /// set, nothing is stamped.
    /// </summary>
    private static void AddImageWatermark(PdfDocument pdfDoc, ImageWatermark imageWatermark)
    {
        var pageRange = imageWatermark.PageRange;
        if (pageRange == null)
            return;

        PdfImage image;
        try
        {
            // The stream is disposed as soon as the image has been created from it. Passing Png as
            // the format selects the Flate filter whatever the source format is.
            if (imageWatermark.imageStream != null)
                using (imageWatermark.imageStream)
                    image = CreateImage(pdfDoc, imageWatermark.imageStream, DocumentFormat.Png);
            else if (imageWatermark.bitmap != null)
                image = CreateImage(pdfDoc, imageWatermark.bitmap, DocumentFormat.Png);
            else if (!string.IsNullOrWhiteSpace(imageWatermark.imageFilePath))
                image = CreateImage(pdfDoc, imageWatermark.imageFilePath, DocumentFormat.Png);
            else
                return;
        }
        catch (Exception ex)
        {
            // Any failure while loading the image is wrapped so the caller sees a
            // watermark-specific message with the original as inner exception.
            throw new Exception("Could not load image file for the watermark.", ex);
        }            

        using (image)
        using (var staticStamper = CreateStaticStamper(imageWatermark))
        using (var newPageRange = CreatePageRange(pageRange, pdfDoc.GetPageCount()))
            staticStamper.StampImage(pdfDoc, image, newPageRange);
    }

    /// <summary>
    /// Percent values are turned into fractions: a SizeIsPercentage width of 50 becomes a relative
    /// scale of 0.5, and an opacity of 75 becomes 0.75. Absolute width, height and distances are
    /// passed through unchanged.
    /// </summary>
    private static PdfWatermark CreateStaticStamper(Watermark watermark)
    {
        var staticStamper = watermark.SizeIsPercentage
            ? new PdfWatermark(
                PdfWatermark.WatermarkSizeMode.e_relative_scale,
                watermark.Width/100.0,
                watermark.Height/100.0)
            : new PdfWatermark(
                PdfWatermark.WatermarkSizeMode.e_absolute_size,
                watermark.Width,
                watermark.Height);

        staticStamper.SetAlignment(
            ToNativeObject(watermark.HorizontalAlignment),
            ToNativeObject(watermark.VerticalAlignment));

        // The third argument tells the stamper whether the distances are fractions of the page or
        // absolute values.
        if (watermark.DistanceIsPercentage)
            staticStamper.SetPosition(watermark.HorizontalDistance/100.0, watermark.VerticalDistance/100.0, true);
        else
            staticStamper.SetPosition(watermark.HorizontalDistance, watermark.VerticalDistance, false);

        staticStamper.SetRotation(watermark.Rotation);
        staticStamper.SetOpacity(watermark.Opacity/100.0);
        staticStamper.SetAsBackground(watermark.InBackground);
        staticStamper.SetAsAnnotation(watermark.AnnotationMode);
        staticStamper.ShowsOnPrint(watermark.PrintVisible);
        staticStamper.ShowsOnScreen(watermark.ScreenVisible);

        return staticStamper;
    }

    /// <summary>
    /// Maps the three horizontal alignments to native values; any other enum value throws.
    /// </summary>
    private static PdfWatermark.WatermarkHorizontalAlignment ToNativeObject(HorizontalAlignment horizontalAlignment)
    {
        switch (horizontalAlignment)
        {
            case HorizontalAlignment.Left:
                return PdfWatermark.WatermarkHorizontalAlignment.e_horizontal_left;
            case HorizontalAlignment.Right:
                return PdfWatermark.WatermarkHorizontalAlignment.e_horizontal_right;
            case HorizontalAlignment.Center:
                return PdfWatermark.WatermarkHorizontalAlignment.e_horizontal_center;
            default:
                throw new ArgumentOutOfRangeException("horizontalAlignment", horizontalAlignment, null);
        }
    }

    /// <summary>
    /// Maps the three vertical alignments to native values; any other enum value throws.
    /// </summary>
    private static PdfWatermark.WatermarkVerticalAlignment ToNativeObject(VerticalAlignment verticalAlignment)
    {
        switch (verticalAlignment)
        {
            case VerticalAlignment.Top:
                return PdfWatermark.WatermarkVerticalAlignment.e_vertical_top;
            case VerticalAlignment.Bottom:
                return PdfWatermark.WatermarkVerticalAlignment.e_vertical_bottom;
            case VerticalAlignment.Center:
                return PdfWatermark.WatermarkVerticalAlignment.e_vertical_center;
            default:
                throw new ArgumentOutOfRangeException("verticalAlignment", verticalAlignment, null);
        }
    }

    /// <summary>
    /// Maps the three text alignments to native values; any other enum value throws.
    /// </summary>
    private static PdfWatermark.WatermarkTextAlignment ToNativeObject(TextAlignment textAlignment)
    {            
        switch (textAlignment)
        {
            case TextAlignment.Left:
                return PdfWatermark.WatermarkTextAlignment.e_align_left;
            case TextAlignment.Right:
                return PdfWatermark.WatermarkTextAlignment.e_align_right;
            case TextAlignment.Center:
                return PdfWatermark.WatermarkTextAlignment.e_align_center;
            default:
                throw new ArgumentOutOfRangeException("textAlignment", textAlignment, null);
        }
    }

    /// <summary>
    /// finalPageNumber bounds the enumeration of the range; each enumerated page number is added to
    /// a new PageSet, which the caller disposes.
    /// </summary>
    private static PageSet CreatePageRange(PageRange pageRange, int finalPageNumber)
    {
        var result = new PageSet();
        foreach (var pageNumber in pageRange.Enumerate(finalPageNumber))
            result.AddPage(pageNumber);
        return result;
    }
                          
    /// <summary>
    /// Lossless Flate compression is chosen for PSD, PNG, WebP, BMP, WMF and DIB; every other
    /// format, including TIF, GIF, JP2 and JXR, gets the JPEG filter.
    /// </summary>
    private static PdfArray CreateImageFilter(DocumentFormat format)
    {
        var result = new PdfObjectFactory().CreateArray();
        switch (format)
        {
            case DocumentFormat.Psd:
            case DocumentFormat.Png:
            case DocumentFormat.WebP:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
            case DocumentFormat.Dib:
                result.PushBackName("Flate");
                break;
            default:
                result.PushBackName("JPEG");
                break;
        }
        return result;
    }

    /// <summary>
    /// Decodes the file, applies EXIF orientation so rotated photos display upright, then
    /// re-encodes the bitmap to bytes for the PDF image. The bitmap is released before returning.
    /// </summary>
    private static PdfImage CreateImage(PdfDocument pdfDoc, string filePath, DocumentFormat format)
    {
        PdfImage result;
        using (var bitmap = new Bitmap(filePath))
        {
            ImageTools.ApplyExifOrientation(bitmap);
            result = PdfImage.Create((PdfObject)pdfDoc,
                ImageTools.ToByteArray(bitmap, null), CreateImageFilter(format));
        }
        return result;
    }

    /// <summary>
    /// Stream form of the file-path overload, with the same orientation and re-encoding steps.
    /// </summary>
    private static PdfImage CreateImage(PdfDocument pdfDoc, Stream stream, DocumentFormat format)
    {
        PdfImage result;
        using (var bitmap = new Bitmap(stream))
        {
            ImageTools.ApplyExifOrientation(bitmap);
            result = PdfImage.Create((PdfObject)pdfDoc,
                ImageTools.ToByteArray(bitmap, null), CreateImageFilter(format));
        }
        return result;
    }

    /// <summary>
    /// Takes ownership of the bitmap and disposes it after creating the image; no EXIF orientation
    /// is applied here.
    /// </summary>
    private static PdfImage CreateImage(PdfDocument pdfDoc, Bitmap bitmap,
        DocumentFormat format)
    {            
        using (bitmap)
            return PdfImage.Create((PdfObject)pdfDoc,
                ImageTools.ToByteArray(bitmap, null), CreateImageFilter(format));
    }

    /// <summary>
    /// Passes the file to PdfImage.Create without decoding it through Bitmap.
    /// </summary>
    private static PdfImage CreateNativeImage(PdfDocument pdfDoc, string filePath, DocumentFormat format)
    {
        return PdfImage.Create((PdfObject)pdfDoc, filePath, CreateImageFilter(format));
    }

    /// <summary>
    /// Passes the stream to PdfImage.Create without decoding it through Bitmap.
    /// </summary>
    private static PdfImage CreateNativeImage(PdfDocument pdfDoc, Stream stream, DocumentFormat format)
    {
        return PdfImage.Create((PdfObject)pdfDoc, stream, CreateImageFilter(format));
    }

    /// <summary>
    /// Applies EXIF orientation to the caller's bitmap in place and does not dispose it, so the
    /// caller keeps ownership.
    /// </summary>
    private static PdfImage CreateNativeImage(PdfDocument pdfDoc, Bitmap bitmap, DocumentFormat format)
    {
        ImageTools.ApplyExifOrientation(bitmap);
        return PdfImage.Create((PdfObject)pdfDoc,
            ImageTools.ToByteArray(bitmap, null), CreateImageFilter(format));
    }
    
    #endregion
    /// <summary>
    /// Runs Initialize once before the first use of the type; a failure is written to the trace log
    /// and rethrown, which makes the type unusable for the rest of the process.
    /// </summary>
    static PortableEngine()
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
        // The native temporary and cache paths are set before NativeEngine.Initialize runs, and
        // the event subscription keeps them in step whenever the configured folder is later
        // replaced.
        var configuration = GleamTechConfiguration.Current;

        SetTemporaryFolder(configuration.TemporaryFolder);
        configuration.TemporaryFolderChanged += SetTemporaryFolder;

        // Native initialization runs inside the folder's Access scope.
        using (configuration.TemporaryFolder.Access())
            NativeEngine.Initialize();
    }

    /// <summary>
    /// Points both the native temporary path and the persistent cache path at the same folder.
    /// </summary>
    private static void SetTemporaryFolder(TemporaryFolder newTemporaryFolder)
    {
        try
        {
            using (newTemporaryFolder.Access())
            {
                NativeEngine.SetTempPath(newTemporaryFolder.Path);
                NativeEngine.SetPersistentCachePath(newTemporaryFolder.Path);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("PortableEngine TemporaryPath Warning: " + ex);
        }
    }
}
