// Part of the stand-ins of the commercial document engines (see README: Stand-ins): loads a document
// into the stand-in page model: the text of text-like formats, the text of the XML parts of
// zip-based formats, the pages of PDF (PdfPig) and the frames of images (System.Drawing).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MimeKit;
using UglyToad.PdfPig;

namespace StandIns
{
    internal static class Reader
    {
        private static readonly string[] ImageFormats = { "png", "jpg", "jpeg", "gif", "bmp", "dib", "tif", "tiff", "emf", "wmf" };
        private static readonly string[] TextFormats = { "txt", "text", "xml", "json", "csv", "tsv", "mpx", "dif" };

        /// <summary>
        /// Loads only what the page model holds: text lines, placed images and page sizes. In this
        /// stub, styles, fonts, table structure and other layout of the source are lost, unlike a
        /// full document engine, which loads the whole document.
        /// </summary>
        public static List<Page> Read(Stream stream, string format, string password = null, Encoding encoding = null)
        {
            format = (format ?? string.Empty).ToLowerInvariant();
            var data = ToSeekable(stream);

            if (format == "pdf")
                return ReadPdf(data, password);
            if (ImageFormats.Contains(format))
                return ReadImage(data);
            if (format == "html" || format == "htm")
                return Page.Paginate(HtmlToLines(ReadText(data, encoding)));
            if (format == "mht" || format == "mhtml")
                return Page.Paginate(MessageToLines(MimeMessage.Load(data), false));
            if (format == "eml" || format == "emlx")
                return Page.Paginate(MessageToLines(MimeMessage.Load(data), true));
            if (format == "rtf")
                return Page.Paginate(RtfToLines(ReadText(data, encoding)));
            if (format == "svg")
                return Page.Paginate(XDocument.Load(data).Descendants().Where(e => e.Name.LocalName == "text").Select(e => e.Value));
            if (format == "vdx" || format == "vsx" || format == "vtx")
                return Page.Paginate(XDocument.Load(data).Descendants().Where(e => e.Name.LocalName == "Text").Select(e => e.Value.Trim()));
            if (TextFormats.Contains(format))
                return Page.Paginate(SplitLines(ReadText(data, encoding)));
            if (format == "xpz")
                data = Xpz.Decrypt(data, password);
            if (IsZip(data))
                return ReadZip(data, password);

            // A binary format that is neither PDF nor an image and has no zip signature is refused
            // here, whereas an engine that supports such a format would load it.
            throw new NotSupportedException(string.Format("The document engine stand-in cannot read the binary \"{0}\" format.", format));
        }

        public static IEnumerable<string> SplitLines(string text)
        {
            // A final line break ends the last line; it starts no empty one.
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            return lines.Length > 1 && lines[lines.Length - 1].Length == 0 ? lines.Take(lines.Length - 1) : lines;
        }

        public static IEnumerable<string> MessageToLines(MimeMessage message, bool withHeader)
        {
            var lines = new List<string>();
            if (withHeader)
            {
                lines.Add("From: " + message.From);
                lines.Add("To: " + message.To);
                lines.Add("Date: " + message.Date.ToString("u"));
                lines.Add("Subject: " + message.Subject);
                lines.Add(string.Empty);
            }

            lines.AddRange(message.HtmlBody != null ? HtmlToLines(message.HtmlBody) : SplitLines(message.TextBody ?? string.Empty));
            return lines;
        }

        public static IEnumerable<string> HtmlToLines(string html)
        {
            // HTML is flattened to text with regular expressions rather than parsed, so images,
            // links and styling are lost in this stub, unlike in an engine that builds the
            // document from the markup.
            var text = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h\d|table|ul|ol)>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]+>", "");
            return SplitLines(WebUtility.HtmlDecode(Regex.Replace(text, @"[ \t]*\n[ \t]*", "\n"))).SkipWhile(string.IsNullOrWhiteSpace);
        }

        private static IEnumerable<string> RtfToLines(string rtf)
        {
            var text = Regex.Replace(rtf, @"\{\\\*[^{}]*\}|\{\\(fonttbl|colortbl|stylesheet|info)[^{}]*(\{[^{}]*\}[^{}]*)*\}", "");
            text = Regex.Replace(text, @"\\(par|line|page)\b ?", "\n");
            text = Regex.Replace(text, @"\\'([0-9a-f]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString(), RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\\[a-z]+-?\d* ?|[{}]", "", RegexOptions.IgnoreCase);
            return SplitLines(text.Trim('\r', '\n'));
        }

        private static List<Page> ReadPdf(Stream data, string password)
        {
            var pages = new List<Page>();
            using (var document = UglyToad.PdfPig.PdfDocument.Open(data, new ParsingOptions { Password = password ?? string.Empty }))
            {
                foreach (var pdfPage in document.GetPages())
                {
                    var page = new Page { Width = pdfPage.Width, Height = pdfPage.Height };
                    // Words on the same baseline make a line; lines go from the top down.
                    foreach (var line in pdfPage.GetWords().GroupBy(w => Math.Round(w.BoundingBox.Bottom)).OrderByDescending(g => g.Key))
                        page.Lines.Add(string.Join(" ", line.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text)));

                    foreach (var image in pdfPage.GetImages())
                        if (image.TryGetPng(out var png))
                            page.Images.Add(new PlacedImage { X = image.Bounds.Left, Y = pdfPage.Height - image.Bounds.Top, Width = image.Bounds.Width, Height = image.Bounds.Height, Png = png });
                        else if (image.RawBytes.Length > 0 && TryDecode(image.RawBytes.ToArray(), out var decoded))
                            page.Images.Add(new PlacedImage { X = image.Bounds.Left, Y = pdfPage.Height - image.Bounds.Top, Width = image.Bounds.Width, Height = image.Bounds.Height, Png = decoded });

                    pages.Add(page);
                }
            }
            return pages;
        }

        private static List<Page> ReadImage(Stream data)
        {
            var pages = new List<Page>();
            using (var image = Image.FromStream(data))
            {
                var frameCount = image.FrameDimensionsList.Contains(FrameDimension.Page.Guid) ? image.GetFrameCount(FrameDimension.Page) : 1;
                for (var i = 0; i < frameCount; i++)
                {
                    if (frameCount > 1)
                        image.SelectActiveFrame(FrameDimension.Page, i);
                    pages.Add(ImagePage(image));
                }
            }
            return pages;
        }

        /// <summary>
        /// A page the size of the image at its resolution, filled by the image.
        /// </summary>
        public static Page ImagePage(Image image)
        {
            var dpiX = image.HorizontalResolution > 1 ? image.HorizontalResolution : 96;
            var dpiY = image.VerticalResolution > 1 ? image.VerticalResolution : 96;
            var page = new Page { Width = image.Width * 72.0 / dpiX, Height = image.Height * 72.0 / dpiY };
            using (var copy = new Bitmap(image))
                page.Images.Add(new PlacedImage { Width = page.Width, Height = page.Height, Png = Raster.ToPng(copy) });
            return page;
        }

        private static List<Page> ReadZip(Stream data, string password)
        {
            using (var zip = new ZipArchive(data, ZipArchiveMode.Read))
            {
                if (zip.Entries.Count > 0 && zip.Entries.All(e => Regex.IsMatch(e.FullName, @"^\d+\.png$")))
                    return Xpz.Read(zip);

                var xps = zip.Entries.Where(e => e.FullName.EndsWith(".fpage", StringComparison.OrdinalIgnoreCase)).OrderBy(e => PartNumber(e.FullName)).ToList();
                if (xps.Count > 0)
                    return xps.Select(e => ReadFixedPage(zip, e)).ToList();

                var pages = new List<Page>();
                foreach (var part in TextParts(zip))
                    pages.AddRange(Page.Paginate(part));
                return pages.Count > 0 ? pages : Page.Paginate(new string[0]);
            }
        }

        /// <summary>
        /// The text of each content part of a zip-based document (each worksheet, slide or diagram
        /// page; the body of other documents), or of a text-like document as one part.
        /// </summary>
        public static List<List<string>> ReadParts(Stream stream, string format, Encoding encoding = null)
        {
            format = (format ?? string.Empty).ToLowerInvariant();
            var data = ToSeekable(stream);
            if (format == "csv")
                return new List<List<string>> { SplitLines(ReadText(data, encoding)).Select(l => string.Join("\t", SplitCsv(l))).ToList() };
            if (!IsZip(data))
                return new List<List<string>> { Read(data, format, null, encoding).SelectMany(p => p.Lines).ToList() };

            using (var zip = new ZipArchive(data, ZipArchiveMode.Read))
                return TextParts(zip).Select(p => p.ToList()).ToList();
        }

        private static IEnumerable<IEnumerable<string>> TextParts(ZipArchive zip)
        {
            var sharedStrings = LoadXml(zip, "xl/sharedStrings.xml")?.Descendants().Where(e => e.Name.LocalName == "si").Select(e => e.Value).ToList();
            var parts = ContentParts(zip).ToList();
            if (parts.Count == 0)
                parts = zip.Entries.Where(e => e.FullName.EndsWith(".xml") && !e.FullName.Contains("_rels") && !e.FullName.StartsWith("[")).ToList();

            foreach (var part in parts)
                using (var partStream = part.Open())
                    yield return XmlToLines(XDocument.Load(partStream).Root, sharedStrings).ToList();
        }

        private static IEnumerable<string> SplitCsv(string line)
        {
            foreach (Match match in Regex.Matches(line, "(?:^|,)(\"(?:[^\"]|\"\")*\"|[^,]*)"))
            {
                var cell = match.Groups[1].Value;
                yield return cell.StartsWith("\"") ? cell.Substring(1, cell.Length - 2).Replace("\"\"", "\"") : cell;
            }
        }

        /// <summary>
        /// The parts that hold the content, in document order: the body of a word processing
        /// document, each worksheet, slide or diagram page, or the content of an OpenDocument.
        /// </summary>
        private static IEnumerable<ZipArchiveEntry> ContentParts(ZipArchive zip)
        {
            var patterns = new[] { @"^word/document\.xml$", @"^xl/worksheets/sheet\d+\.xml$", @"^ppt/slides/slide\d+\.xml$", @"^visio/pages/page\d+\.xml$", @"^content\.xml$", @"\.x?html?$" };
            foreach (var pattern in patterns)
            {
                var matches = zip.Entries.Where(e => Regex.IsMatch(e.FullName, pattern, RegexOptions.IgnoreCase)).OrderBy(e => PartNumber(e.FullName)).ToList();
                if (matches.Count > 0)
                    return matches;
            }
            return Enumerable.Empty<ZipArchiveEntry>();
        }

        /// <summary>
        /// Paragraphs (not those of a table cell, which spaces part), rows and text elements end
        /// lines; cells are separated by tabs; a shared string reference of a worksheet cell is
        /// replaced by its text.
        /// </summary>
        private static IEnumerable<string> XmlToLines(XElement root, List<string> sharedStrings)
        {
            var lines = new List<string>();
            var line = new StringBuilder();

            void Walk(XElement element)
            {
                var name = element.Name.LocalName;
                if (name == "c" && (string)element.Attribute("t") == "s" && sharedStrings != null && int.TryParse(element.Value, out var index) && index < sharedStrings.Count)
                    line.Append(sharedStrings[index]);
                else
                    foreach (var node in element.Nodes())
                    {
                        if (node is XText text)
                            line.Append(text.Value);
                        else if (node is XElement child)
                        {
                            if (child.Name.LocalName == "tab" || child.Name.LocalName == "br")
                                line.Append(child.Name.LocalName == "tab" ? "\t" : "\n");
                            else
                                Walk(child);
                        }
                    }

                if (name == "c" || name == "tc" || name == "table-cell")
                    line.Append('\t');
                else if (name == "p" && element.Ancestors().Any(a => a.Name.LocalName == "tc" || a.Name.LocalName == "table-cell"))
                    line.Append(element.ElementsAfterSelf().Any(e => e.Name.LocalName == "p") ? " " : "");
                else if (name == "p" || name == "row" || name == "tr" || name == "table-row" || name == "h" || name == "Text")
                {
                    lines.AddRange(SplitLines(line.ToString().TrimEnd('\t')));
                    line.Clear();
                }
            }

            Walk(root);
            if (line.Length > 0)
                lines.Add(line.ToString());
            return lines.Where(l => l.Trim().Length > 0);
        }

        private static Page ReadFixedPage(ZipArchive zip, ZipArchiveEntry entry)
        {
            XElement root;
            using (var stream = entry.Open())
                root = XDocument.Load(stream).Root;

            // XPS measures in 1/96 inch.
            var page = new Page { Width = (double)root.Attribute("Width") * 0.75, Height = (double)root.Attribute("Height") * 0.75 };
            page.Lines.AddRange(root.Descendants().Select(e => (string)e.Attribute("UnicodeString")).Where(s => !string.IsNullOrEmpty(s)));

            foreach (var source in root.Descendants().Select(e => (string)e.Attribute("ImageSource")).Where(s => s != null))
            {
                var imageEntry = zip.GetEntry(source.TrimStart('/'));
                if (imageEntry == null)
                    continue;
                using (var imageStream = imageEntry.Open())
                using (var image = Image.FromStream(ToSeekable(imageStream)))
                    page.Images.Add(new PlacedImage { Width = page.Width, Height = page.Height, Png = Raster.ToPng(image) });
            }
            return page;
        }

        private static XElement LoadXml(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name);
            if (entry == null)
                return null;
            using (var stream = entry.Open())
                return XDocument.Load(stream).Root;
        }

        private static int PartNumber(string name)
        {
            var match = Regex.Match(Path.GetFileNameWithoutExtension(name), @"\d+$");
            return match.Success ? int.Parse(match.Value) : 0;
        }

        private static bool TryDecode(byte[] bytes, out byte[] png)
        {
            try
            {
                using (var image = Image.FromStream(new MemoryStream(bytes)))
                    png = Raster.ToPng(image);
                return true;
            }
            catch (Exception)
            {
                png = null;
                return false;
            }
        }

        private static bool IsZip(Stream data)
        {
            var signature = new byte[2];
            var read = data.Read(signature, 0, 2);
            data.Position = 0;
            return read == 2 && signature[0] == 'P' && signature[1] == 'K';
        }

        private static string ReadText(Stream data, Encoding encoding)
        {
            using (var reader = new StreamReader(data, encoding ?? Encoding.UTF8, true, 4096, true))
                return reader.ReadToEnd();
        }

        public static Stream ToSeekable(Stream stream)
        {
            if (stream is MemoryStream && stream.CanSeek && stream.Position == 0)
                return stream;
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;
            return memory;
        }
    }
}
