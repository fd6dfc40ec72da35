// Part of the stand-ins of the commercial document engines (see README: Stand-ins): writes the
// simplest valid packages of the zip-based formats (Office Open XML, OpenDocument, XPS).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using SharpCompress.Common;
using SharpCompress.Writers;
using SharpCompress.Writers.Zip;

namespace StandIns
{
    internal static class OfficeXml
    {
        private const string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n";
        private const string RelationshipsNs = "http://schemas.openxmlformats.org/package/2006/relationships";
        private const string OfficeDocumentRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

        public static void WriteWordprocessing(IList<Page> pages, Stream output, string format)
        {
            var main = format == "docm" ? "application/vnd.ms-word.document.macroEnabled.main+xml"
                : format == "dotx" ? "application/vnd.openxmlformats-officedocument.wordprocessingml.template.main+xml"
                : format == "dotm" ? "application/vnd.ms-word.template.macroEnabledTemplate.main+xml"
                : "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml";
            // Only the text lines reach the document, each as an unstyled paragraph, with a
            // page-break paragraph between pages. In this stub, the pages' images, line segments
            // and sizes are dropped, whereas a full document engine keeps a document's formatting
            // and images when it saves.
            var body = string.Join("<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>", pages.Select(p =>
                string.Concat(p.Lines.Select(l => "<w:p><w:r><w:t xml:space=\"preserve\">" + SecurityElement.Escape(l) + "</w:t></w:r></w:p>"))));

            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                Add(zip, "[Content_Types].xml", Xml + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"" + main + "\"/></Types>");
                Add(zip, "_rels/.rels", Xml + "<Relationships xmlns=\"" + RelationshipsNs + "\"><Relationship Id=\"rId1\" Type=\"" + OfficeDocumentRel + "\" Target=\"word/document.xml\"/></Relationships>");
                Add(zip, "word/document.xml", Xml + "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + body + "</w:body></w:document>");
            }
        }

        /// <summary>
        /// Each page becomes a worksheet, each line a row, each tab-separated part of it a cell.
        /// </summary>
        public static void WriteSpreadsheet(IList<Page> pages, Stream output, string format)
        {
            var main = format == "xlsm" ? "application/vnd.ms-excel.sheet.macroEnabled.main+xml"
                : format == "xltx" ? "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml"
                : format == "xltm" ? "application/vnd.ms-excel.template.macroEnabled.main+xml"
                : format == "xlam" ? "application/vnd.ms-excel.addin.macroEnabled.main+xml"
                : "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml";
            const string ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                var overrides = new StringBuilder("<Override PartName=\"/xl/workbook.xml\" ContentType=\"" + main + "\"/>");
                var sheets = new StringBuilder();
                var rels = new StringBuilder();
                for (var i = 1; i <= pages.Count; i++)
                {
                    overrides.Append("<Override PartName=\"/xl/worksheets/sheet" + i + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
                    sheets.Append("<sheet name=\"Sheet" + i + "\" sheetId=\"" + i + "\" r:id=\"rId" + i + "\"/>");
                    rels.Append("<Relationship Id=\"rId" + i + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet" + i + ".xml\"/>");
                    // Every cell is written as an inline string, so a value such as 42 or a
                    // formula comes out as text, and each page's images and segments are left out;
                    // a full spreadsheet engine keeps cell types, formulas and drawings.
                    var rows = pages[i - 1].Lines.Select((line, r) => "<row r=\"" + (r + 1) + "\">" + string.Concat(line.Split('\t').Select((cell, c) =>
                        "<c r=\"" + ColumnName(c) + (r + 1) + "\" t=\"inlineStr\"><is><t xml:space=\"preserve\">" + SecurityElement.Escape(cell) + "</t></is></c>")) + "</row>");
                    Add(zip, "xl/worksheets/sheet" + i + ".xml", Xml + "<worksheet xmlns=\"" + ns + "\"><sheetData>" + string.Concat(rows) + "</sheetData></worksheet>");
                }

                Add(zip, "[Content_Types].xml", Xml + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" + overrides + "</Types>");
                Add(zip, "_rels/.rels", Xml + "<Relationships xmlns=\"" + RelationshipsNs + "\"><Relationship Id=\"rId1\" Type=\"" + OfficeDocumentRel + "\" Target=\"xl/workbook.xml\"/></Relationships>");
                Add(zip, "xl/workbook.xml", Xml + "<workbook xmlns=\"" + ns + "\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>" + sheets + "</sheets></workbook>");
                Add(zip, "xl/_rels/workbook.xml.rels", Xml + "<Relationships xmlns=\"" + RelationshipsNs + "\">" + rels + "</Relationships>");
            }
        }

        /// <summary>
        /// Text documents get a paragraph per line, spreadsheets a table per page and a row per line,
        /// presentations a page per page with a text box.
        /// </summary>
        public static void WriteOpenDocument(IList<Page> pages, Stream output, string format)
        {
            var kind = format == "odt" || format == "ott" ? "text" : format == "ods" || format == "ots" ? "spreadsheet" : "presentation";
            var template = format.StartsWith("ot") ? "-template" : string.Empty;
            string Paragraphs(IEnumerable<string> lines) => string.Concat(lines.Select(l => "<text:p>" + SecurityElement.Escape(l) + "</text:p>"));

            string body;
            if (kind == "text")
                body = Paragraphs(pages.SelectMany(p => p.Lines));
            else if (kind == "spreadsheet")
                body = string.Concat(pages.Select((p, i) => "<table:table table:name=\"Sheet" + (i + 1) + "\">" + string.Concat(p.Lines.Select(l =>
                    "<table:table-row>" + string.Concat(l.Split('\t').Select(c => "<table:table-cell office:value-type=\"string\">" + Paragraphs(new[] { c }) + "</table:table-cell>")) + "</table:table-row>")) + "</table:table>"));
            else
                body = string.Concat(pages.Select((p, i) => "<draw:page draw:name=\"page" + (i + 1) + "\"><draw:frame svg:x=\"1cm\" svg:y=\"1cm\" svg:width=\"25cm\" svg:height=\"17cm\"><draw:text-box>" + Paragraphs(p.Lines) + "</draw:text-box></draw:frame></draw:page>"));

            var mimeType = "application/vnd.oasis.opendocument." + kind + template;
            using (var zip = CreateWithMimeType(output, mimeType))
            {
                Add(zip, "META-INF/manifest.xml", Xml + "<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.2\"><manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"" + mimeType + "\"/><manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/></manifest:manifest>");
                Add(zip, "content.xml", Xml + "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" office:version=\"1.2\"><office:body><office:" + kind + ">" + body + "</office:" + kind + "></office:body></office:document-content>");
            }
        }

        /// <summary>
        /// Each page is a fixed page painted with its rendered image.
        /// </summary>
        public static void WriteXps(IList<Page> pages, Stream output, double dpi)
        {
            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                Add(zip, "[Content_Types].xml", Xml + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"png\" ContentType=\"image/png\"/><Default Extension=\"fdseq\" ContentType=\"application/vnd.ms-package.xps-fixeddocumentsequence+xml\"/><Default Extension=\"fdoc\" ContentType=\"application/vnd.ms-package.xps-fixeddocument+xml\"/><Default Extension=\"fpage\" ContentType=\"application/vnd.ms-package.xps-fixedpage+xml\"/></Types>");
                Add(zip, "_rels/.rels", Xml + "<Relationships xmlns=\"" + RelationshipsNs + "\"><Relationship Id=\"rId1\" Type=\"http://schemas.microsoft.com/xps/2005/06/fixedrepresentation\" Target=\"/FixedDocumentSequence.fdseq\"/></Relationships>");
                Add(zip, "FixedDocumentSequence.fdseq", "<FixedDocumentSequence xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><DocumentReference Source=\"/Documents/1/FixedDocument.fdoc\"/></FixedDocumentSequence>");
                Add(zip, "Documents/1/FixedDocument.fdoc", "<FixedDocument xmlns=\"http://schemas.microsoft.com/xps/2005/06\">" + string.Concat(pages.Select((p, i) => "<PageContent Source=\"/Documents/1/Pages/" + (i + 1) + ".fpage\"/>")) + "</FixedDocument>");

                for (var i = 0; i < pages.Count; i++)
                {
                    var width = (pages[i].Width / 0.75).ToString(CultureInfo.InvariantCulture);
                    var height = (pages[i].Height / 0.75).ToString(CultureInfo.InvariantCulture);
                    using (var bitmap = Raster.Render(pages[i], dpi))
                    using (var stream = zip.CreateEntry("Documents/1/Resources/page" + (i + 1) + ".png").Open())
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    Add(zip, "Documents/1/Pages/" + (i + 1) + ".fpage", "<FixedPage xmlns=\"http://schemas.microsoft.com/xps/2005/06\" Width=\"" + width + "\" Height=\"" + height + "\" xml:lang=\"und\"><Path Data=\"M 0,0 L " + width + ",0 " + width + "," + height + " 0," + height + " z\"><Path.Fill><ImageBrush ImageSource=\"/Documents/1/Resources/page" + (i + 1) + ".png\" Viewbox=\"0,0," + width + "," + height + "\" ViewboxUnits=\"Absolute\" Viewport=\"0,0," + width + "," + height + "\" ViewportUnits=\"Absolute\" TileMode=\"None\"/></Path.Fill></Path></FixedPage>");
                }
            }
        }

        /// <summary>
        /// An EPUB 3 book with one XHTML chapter per page.
        /// </summary>
        public static void WriteEpub(IList<Page> pages, Stream output)
        {
            using (var zip = CreateWithMimeType(output, "application/epub+zip"))
            {
                Add(zip, "META-INF/container.xml", Xml + "<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>");
                var items = string.Concat(pages.Select((p, i) => "<item id=\"p" + (i + 1) + "\" href=\"page" + (i + 1) + ".xhtml\" media-type=\"application/xhtml+xml\"/>"));
                var spine = string.Concat(pages.Select((p, i) => "<itemref idref=\"p" + (i + 1) + "\"/>"));
                Add(zip, "content.opf", Xml + "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\" unique-identifier=\"id\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:identifier id=\"id\">urn:uuid:" + System.Guid.NewGuid() + "</dc:identifier><dc:title>Document</dc:title><dc:language>en</dc:language><meta property=\"dcterms:modified\">" + System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "</meta></metadata><manifest><item id=\"nav\" href=\"nav.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/>" + items + "</manifest><spine>" + spine + "</spine></package>");
                Add(zip, "nav.xhtml", Xml + "<html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:epub=\"http://www.idpf.org/2007/ops\"><head><title>Contents</title></head><body><nav epub:type=\"toc\"><ol>" + string.Concat(pages.Select((p, i) => "<li><a href=\"page" + (i + 1) + ".xhtml\">Page " + (i + 1) + "</a></li>")) + "</ol></nav></body></html>");
                for (var i = 0; i < pages.Count; i++)
                    Add(zip, "page" + (i + 1) + ".xhtml", Xml + "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Page " + (i + 1) + "</title></head><body>"
                        + string.Concat(pages[i].Images.Select(image => "<img alt=\"\" src=\"data:image/png;base64," + System.Convert.ToBase64String(image.Png) + "\"/>"))
                        + string.Concat(pages[i].Lines.Select(l => "<p>" + SecurityElement.Escape(l) + "</p>")) + "</body></html>");
            }
        }

        private static string ColumnName(int index)
        {
            var name = string.Empty;
            for (index++; index > 0; index = (index - 1) / 26)
                name = (char)('A' + (index - 1) % 26) + name;
            return name;
        }

        /// <summary>
        /// A package whose first entry is its media type, stored uncompressed as OpenDocument and
        /// EPUB require (SharpCompress writes stored entries; ZipArchive cannot).
        /// </summary>
        private static ZipWriter CreateWithMimeType(Stream output, string mimeType)
        {
            var zip = new ZipWriter(output, new ZipWriterOptions(CompressionType.Deflate) { LeaveStreamOpen = true });
            zip.Write("mimetype", new MemoryStream(Encoding.ASCII.GetBytes(mimeType)), new ZipWriterEntryOptions { CompressionType = CompressionType.None });
            return zip;
        }

        private static void Add(ZipWriter zip, string name, string content)
        {
            zip.Write(name, new MemoryStream(new UTF8Encoding(false).GetBytes(content)));
        }

        private static void Add(ZipArchive zip, string name, string content)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                writer.Write(content);
        }
    }
}
