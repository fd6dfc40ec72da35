/*
 * Converts word-processing documents from one format to another. LoadInput opens the input, from a
 * path or a stream, into one document object and records the input side in a shared conversion
 * context. SaveOutput then adds the output side to that context and writes the document out. The
 * private helpers turn the requested formats and options into the document library's format codes
 * and save options. Saving branches by output format: TIFF pages go into one multi-page file,
 * other image pages are saved one file per page, SVG pages are rendered all at once, and every
 * other format uses the document's own file or stream save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GleamTech.DocumentUltimate;

[DocumentEngineAttribute(DocumentEngine.WordProcessing)]
internal class WordProcessingConverter : ConverterBase
{
  /// <summary>
  /// Set by LoadInput and used by SaveOutput; Dispose sets it back to null.
  /// </summary>
  private WordDocument _document;
  /// <summary>
  /// Created in LoadInput and filled with the output details in SaveOutput, so SaveOutput needs
  /// LoadInput to have run first.
  /// </summary>
  private ConversionContext _context;

  /// <summary>
  /// Each format accepted here has its own case in ToWordProcessingFormat.
  /// </summary>
  public override bool SupportsInputFormat(DocumentFormat format)
  {
    switch (format)
    {
      case DocumentFormat.Docx:
      case DocumentFormat.Docm:
      case DocumentFormat.Dotx:
      case DocumentFormat.Dotm:
      case DocumentFormat.Doc:
      case DocumentFormat.Dot:
      case DocumentFormat.Rtf:
      case DocumentFormat.Odt:
      case DocumentFormat.Ott:
      case DocumentFormat.Html:
      case DocumentFormat.Txt:
        return true;
      default:
        return false;
    }
  }

  /// <summary>
  /// Adds PDF, XPS, EPUB and image formats to the word-processing formats; SaveOutput gives the
  /// image formats their own branches.
  /// </summary>
  public override bool SupportsOutputFormat(DocumentFormat format)
  {
    switch (format)
    {
      case DocumentFormat.Pdf:
      case DocumentFormat.Xps:
      case DocumentFormat.Docx:
      case DocumentFormat.Docm:
      case DocumentFormat.Dotx:
      case DocumentFormat.Dotm:
      case DocumentFormat.Doc:
      case DocumentFormat.Dot:
      case DocumentFormat.Rtf:
      case DocumentFormat.Odt:
      case DocumentFormat.Ott:
      case DocumentFormat.Epub:
      case DocumentFormat.Html:
      case DocumentFormat.Txt:
      case DocumentFormat.Tif:
      case DocumentFormat.Svg:
      case DocumentFormat.Jpg:
      case DocumentFormat.Png:
      case DocumentFormat.Gif:
      case DocumentFormat.Bmp:
        return true;
      default:
        return false;
    }
  }

  public override void LoadInput(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
  {
    _context = new ConversionContext
    {
      InputFile = inputFile,
      InputOptions = inputOptions,
      InputHandler = inputHandler
    };

    // The base LoadInput decides whether to pass a file path or a stream. Either callback opens
    // the document with the mapped input format and a password that is never null.
    LoadInput(_context, p => _document = new WordDocument(p, ToWordProcessingFormat(inputOptions), ToPassword(inputOptions)),
                   s => _document = new WordDocument(s, ToWordProcessingFormat(inputOptions), ToPassword(inputOptions)));

    //WordProcessingInputOptions details
    var wordProcessingInputOptions = inputOptions as WordProcessingInputOptions;
    if (wordProcessingInputOptions != null)
    {
      // Only fields of type Filename are changed: their text is replaced with the given name and
      // each is locked. With no name given, all fields stay as loaded.
      if (wordProcessingInputOptions.FieldFileName != null)
      {
        //file name fields are set to the specified file name and locked
        for (int i = 0; i < _document.Fields.Count; i++)
        {
          var f = _document.Fields[i];
          if (f.Type == FieldType.Filename)
          {
            f.FieldText = wordProcessingInputOptions.FieldFileName;
            f.IsLocked = true;
          }
        }
      }
    }
  }
  
  public override string[] SaveOutput(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
  {
    _context.OutputFile = outputFile;
    _context.OutputOptions = outputOptions;
    _context.OutputHandler = outputHandler;

    // Non-null only for PDF output, so the save branches below use it for PDF and fall back to a
    // bare format code for other formats.
    var gemBoxSaveOptions = ToGemBoxSaveOptions(outputOptions);

    var wordProcessingInputOptions = _context.InputOptions as WordProcessingInputOptions;

    // Field updating is set only when the input options were word-processing specific; otherwise
    // the document keeps its loaded setting.
    if (wordProcessingInputOptions != null)
    {
      _document.IsUpdateFields = wordProcessingInputOptions.UpdateFields;
    }

    // The image branches read Resolution from here; options that are not image options get default
    // image options instead of null.
    var imageOutputOptions = outputOptions as ImageOutputOptions ?? new ImageOutputOptions();

    switch (outputOptions.Format)
    {
      case DocumentFormat.Tif:
        // Pages are rendered lazily, one at a time. Each rendered page is disposed right after its
        // resized copy is made, and all copies are written into one LZW-compressed multi-page
        // TIFF.
        return SaveOutput(_context, p => BitmapReader.SaveTiff(
            GetDocumentImages(_document).Select(f => { using (f) { return BitmapReader.Resize(f, (float)imageOutputOptions.Resolution); } }),
            p, true, EncoderValue.CompressionLZW),
            s => BitmapReader.SaveTiff(
            GetDocumentImages(_document).Select(f => { using (f) { return BitmapReader.Resize(f, (float)imageOutputOptions.Resolution); } }),
            s, true, EncoderValue.CompressionLZW));

      case DocumentFormat.Svg:
        // Every page is rendered to an SVG byte array up front, one entry per page, before any
        // output is written.
        var svgBytes = _document.SaveToSVG().ToList();
        return SavePages(_context, new PageRange("all"), _document.PageCount, (page, path) =>
        {
          // SavePages numbers pages from 1 while the list starts at 0, so page 1 reads svgBytes[0]
          // and page 3 reads svgBytes[2].
          var index = page - 1;
          var bytes = svgBytes[index];
          File.WriteAllBytes(path, bytes);
        }, (page, stream) =>
        {
          var index = page - 1;

          var bytes = svgBytes[index];
          stream.Write(bytes, 0, bytes.Length);
        });

      case DocumentFormat.Jpg:
      case DocumentFormat.Png:
      case DocumentFormat.Gif:
      case DocumentFormat.Bmp:
        // Each page becomes its own image: rendered, resized to the requested resolution, then
        // saved in the matching image format. Both the rendered and the resized bitmap are
        // disposed after each page.
        return SavePages(_context, new PageRange("all"), _document.PageCount, (page, path) =>
        {
          var pageIndex = page - 1;

          using (var image = _document.SaveToImages(pageIndex, PageImageFormat.ImageWithoutAspectRatio))
          {
            using (var resized = BitmapReader.Resize(image, (float)imageOutputOptions.Resolution))
            {
              resized.Save(path, BitmapReader.ToImageFormat(outputOptions.Format));
            }
          }
        }, (page, stream) =>
        {
          var pageIndex = page - 1;

          using (var image = _document.SaveToImages(pageIndex, PageImageFormat.ImageWithoutAspectRatio))
          {
            using (var resized = BitmapReader.Resize(image, (float)imageOutputOptions.Resolution))
            {
              resized.Save(stream, BitmapReader.ToImageFormat(outputOptions.Format));
            }
          }
        });

      case DocumentFormat.Html:
        // Same save path as the default branch, but the stylesheet goes to an external file and
        // images are embedded in the HTML.
        _document.HtmlExportOptions.CssStyleSheetType = CssStyleSheetType.External;
        _document.HtmlExportOptions.ImageEmbedded = true;
        return SaveOutput(_context, p =>
            {
              if (gemBoxSaveOptions != null)
                _document.SaveToFile(p, gemBoxSaveOptions);
              else
                _document.SaveToFile(p, ToGemBoxOutputFormat(outputOptions));
            },
            s =>
            {
              if (gemBoxSaveOptions != null)
                _document.SaveToStream(s, gemBoxSaveOptions);
              else
                _document.SaveToStream(s, ToGemBoxOutputFormat(outputOptions));
            });
      default:
        return SaveOutput(_context, p =>
            {
              if (gemBoxSaveOptions != null)
                _document.SaveToFile(p, gemBoxSaveOptions);
              else
                _document.SaveToFile(p, ToGemBoxOutputFormat(outputOptions));
            },
            s =>
            {
              if (gemBoxSaveOptions != null)
                _document.SaveToStream(s, gemBoxSaveOptions);
              else
                _document.SaveToStream(s, ToGemBoxOutputFormat(outputOptions));
            });
    }
  }

  public override void Dispose()
  {
    // The null check and reset make a second Dispose call do nothing.
    if (_document != null)
    {
      _document.Dispose();
      _document = null;
    }
  }

  private static WordFormatCode ToWordProcessingFormat(InputOptions inputOptions)
  {
    switch (inputOptions.Format)
    {
      case DocumentFormat.Docx: return WordFormatCode.Docx;
      case DocumentFormat.Docm: return WordFormatCode.Docm;
      case DocumentFormat.Dotx: return WordFormatCode.Dotx;
      case DocumentFormat.Dotm: return WordFormatCode.Dotm;
      case DocumentFormat.Doc: return WordFormatCode.Doc;
      case DocumentFormat.Dot: return WordFormatCode.Dot;
      case DocumentFormat.Rtf: return WordFormatCode.Rtf;
      case DocumentFormat.Odt:
      // Ott shares the Odt code, so templates and plain documents are opened the same way.
      case DocumentFormat.Ott: return WordFormatCode.Odt;
      case DocumentFormat.Html: return WordFormatCode.Html;
      case DocumentFormat.Txt: return WordFormatCode.Txt;
      // Reached only for formats SupportsInputFormat rejects, since each format it accepts has a
      // case above.
      default: return WordFormatCode.Automatic;
    }
  }

  private static string ToPassword(InputOptions inputOptions)
  {
    // A missing password becomes an empty string.
    return inputOptions.Password ?? string.Empty;
  }

  private static WordFormatCode ToGemBoxOutputFormat(OutputOptions outputOptions)
  {
    // Tif, Jpg, Png, Gif and Bmp fall to Automatic, but SaveOutput handles those formats in
    // branches that never call this mapping.
    switch (outputOptions.Format)
    {
      case DocumentFormat.Pdf: return WordFormatCode.Pdf;
      case DocumentFormat.Xps: return WordFormatCode.Xps;
      case DocumentFormat.Docx: return WordFormatCode.Docx;
      case DocumentFormat.Docm: return WordFormatCode.Docm;
      case DocumentFormat.Dotx: return WordFormatCode.Dotx;
      case DocumentFormat.Dotm: return WordFormatCode.Dotm;
      case DocumentFormat.Doc: return WordFormatCode.Doc;
      case DocumentFormat.Dot: return WordFormatCode.Dot;
      case DocumentFormat.Rtf: return WordFormatCode.Rtf;
      case DocumentFormat.Odt:
      // Ott output is written with the Odt code, the same as Odt.
      case DocumentFormat.Ott: return WordFormatCode.Odt;
      case DocumentFormat.Epub: return WordFormatCode.Epub;
      case DocumentFormat.Html: return WordFormatCode.Html;
      case DocumentFormat.Txt: return WordFormatCode.Txt;
      case DocumentFormat.Svg: return WordFormatCode.Svg;
      default: return WordFormatCode.Automatic;
    }
  }

  private static PdfSaveOptions ToGemBoxSaveOptions(OutputOptions outputOptions)
  {
    // Stays null for every format except PDF.
    PdfSaveOptions saveOptions = null;

    switch (outputOptions.Format)
    {
      case DocumentFormat.Pdf:
        saveOptions = new PdfSaveOptions
        {
          CreateWordBookmarks = true, //Enable to use word bookmarks in PDF,
          UsePSCoversion = true
        };

        var pdfOutputOptions = outputOptions as PdfOutputOptions;

        // Encryption is added only when PDF-specific options carry a password. That password is
        // the first argument and an empty string the second. The listed permissions are granted,
        // and 128-bit RC4 is used.
        if (pdfOutputOptions != null && pdfOutputOptions.Password != null)
        {
          saveOptions.PdfSecurity.Encrypt(pdfOutputOptions.Password, string.Empty,
            PdfPermissions.Print |
            PdfPermissions.ModifyContent |
            PdfPermissions.CopyContent |
            PdfPermissions.ModifyAnnotations |
            PdfPermissions.FillForms |
            PdfPermissions.CopyContentForAccessibility |
            PdfPermissions.PrintHighResolution,
            PdfEncryptionLevel.RC4_128);
        }

        break;
    }
    
    return saveOptions;
  }

  /// <summary>
  /// Yields one rendered image per page, with indexes starting at 0, only as the caller enumerates.
  /// The caller owns each image and must dispose it, as the TIFF branch does inside its Select.
  /// </summary>
  private static IEnumerable<Image> GetDocumentImages(WordDocument document)
  {
    for (var i = 0; i < document.PageCount; i++)
    {
      yield return document.SaveToImages(i, PageImageFormat.ImageWithoutAspectRatio);
    }
  }
}
