/*
 * Drives DocumentConverter.Convert over small input files that each test builds in its own
 * temporary folder: plain text written directly, Office-style packages assembled as zip archives
 * of a few XML entries, and a bitmap saved in an image format. The private Convert helper can
 * first assert which engine GetEngine picks for the input's format and the target. It then
 * converts and returns the path of the first output file, which lands in the same folder. Results
 * are read back with PdfPig for text, embedded files and images, or with System.Drawing for
 * pixels. The class joins TrialCollection because its trial test rewrites a machine-wide file.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using GleamTech.DocumentUltimate;
using GleamTech.FileProviders;
using Xunit;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;

namespace Tests.DocumentUltimate
{
    /// <summary>
    /// Conversions through DocumentConverter.Convert, one per engine, from small files made here.
    /// </summary>
    [Collection(nameof(TrialCollection))]
    public class ConverterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder
        /// and never sees another test's inputs or outputs; Dispose deletes the folder recursively.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "du-tests", Guid.NewGuid().ToString("N"));

        public ConverterTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void Txt_ToPdf_ByWordProcessing()
        {
            // The two lines are separated by CRLF; only the first line is asserted, so it doesn't
            // matter how the line break comes out in the extracted text.
            var pdf = Convert(Write("notes.txt", "First line of notes\r\nSecond line"), DocumentFormat.Pdf, DocumentEngine.WordProcessing);

            Assert.Contains("First line of notes", PdfText(pdf));
        }

        [Fact]
        public void Docx_ToPdf_ByWordProcessing()
        {
            // The package holds only word/document.xml, with one paragraph containing one run of
            // text.
            var docx = Zip("letter.docx", ("word/document.xml", "<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:body><w:p><w:r><w:t>Dear reader</w:t></w:r></w:p></w:body></w:document>"));

            Assert.Contains("Dear reader", PdfText(Convert(docx, DocumentFormat.Pdf, DocumentEngine.WordProcessing)));
        }

        [Fact]
        public void Xlsx_ToPdf_BySpreadsheet()
        {
            // Cell A1 has t='s', so its value 0 is an index into sharedStrings.xml and resolves to
            // Revenue; B1 has no type and holds the number 1234 directly. Both must appear in the
            // PDF text.
            var xlsx = Zip("book.xlsx",
                ("xl/sharedStrings.xml", "<sst xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main'><si><t>Revenue</t></si></sst>"),
                ("xl/worksheets/sheet1.xml", "<worksheet xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main'><sheetData><row r='1'><c r='A1' t='s'><v>0</v></c><c r='B1'><v>1234</v></c></row></sheetData></worksheet>"));

            var text = PdfText(Convert(xlsx, DocumentFormat.Pdf, DocumentEngine.Spreadsheet));

            Assert.Contains("Revenue", text);
            Assert.Contains("1234", text);
        }

        [Fact]
        public void Ods_ToCsv_BySpreadsheet_KeepsCellParagraphsInTheirRows()
        {
            // Composite format for one row: {0} and {1} become the paragraphs of its two cells,
            // and two rows are built from it below.
            const string row = "<table:table-row><table:table-cell><text:p>{0}</text:p></table:table-cell><table:table-cell><text:p>{1}</text:p></table:table-cell></table:table-row>";
            var ods = Zip("sheet.ods", ("content.xml", "<office:document-content xmlns:office='urn:oasis:names:tc:opendocument:xmlns:office:1.0' xmlns:table='urn:oasis:names:tc:opendocument:xmlns:table:1.0' xmlns:text='urn:oasis:names:tc:opendocument:xmlns:text:1.0'><office:body><office:spreadsheet><table:table>"
                + string.Format(row, "Odsinput", "beaver") + string.Format(row, "12", "34") + "</table:table></office:spreadsheet></office:body></office:document-content>"));

            // The expected CSV joins the cells of a row with commas and the rows with CRLF, with
            // no line break after the last row: row one gives Odsinput,beaver and row two gives
            // 12,34.
            Assert.Equal("Odsinput,beaver\r\n12,34", File.ReadAllText(Convert(ods, DocumentFormat.Csv, DocumentEngine.Spreadsheet)));
        }

        [Fact]
        public void Pptx_ToPng_ByPresentation_OnePagePerSlide()
        {
            const string slide = "<p:sld xmlns:p='http://schemas.openxmlformats.org/presentationml/2006/main' xmlns:a='http://schemas.openxmlformats.org/drawingml/2006/main'><p:cSld><p:spTree><p:sp><p:txBody><a:p><a:r><a:t>{0}</a:t></a:r></a:p></p:txBody></p:sp></p:spTree></p:cSld></p:sld>";
            // Two slide parts built from the same template and differing only in their text, so
            // the output must have two pages.
            var pptx = Zip("deck.pptx", ("ppt/slides/slide1.xml", string.Format(slide, "Agenda")), ("ppt/slides/slide2.xml", string.Format(slide, "Results")));

            // Called directly rather than through the helper because every output name is checked,
            // not only the first.
            var result = DocumentConverter.Convert(pptx, DocumentFormat.Png);

            // Each name is the input file name, a dash, the 1-based slide number and .png, in
            // slide order.
            Assert.Equal(new[] { "deck.pptx-1.png", "deck.pptx-2.png" }, result.OutputFiles);
            // The engine is checked separately here because the helper, which would check it,
            // isn't used.
            Assert.Equal(DocumentEngine.Presentation, DocumentConverter.GetEngine(DocumentFormat.Pptx, DocumentFormat.Png));
            // Only slide 1's image is opened; HasInk shows it isn't blank.
            using (var image = new Bitmap(OutputPath(result)))
                Assert.True(HasInk(image));
        }

        [Fact]
        public void Vsdx_ToSvg_ByDiagram()
        {
            var vsdx = Zip("flow.vsdx", ("visio/pages/page1.xml", "<PageContents xmlns='http://schemas.microsoft.com/office/visio/2012/main'><Shapes><Shape><Text>Start here</Text></Shape></Shapes></PageContents>"));

            var svg = File.ReadAllText(Convert(vsdx, DocumentFormat.Svg, DocumentEngine.Diagram));

            // The text must be the content of an SVG text element, with the closing tag right
            // after it.
            Assert.StartsWith("<svg", svg);
            Assert.Contains(">Start here</text>", svg);
        }

        [Fact]
        public void Mpx_ToPdf_ByProjectManagement()
        {
            var mpx = Write("plan.mpx", "MPX,Microsoft Project for Windows,4.0,ANSI\r\n70,Write the plan\r\n");

            Assert.Contains("Write the plan", PdfText(Convert(mpx, DocumentFormat.Pdf, DocumentEngine.ProjectManagement)));
        }

        [Fact]
        public void Eml_ToPdf_ByEmail_WithHeaderAndBody()
        {
            // A multipart/mixed message with boundary b: a text/plain body part and a text/csv
            // part marked as an attachment named figures.csv; the closing --b-- ends the message.
            var eml = Write("mail.eml", "From: Ann <ann@example.org>\r\nTo: Bob <bob@example.org>\r\nSubject: Quarterly figures\r\nDate: Mon, 1 Jun 2026 10:00:00 +0000\r\n"
                + "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nThe figures are attached.\r\n"
                + "--b\r\nContent-Type: text/csv\r\nContent-Disposition: attachment; filename=figures.csv\r\n\r\nq1,100\r\n--b--\r\n");

            var pdf = Convert(eml, DocumentFormat.Pdf, DocumentEngine.Email);

            // The subject header and the body text must both be in the PDF; each PdfText call
            // opens the file anew.
            Assert.Contains("Quarterly figures", PdfText(pdf));
            Assert.Contains("The figures are attached.", PdfText(pdf));
            // The attachment makes the Portable engine's second pass embed it (a PDF portfolio).
            using (var document = PdfPigDocument.Open(pdf))
            {
                // TryGetEmbeddedFiles must return true, and Single throws unless there is exactly
                // one file, so the one attachment and nothing else is embedded.
                Assert.True(document.Advanced.TryGetEmbeddedFiles(out var files));
                Assert.Equal("figures.csv", files.Single().Name);
            }
        }

        [Fact]
        public void Dxf_ToPng_ByCad_DrawsTheLine()
        {
            // DXF group-code and value line pairs: an ENTITIES section with one LINE on layer 0,
            // running from (0,0) to (100,0).
            var dxf = Write("part.dxf", "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n0\n20\n0\n11\n100\n21\n0\n0\nENDSEC\n0\nEOF\n");

            // A drawn line leaves at least one dark pixel in the PNG.
            using (var image = new Bitmap(Convert(dxf, DocumentFormat.Png, DocumentEngine.Cad)))
                Assert.True(HasInk(image));
        }

        [Fact]
        public void Png_ToPdf_ByPortable_MakesAnImagePage()
        {
            var png = WriteImage("photo.png", System.Drawing.Imaging.ImageFormat.Png);

            // Page 1 must contain exactly one image, the PNG placed on the page.
            using (var pdf = PdfPigDocument.Open(Convert(png, DocumentFormat.Pdf, DocumentEngine.Portable)))
                Assert.Single(pdf.GetPage(1).GetImages());
        }

        [Fact]
        public void Png_ToJpg_ByImaging()
        {
            var png = WriteImage("photo.png", System.Drawing.Imaging.ImageFormat.Png);

            // JPEG encoding is checked through RawFormat's GUID rather than the file extension,
            // and the 40 by 30 size from WriteImage must be kept.
            using (var image = Image.FromFile(Convert(png, DocumentFormat.Jpg, DocumentEngine.Imaging)))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(40, 30), image.Size);
            }
        }

        [Fact]
        public void Pdf_ToPng_ByPortable()
        {
            // No engine is passed, so this step only produces a PDF to use as the real input.
            var pdf = Convert(Write("source.txt", "Rendered text"), DocumentFormat.Pdf);
            // Renamed to source.pdf so the provider below has a .pdf name for the input format.
            File.Move(pdf, Path.Combine(_folder, "source.pdf"));

            using (var image = new Bitmap(Convert(new LocationFileProvider(_folder, "source.pdf"), DocumentFormat.Png, DocumentEngine.Portable)))
                Assert.True(HasInk(image));
        }

        [Fact]
        public void PdfOutput_WithWatermarkAndPassword_GoesThroughThePortableSecondPass()
        {
            // Both a password and a watermark are set on the same options.
            var options = new PdfOutputOptions { Password = "secret", Watermarks = new Watermark[] { new TextWatermark { Text = "CONFIDENTIAL" } } };

            var result = DocumentConverter.Convert(Write("memo.txt", "Memo body"), options);

            var pdf = OutputPath(result);
            // Reading page 1 without the password must throw (any exception type is accepted),
            // which shows the file is encrypted.
            Assert.ThrowsAny<Exception>(() => PdfPigDocument.Open(pdf).GetPage(1));
            using (var document = PdfPigDocument.Open(pdf, new UglyToad.PdfPig.ParsingOptions { Password = "secret" }))
            {
                // With the password, the body and the watermark are both found as text on page 1.
                Assert.Contains("Memo body", document.GetPage(1).Text);
                Assert.Contains("CONFIDENTIAL", document.GetPage(1).Text);
            }
        }

        [Fact]
        public void PossibleFormats_OfKnownAndUnknownFormats()
        {
            // CanConvert takes either a format or a file name. For an unrecognized extension it
            // gives false, and the list of output formats is empty.
            Assert.True(DocumentConverter.CanConvert(DocumentFormat.Docx, DocumentFormat.Pdf));
            Assert.False(DocumentConverter.CanConvert(DocumentFormat.Docx, DocumentFormat.Dwg));
            Assert.False(DocumentConverter.CanConvert("file.unknown", DocumentFormat.Pdf));
            Assert.Contains(DocumentFormat.Png, DocumentConverter.EnumeratePossibleOutputFormats(DocumentFormat.Pptx));
            Assert.Empty(DocumentConverter.EnumeratePossibleOutputFormats("file.unknown"));
            // Assert.Throws demands exactly Exception, not a subclass of it.
            Assert.Throws<Exception>(() => DocumentConverter.Convert(Write("data.unknown", "x"), DocumentFormat.Pdf));
        }

        [Fact]
        public void NoEngine_ForAPairOrAFormatThatNoEngineTakes()
        {
            // GetEngine returns null for a pair that no engine handles.
            Assert.Null(DocumentConverter.GetEngine(DocumentFormat.Docx, DocumentFormat.Dwg));
            // Even PDF must report no load support when the filter is None.
            Assert.False(DocumentFormatInfo.Get(DocumentFormat.Pdf).SupportedFor(DocumentFormatSupport.Load, DocumentEngineFilter.None));
        }

        [Fact]
        public void ExpiredTrial_RefusesToConvert()
        {
            // The trial record lives under the machine-wide common application data folder, so
            // every process on the machine shares it.
            var trialFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GleamTech", "Trials", "d20b7498-3426-4b6f-aa19-7cec0f7943e5");
            var input = Write("trial.txt", "text");
            // A conversion while the trial is still running must succeed; it runs before the
            // record is read and kept for restoring.
            DocumentConverter.Convert(input, DocumentFormat.Pdf);
            var started = File.ReadAllText(trialFile);
            try
            {
                // Writes a UTC start 31 days back as a round-trip ("o") timestamp, which the next
                // conversion must treat as an expired trial.
                File.WriteAllText(trialFile, DateTime.UtcNow.AddDays(-31).ToString("o"));

                var error = Assert.Throws<Exception>(() => DocumentConverter.Convert(input, DocumentFormat.Pdf));
                Assert.Contains("trial has expired", error.Message);
            }
            finally
            {
                // Restoring in finally puts the original start back even when an assertion fails,
                // so later tests and other users of the record are unaffected.
                File.WriteAllText(trialFile, started);
            }
        }

        /// <summary>
        /// When an engine is given, asserts that GetEngine picks it for the format
        /// DocumentFormatInfo.Get finds for input.File and for the target; Value throws if no
        /// format is found. Always converts and returns the path of the first output file.
        /// </summary>
        private string Convert(FileProvider input, DocumentFormat format, DocumentEngine? engine = null)
        {
            if (engine != null)
                Assert.Equal(engine, DocumentConverter.GetEngine(DocumentFormatInfo.Get(input.File).Value, format));
            return OutputPath(DocumentConverter.Convert(input, format));
        }

        /// <summary>
        /// Output names are relative and are joined to the test folder; only the first one is used.
        /// </summary>
        private string OutputPath(DocumentConverterResult result) => Path.Combine(_folder, result.OutputFiles[0]);

        private FileProvider Write(string name, string text)
        {
            // File.WriteAllText writes the text as UTF-8 without a byte order mark.
            File.WriteAllText(Path.Combine(_folder, name), text);
            return new LocationFileProvider(_folder, name);
        }

        private FileProvider WriteImage(string name, System.Drawing.Imaging.ImageFormat format)
        {
            // A 40 by 30 bitmap filled with navy: dark enough for HasInk, and the size that the
            // JPEG test expects back.
            using (var bitmap = new Bitmap(40, 30))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.Navy);
                bitmap.Save(Path.Combine(_folder, name), format);
            }
            return new LocationFileProvider(_folder, name);
        }

        private FileProvider Zip(string name, params (string Name, string Content)[] entries)
        {
            // One entry for each (Name, Content) pair, written as UTF-8 text. Disposing the
            // archive finishes the file before the provider is returned.
            using (var zip = ZipFile.Open(Path.Combine(_folder, name), ZipArchiveMode.Create))
                foreach (var entry in entries)
                    using (var writer = new StreamWriter(zip.CreateEntry(entry.Name).Open(), Encoding.UTF8))
                        writer.Write(entry.Content);
            return new LocationFileProvider(_folder, name);
        }

        private static string PdfText(string file)
        {
            // The text of every page is joined with newlines, so an assertion can match text on
            // any page.
            using (var document = PdfPigDocument.Open(file))
                return string.Join("\n", document.GetPages().Select(p => p.Text));
        }

        /// <summary>
        /// Samples every second pixel in both directions and returns true at the first pixel with
        /// brightness below 0.5. For example, navy (0,0,128) has brightness (128+0)/2/255 ≈ 0.25
        /// and counts as ink, while white has 1.0 and doesn't.
        /// </summary>
        private static bool HasInk(Bitmap image)
        {
            for (var y = 0; y < image.Height; y += 2)
                for (var x = 0; x < image.Width; x += 2)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5)
                        return true;
            return false;
        }
    }

    /// <summary>
    /// The trial tests of ConverterTests and DocumentCacheTests set the machine's trial start date
    /// back for a moment: their tests run one after another and apart from all others (the examples
    /// site reads the same trial).
    /// </summary>
    [CollectionDefinition(nameof(TrialCollection), DisableParallelization = true)]
    public class TrialCollection
    {
    }
}
