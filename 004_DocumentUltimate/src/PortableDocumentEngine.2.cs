/*
 * Converts documents by way of one in-memory PdfDocument: Load builds it from a PDF, an XPS-family
 * file, an EMF or raster images, and Save2 writes it out as PDF, XPS, XPZ, EPUB, HTML, text, TIFF
 * or per-page SVG, EMF and raster images. Load must run before Save2, because Save2 stores its
 * output context into the ConversionContext that Load created. Converters that accept only file
 * paths are given a temporary file, which is then copied to or from the caller's stream. Images
 * become pages through the CreateFromImage helpers and AddImageAsPages, and watermarks are stamped
 * onto the document just before a PDF save. The static constructor starts the native engine once
 * and keeps its temporary paths in step with the configured temporary folder.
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

[Engine(DocumentEngine.Portable)]
internal class PortableDocumentEngine : ConversionEngine
{
    /// <summary>
    /// The document being converted; null until Load runs, after Dispose, and after a PDF save has
    /// replaced the source file it was read from.
    /// </summary>
    private PdfDocument _portableDocument;
    /// <summary>
    /// Created by Load and reused by Save2, so input and output details travel together into the
    /// inherited Save3 and SavePages helpers.
    /// </summary>
    private ConversionContext _conversionContext;

    /// <summary>
    /// Formats this engine can open; each one has a matching branch in Load.
    /// </summary>
    public override bool CanLoad(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Xpz:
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
    /// Formats Save2 can write; Txt, Svg and the image outputs are further limited by CanConvert to
    /// PDF and XPS-family inputs.
    /// </summary>
    public override bool CanSave(DocumentFormat format)
    {
        switch (format)
        {
            case DocumentFormat.Pdf:
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Xpz:
            case DocumentFormat.Txt:
            case DocumentFormat.Svg:
            case DocumentFormat.Emf:
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Bmp:
            case DocumentFormat.Epub:
            case DocumentFormat.Web:
            case DocumentFormat.Tif:
                return true;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// For example, Pdf to Png returns true here but Jpg to Png returns false; any save format
    /// outside the first group falls through to the inherited rule.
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
    
    /// <summary>
    /// Each branch gives the inherited Load one handler for a file path and one for a stream, and
    /// each handler fills _portableDocument.
    /// </summary>
    public override void Load(InputContext inputContext)
    {
        var conversionContext = _conversionContext = new ConversionContext
        {
            InputContext = inputContext
        };
        
        switch (inputContext.Format)
        {
            case DocumentFormat.Pdf:
                // A PDF is opened directly, either from its path or from the stream.
                Load(conversionContext, path => _portableDocument = new PdfDocument(path), stream => _portableDocument = new PdfDocument(stream));
                // The password is checked only when one was given; a rejected password stops the
                // load with an exception instead of returning a locked document.
                if (inputContext.Options.Password != null && !_portableDocument.InitStdSecurityHandler(inputContext.Options.Password))
                    throw new Exception("The specified password is not valid for the pdf file.");
                break;
            case DocumentFormat.Xps:
            case DocumentFormat.Oxps:
            case DocumentFormat.Xpz:
                _portableDocument = new PdfDocument();
                // XPS conversion from memory needs a byte array with its length, so the stream is
                // read in full before conversion.
                Load(conversionContext, path => PdfConverter.FromXps(_portableDocument, path), stream =>
                {
                    var bytes = stream.ToBytes();
                    PdfConverter.FromXps(_portableDocument, bytes, bytes.Length);
                });
                break;
            case DocumentFormat.Pptx:
                _portableDocument = new PdfDocument();
                // This converter takes only a file path, so stream input is first copied into a
                // temporary file.
                Load(conversionContext, path => PdfConverter.WordToPDF(_portableDocument, path, null), stream =>
                {
                    using (var tf = CreateTemporaryFile(inputContext.Format))
                    {
                        // The inner using closes the write stream before the converter opens the
                        // same file.
                        using (var tfStream = tf.FileInfo.OpenWrite())
                            stream.CopyTo(tfStream);

                        PdfConverter.WordToPDF(_portableDocument, tf.FileInfo.FullName, null);
                    }
                });
                break;
            case DocumentFormat.Emf:
                _portableDocument = new PdfDocument();
                // EMF input is handled the same way: streams are spooled to a temporary file
                // because the converter reads from a path.
                Load(conversionContext, path => PdfConverter.FromEmf(_portableDocument, path), stream =>
                {
                    using (var tf = CreateTemporaryFile(inputContext.Format))
                    {
                        using (var tfStream = tf.FileInfo.OpenWrite())
                            stream.CopyTo(tfStream);

                        PdfConverter.FromEmf(_portableDocument, tf.FileInfo.FullName);
                    }
                });
                break;
            case DocumentFormat.Tif:
                _portableDocument = new PdfDocument();
                // Every TIFF frame becomes its own page. Select is lazy, so the frames are only
                // read while AddImageAsPages walks them, which happens inside this using while
                // inputBitmap is still open.
                Load(conversionContext, path =>
                {
                    using (var inputBitmap = new Bitmap(path))
                    {
                        AddImageAsPages(_portableDocument, ImageHelper.EnumerateFrames(inputBitmap).Select(bitmap => CreateFromImageWithOriginalData(_portableDocument, bitmap, inputContext.Format)));
                    }
                }, stream =>
                {
                    using (var inputBitmap = new Bitmap(stream))
                    {
                        AddImageAsPages(_portableDocument, ImageHelper.EnumerateFrames(inputBitmap).Select(bitmap => CreateFromImageWithOriginalData(_portableDocument, bitmap, inputContext.Format)));
                    }
                });
                break;
            case DocumentFormat.Jpg:
            case DocumentFormat.Png:
            case DocumentFormat.Gif:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
            case DocumentFormat.Dib:
                _portableDocument = new PdfDocument();
                // Ordinary raster formats are decoded through a Bitmap, EXIF-rotated and
                // re-encoded, giving one page per file.
                Load(conversionContext, path => AddImageAsPages(_portableDocument, new[] { CreateFromImage(_portableDocument, path, inputContext.Format) }),
                    stream => AddImageAsPages(_portableDocument, new[] { CreateFromImage(_portableDocument, stream, inputContext.Format) }));
                break;
            case DocumentFormat.Jp2:
            case DocumentFormat.Jxr:
                _portableDocument = new PdfDocument();
                // JPEG 2000 and JPEG XR data goes straight to PdfImage.Create from the path or
                // stream without being decoded by a Bitmap first.
                Load(conversionContext, path => AddImageAsPages(_portableDocument, new[] { CreateFromImageWithOriginalData(_portableDocument, path, inputContext.Format) }),
                    stream => AddImageAsPages(_portableDocument, new[] { CreateFromImageWithOriginalData(_portableDocument, stream, inputContext.Format) }));
                break;
        }
    }

    /// <summary>
    /// Writes the loaded document in the requested format and returns the result of Save3 or
    /// SavePages. The formats not handled here return the output file name without writing
    /// anything.
    /// </summary>
    public override string[] Save2(OutputContext outputContext)
    {
        _conversionContext.OutputContext = outputContext;
        var conversionContext = _conversionContext;

        switch (outputContext.Format)
        {
            case DocumentFormat.Pdf:
                // The as-cast leaves this null for other option types; CreateSaveFlags then adds
                // no flags and leaves security as loaded.
                var pdfOutputOptions = outputContext.Options as PdfOutputOptions;

                // Watermarks change the in-memory document itself, so they are stamped before any
                // bytes are saved.
                if (pdfOutputOptions?.Watermarks != null)
                {
                    foreach (var watermark in pdfOutputOptions.Watermarks)
                    {
                        var textWatermark = watermark as TextWatermark;

                        // Anything that is not a TextWatermark is cast to ImageWatermark; any
                        // other Watermark subtype would make that cast throw.
                        if (textWatermark != null)
                            StampWatermark(_portableDocument, textWatermark);
                        else
                            StampWatermark(_portableDocument, (ImageWatermark)watermark);
                    }
                }
                return Save3(conversionContext, path =>
                {
                    var filePath = _portableDocument.GetFileName();

                    // The document may still be reading from its source file, so it cannot be
                    // written straight over that file. It is saved to a temporary file, disposed
                    // to release the source, and then the temporary file takes the source file's
                    // place.
                    if (filePath.Equals(path, StringComparison.OrdinalIgnoreCase))
                    {
                        using (var tf = CreateTemporaryFile(outputContext.Format))
                        {
                            using (var tfStream = tf.FileInfo.Create())
                                _portableDocument.Save(tfStream, CreateSaveFlags(_portableDocument, pdfOutputOptions));

                            _portableDocument.Dispose();
                            // Cleared so Dispose does not release the document a second time.
                            _portableDocument = null;

                            File.Delete(filePath);
                            File.Move(tf.FileInfo.FullName, filePath);
                        }
                    }
                    else
                    {
                        // FileMode.Create truncates any existing file at the target path.
                        using (var outputStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                            _portableDocument.Save(outputStream, CreateSaveFlags(_portableDocument, pdfOutputOptions));
                    }
                }, stream =>
                {
                    // CreateSaveFlags runs at save time because it also applies or removes the
                    // document's password protection.
                    _portableDocument.Save(stream, CreateSaveFlags(_portableDocument, pdfOutputOptions));
                });
            case DocumentFormat.Xps:
                // The XPS converter writes only to paths, so stream output is rendered to a
                // temporary file and then copied into the caller's stream.
                return Save3(conversionContext, path => PdfConverter.ToXps(_portableDocument, path), stream =>
                {
                    using (var tf = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToXps(_portableDocument, tf.FileInfo.FullName);

                        using (var tfStream = tf.FileInfo.OpenRead())
                            tfStream.CopyTo(stream);
                    }
                });
            case DocumentFormat.Oxps:
                // These settings make the XPS writer produce OpenXPS, which is the only difference
                // from the Xps branch.
                var textExtractionOptions = new PdfConverter.XpsSaveSettings();
                textExtractionOptions.SetOpenXps(true);

                return Save3(conversionContext, path => PdfConverter.ToXps(_portableDocument, path, textExtractionOptions), stream =>
                {
                    using (var tf = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToXps(_portableDocument, tf.FileInfo.FullName, textExtractionOptions);

                        using (var tfStream = tf.FileInfo.OpenRead())
                            tfStream.CopyTo(stream);
                    }
                });
            case DocumentFormat.Xpz:
                return Save3(conversionContext,
                    path => PdfConverter.ToXpz(_portableDocument, path, CreateAssembleFlags(outputContext.Options as XpzOutputOptions)),
                    stream =>
                    {
                        using (var tf = CreateTemporaryFile(outputContext.Format))
                        {
                            PdfConverter.ToXpz(_portableDocument, tf.FileInfo.FullName, CreateAssembleFlags(outputContext.Options as XpzOutputOptions));

                            using (var tfStream = tf.FileInfo.OpenRead())
                                tfStream.CopyTo(stream);
                        }
                    });
            case DocumentFormat.Epub:
                // EPUB uses the same path-only pattern: stream output goes through a temporary
                // file.
                return Save3(conversionContext, path => PdfConverter.ToEpub(_portableDocument, path), stream =>
                {
                    using (var tf = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToEpub(_portableDocument, tf.FileInfo.FullName);

                        using (var tfStream = tf.FileInfo.OpenRead())
                            tfStream.CopyTo(stream);
                    }
                });
            case DocumentFormat.Web:
                // HTML output is only ever written to a physical location; requesting a stream
                // always throws.
                var webOutput = Save3(conversionContext, path => PdfConverter.ToHtml(_portableDocument, path), stream =>
                {
                    throw new Exception($"PortableEngine cannot save {outputContext.Format} format to stream. Save to a physical file or try another engine.");
                });

                // The first returned entry gets a trailing slash, so callers see it as a folder
                // path rather than a file path.
                webOutput[0] = (string)new BackSlashPath(webOutput[0]).AppendTrailingSlash();

                return webOutput;
            case DocumentFormat.Txt:
                // Each page's extracted text is written followed by a line break, in page order;
                // the false argument overwrites any existing file.
                return Save3(conversionContext, path =>
                {
                    using (var textExtractor = new TextExtractor())
                    using (var streamWriter = new StreamWriter(path, false))
                    {
                        // The iterator visits every page, and the extractor is restarted on each
                        // page so text from one page does not carry into the next.
                        for (var pageIterator = _portableDocument.GetPageIterator(); pageIterator.HasNext(); pageIterator.Next())
                        {
                            var page = pageIterator.Current();

                            textExtractor.Begin(page);

                            var pageText = textExtractor.GetAsText();

                            streamWriter.WriteLine(pageText);
                        }
                    }
                }, stream =>
                {
                    using (var textExtractor = new TextExtractor())
                    using (var streamWriter = new StreamWriter(stream))
                    {
                        for (var pageIterator = _portableDocument.GetPageIterator(); pageIterator.HasNext(); pageIterator.Next())
                        {
                            var page = pageIterator.Current();

                            textExtractor.Begin(page);

                            var pageText = textExtractor.GetAsText();

                            streamWriter.WriteLine(pageText);
                        }
                    }
                });
            case DocumentFormat.Tif:
                // Falls back to the default resolution of a fresh ImageOutputOptions when no image
                // options were supplied.
                var resolution = outputContext.Options is ImageOutputOptions imageOutputOptions1
                    ? imageOutputOptions1.Resolution
                    : new ImageOutputOptions().Resolution;

                // The whole document goes into one multi-page TIFF at the chosen DPI, unlike the
                // per-page outputs below.
                var tiffSaveFlags = new PdfConverter.TiffSaveSettings();
                tiffSaveFlags.SetDPI(resolution);

                return Save3(conversionContext, path => PdfConverter.ToTiff(_portableDocument, path, tiffSaveFlags), stream =>
                {
                    using (var tf = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToTiff(_portableDocument, tf.FileInfo.FullName, tiffSaveFlags);

                        using (var tfStream = tf.FileInfo.OpenRead())
                            tfStream.CopyTo(stream);
                    }
                });

            case DocumentFormat.Svg:
                // Fonts and images are embedded so each SVG stands alone; thumbnails and the XML
                // wrapper are turned off.
                var svgSaveFlags = new PdfConverter.SvgSaveSettings();
                svgSaveFlags.SetEmbedFonts(true);
                svgSaveFlags.SetEmbedImages(true);
                svgSaveFlags.SetOutputThumbnails(false);
                svgSaveFlags.SetCreateXmlWrapper(false);

                // SavePages produces one output per page across the whole document, because the
                // range "all" is bounded by the page count.
                return SavePages(conversionContext, new PageRange("all"), _portableDocument.GetPageCount(),
                    (pageNumber, path) => PdfConverter.ToSvg(_portableDocument.GetPage(pageNumber), path, svgSaveFlags),
                    (pageNumber, stream) =>
                {
                    using (var tf = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToSvg(_portableDocument.GetPage(pageNumber), tf.FileInfo.FullName, svgSaveFlags);

                        using (var tfStream = tf.FileInfo.OpenRead())
                            tfStream.CopyTo(stream);
                    }
                });
                
            case DocumentFormat.Emf:
                // Each page becomes its own EMF; stream output again goes through a temporary
                // file.
                return SavePages(conversionContext, new PageRange("all"), _portableDocument.GetPageCount(),
                    (pageNumber, path) => PdfConverter.ToEmf(_portableDocument.GetPage(pageNumber), path),
                    (pageNumber, stream) =>
                {
                    using (var tf = CreateTemporaryFile(outputContext.Format))
                    {
                        PdfConverter.ToEmf(_portableDocument.GetPage(pageNumber), tf.FileInfo.FullName);

                        using (var tfStream = tf.FileInfo.OpenRead())
                            tfStream.CopyTo(stream);
                    }
                });
            case DocumentFormat.Jpg:
                // A missing or differently typed options object falls back to default image
                // options.
                var jpgOutputOptions = outputContext.Options is ImageOutputOptions imageOutputOptions2 ? imageOutputOptions2 : new ImageOutputOptions();

                // The renderer is disposed when this case returns, so it depends on SavePages
                // calling both lambdas before it returns.
                using (var pdfToImageConvert = new ImageRenderer())
                {
                    pdfToImageConvert.SetDPI(jpgOutputOptions.Resolution);

                    return SavePages(conversionContext, new PageRange("all"), _portableDocument.GetPageCount(),
                    (pageNumber, path) => pdfToImageConvert.Export(_portableDocument.GetPage(pageNumber), path, "JPEG"),
                    (pageNumber, stream) =>
                    {
                        using (var bitmap = pdfToImageConvert.GetBitmap(_portableDocument.GetPage(pageNumber)))
                            bitmap.Save(stream, ImageFormat.Jpeg);
                    });
                }
            case DocumentFormat.Png:
                {
                    // Same as the Jpg branch, but the renderer writes PNG and the stream output is
                    // saved with the PNG encoder.
                    var pngOutputOptions = outputContext.Options is ImageOutputOptions imageOutputOptions3 ? imageOutputOptions3 : new ImageOutputOptions();

                    using (var pdfToImageConvert = new ImageRenderer())
                    {
                        pdfToImageConvert.SetDPI(pngOutputOptions.Resolution);

                        return SavePages(conversionContext, new PageRange("all"), _portableDocument.GetPageCount(),
                            (pageNumber, path) => pdfToImageConvert.Export(_portableDocument.GetPage(pageNumber), path, "PNG"),
                            (pageNumber, stream) =>
                            {
                                using (var bitmap = pdfToImageConvert.GetBitmap(_portableDocument.GetPage(pageNumber)))
                                    bitmap.Save(stream, ImageFormat.Png);
                            });
                    }
                }
            case DocumentFormat.Bmp:
                {
                    // Same as the Jpg branch, with BMP encoding for both path and stream output.
                    var bmpOutputOptions = outputContext.Options is ImageOutputOptions imageOutputOptions4 ? imageOutputOptions4 : new ImageOutputOptions();

                    using (var pdfToImageConvert = new ImageRenderer())
                    {
                        pdfToImageConvert.SetDPI(bmpOutputOptions.Resolution);

                        return SavePages(conversionContext, new PageRange("all"), _portableDocument.GetPageCount(),
                        (pageNumber, path) => pdfToImageConvert.Export(_portableDocument.GetPage(pageNumber), path, "BMP"),
                        (pageNumber, stream) =>
                        {
                            using (var bitmap = pdfToImageConvert.GetBitmap(_portableDocument.GetPage(pageNumber)))
                                bitmap.Save(stream, ImageFormat.Bmp);
                        });
                    }
                }
            default:
                // Nothing is written for other formats; only the requested file name comes back.
                return new[] { outputContext.File };
        }
    }

    /// <summary>
    /// Safe to call more than once, because the field is cleared after the document is released.
    /// </summary>
    public override void Dispose()
    {
        if (_portableDocument != null)
        {
            _portableDocument.Dispose();
            _portableDocument = null;
        }
    }
    
    
    /// <summary>
    /// Copies everything the filter yields into the stream in 64 KiB chunks, stopping at the first
    /// read that returns zero bytes.
    /// </summary>
    private static void SaveSourceStreamToFilter(ByteSource filter, Stream stream)
    {
        using (var filterToStream = new FilteredStreamReader(filter))
        {
            var buffer = new byte[65536];
            int numBytes;

            while ((numBytes = filterToStream.Read(buffer)) > 0)
            {
                stream.Write(buffer, 0, numBytes);
            }
        }
    }

    /// <summary>
    /// Gives a file in the configured temporary folder with the format's default extension, so
    /// path-based converters can recognise its type.
    /// </summary>
    private static TemporaryFile CreateTemporaryFile(DocumentFormat format)
    {
        return GleamTechConfiguration.Current.TemporaryFolder.GetFile(DocumentFormatInfo.Get(format).DefaultExtension);
    }

    /// <summary>
    /// Besides building the flags, this changes the document's security. Null options return no
    /// flags and leave security as loaded. Options without a password remove all protection, so a
    /// PDF opened with a password is saved unprotected. Options with a password set it as the user
    /// password.
    /// </summary>
    private static PdfCore.PdfSaveFlags CreateSaveFlags(PdfDocument pdfDoc, PdfOutputOptions pdfOutputOptions)
    {
        var saveFlags = (PdfCore.PdfSaveFlags)0;

        if (pdfOutputOptions == null)
            return saveFlags;

        if (pdfOutputOptions.FastWebViewEnabled)
            saveFlags |= PdfCore.PdfSaveFlags.Linearized;

        if (pdfOutputOptions.Password == null)
        {
            pdfDoc.RemoveSecurity();
        }
        else
        {
            // An existing standard security handler is reused; if none exists, or the document
            // uses a different kind, a new standard handler is installed first.
            var standardSecurityHandler = pdfDoc.GetSecurityHandler() as PdfStandardSecurityHandler;

            if (standardSecurityHandler == null)
            {
                standardSecurityHandler = new PdfStandardSecurityHandler();
                pdfDoc.SetSecurityHandler(standardSecurityHandler);
            }

            standardSecurityHandler.ChangeUserPassword(pdfOutputOptions.Password);
        }

        return saveFlags;
    }
    
    /// <summary>
    /// Appends one page per image, with the page sized to the image so it fills the page exactly.
    /// For an 800×600 image, the crop and media boxes are (0, 0, 800, 600) and the matrix (800, 0,
    /// 0, 600, 0, 0) stretches the unit image square to that size.
    /// </summary>
    private static void AddImageAsPages(PdfDocument pdfDoc, IEnumerable<PdfImage> images)
    {
        using (var builder = new ImageContentBuilder())
        using (var writer = new PdfPageWriter())
        {
            foreach (var imageElement in images)
            {
                // Each image is disposed once its page has been built, so the images passed in are
                // owned and released here.
                using (imageElement)
                {
                    var page = pdfDoc.PageCreate();

                    writer.Begin(page);
                    // The builder is reset for every page so no element from the previous page is
                    // carried over.
                    builder.Reset();

                    var pageRect = new PdfRectangle(0, 0, imageElement.GetImageWidth(), imageElement.GetImageHeight());
                    page.SetCropBox(pageRect);
                    page.SetMediaBox(pageRect);

                    var imageAsElement = builder.CreateImage(imageElement,
                        new PdfMatrix(imageElement.GetImageWidth(), 0, 0, imageElement.GetImageHeight(), 0, 0));

                    writer.WritePlacedElement(imageAsElement);

                    writer.End();
                    // The page is added to the document only after the writer has finished its
                    // content.
                    pdfDoc.PagePushBack(page);
                }
            }
        }
    }

    /// <summary>
    /// Writes the bitmaps as a PDF with one page each. The output is either a Stream or a file path
    /// string; any other object makes the string cast throw.
    /// </summary>
    internal static void ConvertBitmaps(IEnumerable<System.Drawing.Bitmap> bitmaps, object output, DocumentFormat inputFormat)
    {
        using (var pdfDoc = new PdfDocument())
        {
            // CreateFromImage disposes each bitmap after turning it into a page image, so the
            // caller's bitmaps do not survive this call.
            AddImageAsPages(pdfDoc, bitmaps.Select(bitmap => CreateFromImage(pdfDoc, bitmap, inputFormat)));
            
            var outputStream = output as Stream;

            if (outputStream != null)
                pdfDoc.Save(outputStream, CreateSaveFlags(pdfDoc, null));
            else
                using (var outputStream_ = new FileStream((string)output, FileMode.Create, FileAccess.ReadWrite))
                    pdfDoc.Save(outputStream_, CreateSaveFlags(pdfDoc, null));
        }
    }

    /// <summary>
    /// Maps XPZ options to save settings; null options give plain default settings.
    /// </summary>
    private static PdfConverter.XpzSaveSettings CreateAssembleFlags(XpzOutputOptions xpzOutputOptions)
    {
        var assembleFlags = new PdfConverter.XpzSaveSettings();

        if (xpzOutputOptions == null)
            return assembleFlags;

        // High quality flattens content at the high threshold instead of rendering pages.
        if (xpzOutputOptions.HighQualityEnabled)
        {
            assembleFlags.SetFlattenContent(PdfConverter.FlattenContentMode.AF_NORMAL);
            assembleFlags.SetFlattenThreshold(PdfConverter.FlattenThreshold.HIGH);
            assembleFlags.SetRenderPages(false);
        }

        if (xpzOutputOptions.Password != null)
            assembleFlags.SetEncryptPassword(xpzOutputOptions.Password);

        return assembleFlags;
    }





    /// <summary>
    /// Does nothing when the text is blank or no page range is set.
    /// </summary>
    private static void StampWatermark(PdfDocument pdfDoc, TextWatermark textWatermark)
    {
        if (string.IsNullOrWhiteSpace(textWatermark.Text))
            return;

        if (textWatermark.PageRange == null)
            return;

        using (var watermarker = CreateWatermarker(textWatermark))
        {
            watermarker.SetTextAlignment(ConvertTextAlignment(textWatermark.TextAlignment));

            if (textWatermark.Font != null)
            {
                // The watermark font is created as a TrueType font on the document; its point size
                // is used only when UseFontSize is set, and then for both size values.
                watermarker.SetFont(PdfFontFactory.CreateTrueTypeFont(pdfDoc, textWatermark.Font, true, true));

                if (textWatermark.UseFontSize)
                    watermarker.SetSize(PdfWatermark.WatermarkSizeUnit.E_FontSize, textWatermark.Font.SizeInPoints, textWatermark.Font.SizeInPoints);
            }

            // System.Drawing channels run from 0 to 255 and the watermark color from 0 to 1, so R
            // = 255 becomes 1.0 and R = 128 becomes about 0.502.
            watermarker.SetFontColor(new PdfColor(textWatermark.FontColor.R / 255d,
                textWatermark.FontColor.G / 255d, textWatermark.FontColor.B / 255d, textWatermark.FontColor.A / 255d));

            // The page set is bounded by the document's current page count, which the range uses
            // when enumerating its pages.
            using (var pageSet = CreatePageSetFromPageRange(textWatermark.PageRange, pdfDoc.GetPageCount()))
            {
                //Convert CRLF and CR to LF
                var text = Regex.Replace(textWatermark.Text, @"\r\n|\r", "\n");
                
                watermarker.StampText(pdfDoc, text, pageSet);
            }
        }
    }

    /// <summary>
    /// Loads the watermark image from the first source that is set, in this order: stream, bitmap,
    /// file path. It returns without stamping when no page range or no source is given.
    /// </summary>
    private static void StampWatermark(PdfDocument pdfDoc, ImageWatermark imageWatermark)
    {
        if (imageWatermark.PageRange == null)
            return;

        PdfImage image;

        try
        {
            if (imageWatermark.ImageStream != null)
            {
                // The caller's stream is disposed as soon as the image has been built from it.
                using (imageWatermark.ImageStream)
                {
                    // Png is passed only to pick the lossless Flate filter, whatever the source's
                    // real format.
                    image = CreateFromImage(pdfDoc, imageWatermark.ImageStream, DocumentFormat.Png);
                }
            }
            else if (imageWatermark.ImageBitmap != null)
            {
                // This CreateFromImage overload disposes the bitmap it is given, so the
                // watermark's bitmap is released here.
                image = CreateFromImage(pdfDoc, imageWatermark.ImageBitmap, DocumentFormat.Png);
            }
            else if (!string.IsNullOrWhiteSpace(imageWatermark.ImageFile))
            {
                image = CreateFromImage(pdfDoc, imageWatermark.ImageFile, DocumentFormat.Png);
            }
            else
            {
                return;
            }
        }
        catch (Exception ex)
        {
            // Any load failure is wrapped with a clear message, and the original error is kept as
            // the inner exception.
            throw new Exception("Could not load image file for the watermark.", ex);
        }

        using (image)
        using (var watermarker = CreateWatermarker(imageWatermark))
        using (var pageSet = CreatePageSetFromPageRange(imageWatermark.PageRange, pdfDoc.GetPageCount()))
            watermarker.StampImage(pdfDoc, image, pageSet);
    }

    /// <summary>
    /// Builds the watermark settings shared by text and image watermarks. With SizeIsPercentage,
    /// Width 50 becomes a ratio of 0.5; otherwise Width and Height are passed as fixed sizes.
    /// </summary>
    private static PdfWatermark CreateWatermarker(Watermark watermark)
    {
        var watermarker = watermark.SizeIsPercentage
            ? new PdfWatermark(PdfWatermark.WatermarkSizeUnit.E_HorizontalAndVerticalRatios, watermark.Width / 100d, watermark.Height / 100d)
            : new PdfWatermark(PdfWatermark.WatermarkSizeUnit.E_FixedSize, watermark.Width, watermark.Height); 
        
        watermarker.SetAlignment(ConvertHAlign(watermark.HorizontalAlignment), ConvertVAlign(watermark.VerticalAlignment));
        
        // Distances follow the same rule: percentages are divided by 100 and marked as relative,
        // and other values are passed as absolute.
        if (watermark.DistanceIsPercentage)
            watermarker.SetPosition(watermark.HorizontalDistance / 100d, watermark.VerticalDistance / 100d, true);
        else
            watermarker.SetPosition(watermark.HorizontalDistance, watermark.VerticalDistance, false);

        watermarker.SetRotation(watermark.Rotation);
        // Opacity runs from 0 to 100 in the options and from 0 to 1 here, so 40 becomes 0.4.
        watermarker.SetOpacity(watermark.Opacity / 100d);
        watermarker.SetAsBackground(watermark.InBackground);
        watermarker.SetAsAnnotation(watermark.AnnotationMode);
        watermarker.ShowsOnPrint(watermark.PrintVisible);
        watermarker.ShowsOnScreen(watermark.ScreenVisible);

        return watermarker;
    }

    /// <summary>
    /// Any value other than the three listed throws ArgumentOutOfRangeException.
    /// </summary>
    private static PdfWatermark.HorizontalPlacement ConvertHAlign(HorizontalAlignment horizontalAlignment)
    {
        switch (horizontalAlignment)
        {
            case HorizontalAlignment.Left: return PdfWatermark.HorizontalPlacement.E_horizontal_left;
            case HorizontalAlignment.Right: return PdfWatermark.HorizontalPlacement.E_horizontal_right;
            case HorizontalAlignment.Center: return PdfWatermark.HorizontalPlacement.E_horizontal_center;
            default: throw new ArgumentOutOfRangeException(nameof(horizontalAlignment), horizontalAlignment, null);
        }
    }
    
    /// <summary>
    /// Any value other than the three listed throws ArgumentOutOfRangeException.
    /// </summary>
    private static PdfWatermark.VerticalPlacement ConvertVAlign(VerticalAlignment verticalAlignment)
    {
        switch (verticalAlignment)
        {
            case VerticalAlignment.Top: return PdfWatermark.VerticalPlacement.E_vertical_top;
            case VerticalAlignment.Bottom: return PdfWatermark.VerticalPlacement.E_vertical_bottom;
            case VerticalAlignment.Center: return PdfWatermark.VerticalPlacement.E_vertical_center;
            default: throw new ArgumentOutOfRangeException(nameof(verticalAlignment), verticalAlignment, null);
        }
    }

    /// <summary>
    /// Any value other than the three listed throws ArgumentOutOfRangeException.
    /// </summary>
    private static PdfWatermark.WatermarkTextAlignment ConvertTextAlignment(TextAlignment textAlignment)
    {
        switch (textAlignment)
        {
            case TextAlignment.Left: return PdfWatermark.WatermarkTextAlignment.E_align_left;
            case TextAlignment.Right: return PdfWatermark.WatermarkTextAlignment.E_align_right;
            case TextAlignment.Center: return PdfWatermark.WatermarkTextAlignment.E_align_center;
            default: throw new ArgumentOutOfRangeException(nameof(textAlignment), textAlignment, null);
        }
    }
    
    /// <summary>
    /// Adds every page number the range yields when bounded by finalPageNumber.
    /// </summary>
    private static PdfPageSet CreatePageSetFromPageRange(PageRange pageRange, int finalPageNumber)
    {
        var pageSet = new PdfPageSet();

        foreach (var pageNumber in pageRange.Enumerate(finalPageNumber))
            pageSet.AddPage(pageNumber);

        return pageSet;
    }
    
    
    
    
    
    
    
    
    /// <summary>
    /// Chooses the image compression: Psd, Png, WebP, Bmp, Wmf and Dib get lossless Flate, and
    /// every other format, including Jpg, Gif, Tif, Jp2 and Jxr, gets JPEG.
    /// </summary>
    private static PdfArray CreateFilterArray(DocumentFormat format)
    {
        var array = new PdfObjectFactory().CreateArray();

        switch (format)
        {
            case DocumentFormat.Psd:
            case DocumentFormat.Png:
            case DocumentFormat.WebP:
            case DocumentFormat.Bmp:
            case DocumentFormat.Wmf:
            case DocumentFormat.Dib:
                array.PushBackName("Flate");
                break;
            default:
                array.PushBackName("JPEG");
                break;
        }

        return array;
    }
    
    /// <summary>
    /// Decodes the file, turns it upright by its EXIF orientation, then builds the PDF image; the
    /// decoded bitmap is released afterwards.
    /// </summary>
    private static PdfImage CreateFromImage(PdfDocument pdfDoc, string filePath, DocumentFormat format)
    {
        using (var inputBitmap = new Bitmap(filePath))
        {
            ImageHelper.ApplyExifRotation(inputBitmap);

            return PdfImage.Create(pdfDoc, inputBitmap, CreateFilterArray(format));
        }
    }
    
    /// <summary>
    /// Same as the path overload, but decodes from the stream.
    /// </summary>
    private static PdfImage CreateFromImage(PdfDocument pdfDoc, Stream stream, DocumentFormat format)
    {
        using (var inputBitmap = new Bitmap(stream))
        {
            ImageHelper.ApplyExifRotation(inputBitmap);

            return PdfImage.Create(pdfDoc, inputBitmap, CreateFilterArray(format));
        }
    }

    /// <summary>
    /// Takes ownership of the bitmap and disposes it after the image is built; no EXIF rotation is
    /// applied here.
    /// </summary>
    private static PdfImage CreateFromImage(PdfDocument pdfDoc, Bitmap bitmap, DocumentFormat format)
    {
        using (bitmap)
        {
            return PdfImage.Create(pdfDoc, bitmap, CreateFilterArray(format));
        }
    }

    /// <summary>
    /// Hands the file path to PdfImage.Create without decoding it through a Bitmap and without EXIF
    /// rotation.
    /// </summary>
    private static PdfImage CreateFromImageWithOriginalData(PdfDocument pdfDoc, string filePath, DocumentFormat format)
    {
        return PdfImage.Create(pdfDoc, filePath, CreateFilterArray(format));
    }
    
    /// <summary>
    /// Hands the stream to PdfImage.Create without decoding it through a Bitmap and without EXIF
    /// rotation.
    /// </summary>
    private static PdfImage CreateFromImageWithOriginalData(PdfDocument pdfDoc, Stream stream, DocumentFormat format)
    {
        return PdfImage.Create(pdfDoc, stream, CreateFilterArray(format));
    }

    /// <summary>
    /// Rotates the bitmap in place by its EXIF orientation but does not dispose it, so the caller
    /// still owns it.
    /// </summary>
    private static PdfImage CreateFromImageWithOriginalData(PdfDocument pdfDoc, Bitmap bitmap, DocumentFormat format)
    {
        ImageHelper.ApplyExifRotation(bitmap);

        return PdfImage.Create(pdfDoc, bitmap, CreateFilterArray(format));
    }
    
    
    


    /// <summary>
    /// Runs once, before the engine is first used. A failure is traced and then rethrown, which
    /// marks the type as failed to initialise, so later uses throw TypeInitializationException.
    /// </summary>
    static PortableDocumentEngine()
    {
        try
        {
            InitializeEngine();
        }
        catch (Exception ex)
        {
            Trace.TraceError("PortableEngine Initialize Error: " + ex);
            throw;
        }
    }

    /// <summary>
    /// Because this method is never inlined, the types it uses are loaded only when it is called,
    /// so a load failure happens inside the static constructor's try block and gets traced.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void InitializeEngine()
    {
        var gleamTechConfiguration = GleamTechConfiguration.Current;

        // The native engine gets its temporary path before Initialize runs, and the subscription
        // keeps that path current whenever the configured folder changes later.
        SetTemporaryPath(gleamTechConfiguration.TemporaryFolder);

        gleamTechConfiguration.TemporaryFolderChanged += SetTemporaryPath;

        // Initialize runs while folder access is held, in the same way SetTemporaryPath uses the
        // folder.
        using (gleamTechConfiguration.TemporaryFolder.Access())
        {
            PdfNativeEngine.Initialize();
        }
    }

    /// <summary>
    /// Points both the native engine's temporary path and its persistent cache at the same folder.
    /// Failures are only traced as warnings, so neither initialisation nor the change event is
    /// stopped by them.
    /// </summary>
    private static void SetTemporaryPath(TemporaryFolder newTemporaryFolder)
    {
        try
        {
            using (newTemporaryFolder.Access())
            {
                PdfNativeEngine.SetTempPath(newTemporaryFolder.Path);
                PdfNativeEngine.SetPersistentCachePath(newTemporaryFolder.Path);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("PortableEngine TemporaryPath Warning: " + ex);
        }
    }
}
