// Part of the stand-ins of the commercial document engines (see README: Stand-ins): saves the
// stand-in page model as a real file of the requested format, in the plainest form of it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using MimeKit;
using PdfSharp.Drawing;
using PS = PdfSharp.Pdf;

namespace StandIns
{
    internal static class Writer
    {
        public static void Write(IList<Page> pages, string format, Stream output, double dpi = 96)
        {
            format = format.ToLowerInvariant();
            switch (format)
            {
                case "pdf":
                    using (var document = ToPdf(pages))
                        document.Save(output, false);
                    break;
                case "png": case "jpg": case "jpeg": case "gif": case "bmp": case "dib": case "emf": case "wmf":
                    WriteImage(pages[0], format, output, dpi);
                    break;
                case "tif": case "tiff":
                    var bitmaps = pages.Select(p => Raster.Render(p, dpi)).ToList();
                    Raster.SaveTiff(bitmaps, output);
                    bitmaps.ForEach(b => b.Dispose());
                    break;
                case "svg":
                    WriteText(output, ToSvg(pages));
                    break;
                case "html": case "htm":
                    WriteText(output, ToHtml(pages));
                    break;
                case "mht": case "mhtml":
                    var message = new MimeMessage { Subject = "Document" };
                    message.Body = new TextPart("html") { Text = ToHtml(pages) };
                    message.WriteTo(output);
                    break;
                case "txt": case "text":
                    WriteText(output, string.Join("\r\n\r\n", pages.Select(p => string.Join("\r\n", p.Lines))));
                    break;
                case "csv": case "tsv":
                    var separator = format == "csv" ? "," : "\t";
                    WriteText(output, string.Join("\r\n", pages.SelectMany(p => p.Lines).Select(l => string.Join(separator, l.Split('\t').Select(c => format == "csv" ? Csv(c) : c)))));
                    break;
                case "rtf":
                    WriteText(output, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20 " + string.Join("\\page ", pages.Select(p => string.Concat(p.Lines.Select(l => Rtf(l) + "\\par ")))) + "}");
                    break;
                case "docx": case "docm": case "dotx": case "dotm":
                    OfficeXml.WriteWordprocessing(pages, output, format);
                    break;
                case "xlsx": case "xlsm": case "xltx": case "xltm": case "xlam":
                    OfficeXml.WriteSpreadsheet(pages, output, format);
                    break;
                case "odt": case "ott": case "ods": case "ots": case "odp": case "otp":
                    OfficeXml.WriteOpenDocument(pages, output, format);
                    break;
                case "epub":
                    OfficeXml.WriteEpub(pages, output);
                    break;
                case "xps": case "oxps":
                    OfficeXml.WriteXps(pages, output, dpi);
                    break;
                case "eml": case "emlx":
                    new MimeMessage { Subject = "Document", Body = new TextPart("plain") { Text = string.Join("\r\n", pages.SelectMany(p => p.Lines)) } }.WriteTo(output);
                    break;
                case "dxf":
                    WriteText(output, ToDxf(pages[0]));
                    break;
                default:
                    throw new NotSupportedException(string.Format("The document engine stand-in cannot write the \"{0}\" format.", format));
            }
        }

        public static void WriteImage(Page page, string format, Stream output, double dpi)
        {
            using (var bitmap = Raster.Render(page, dpi))
                bitmap.Save(output, Raster.GetImageFormat(format));
        }

        public static PS.PdfDocument ToPdf(IEnumerable<Page> pages)
        {
            var document = new PS.PdfDocument();
            foreach (var page in pages)
                DrawOnPdfPage(document.AddPage(), page, true);
            return document;
        }

        /// <summary>
        /// Draws the page onto a PDF page (sized to it when sizePage), text in WinAnsi so that it can
        /// be extracted again.
        /// </summary>
        public static void DrawOnPdfPage(PS.PdfPage pdfPage, Page page, bool sizePage)
        {
            Fonts.EnsureRegistered();
            if (sizePage)
            {
                pdfPage.Width = XUnit.FromPoint(page.Width);
                pdfPage.Height = XUnit.FromPoint(page.Height);
            }

            using (var graphics = XGraphics.FromPdfPage(pdfPage, XGraphicsPdfPageOptions.Append))
            {
                foreach (var image in page.Images)
                    using (var xImage = XImage.FromStream(new MemoryStream(image.Png)))
                        graphics.DrawImage(xImage, image.X, image.Y, image.Width, image.Height);

                foreach (var s in page.Segments)
                    graphics.DrawLine(XPens.Black, s[0], s[1], s[2], s[3]);

                var font = new XFont(Fonts.FamilyName, Page.FontSize, XFontStyleEx.Regular, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.WinAnsi));
                for (var i = 0; i < page.Lines.Count; i++)
                    graphics.DrawString(page.Lines[i], font, XBrushes.Black, Page.Margin, Page.Margin + Page.FontSize + i * Page.LineHeight);
            }
        }

        public static string ToSvg(IList<Page> pages)
        {
            var width = pages.Max(p => p.Width);
            var height = pages.Sum(p => p.Height);
            var svg = new StringBuilder();
            svg.AppendFormat(CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}pt\" height=\"{1}pt\" viewBox=\"0 0 {0} {1}\">\n", width, height);
            double top = 0;
            foreach (var page in pages)
            {
                svg.AppendFormat(CultureInfo.InvariantCulture, "<g transform=\"translate(0 {0})\">\n<rect width=\"{1}\" height=\"{2}\" fill=\"white\"/>\n", top, page.Width, page.Height);
                foreach (var image in page.Images)
                    svg.AppendFormat(CultureInfo.InvariantCulture, "<image x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" href=\"data:image/png;base64,{4}\"/>\n", image.X, image.Y, image.Width, image.Height, Convert.ToBase64String(image.Png));
                foreach (var s in page.Segments)
                    svg.AppendFormat(CultureInfo.InvariantCulture, "<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" stroke=\"black\"/>\n", s[0], s[1], s[2], s[3]);
                for (var i = 0; i < page.Lines.Count; i++)
                    svg.AppendFormat(CultureInfo.InvariantCulture, "<text x=\"{0}\" y=\"{1}\" font-family=\"sans-serif\" font-size=\"{2}\" xml:space=\"preserve\">{3}</text>\n", Page.Margin, Page.Margin + Page.FontSize + i * Page.LineHeight, Page.FontSize, SecurityElement.Escape(page.Lines[i]));
                svg.Append("</g>\n");
                top += page.Height;
            }
            return svg.Append("</svg>\n").ToString();
        }

        public static string ToHtml(IEnumerable<Page> pages)
        {
            var html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>Document</title></head>\n<body>\n");
            foreach (var page in pages)
            {
                html.Append("<div class=\"page\">\n");
                foreach (var image in page.Images)
                    html.AppendFormat("<img src=\"data:image/png;base64,{0}\" alt=\"\">\n", Convert.ToBase64String(image.Png));
                foreach (var line in page.Lines)
                    html.AppendFormat("<p>{0}</p>\n", WebUtility.HtmlEncode(line));
                html.Append("</div>\n");
            }
            return html.Append("</body>\n</html>\n").ToString();
        }

        private static string ToDxf(Page page)
        {
            // Points become drawing units with the y axis pointing up.
            var dxf = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
            foreach (var s in page.Segments)
                dxf.AppendFormat(CultureInfo.InvariantCulture, "0\nLINE\n8\n0\n10\n{0}\n20\n{1}\n11\n{2}\n21\n{3}\n", s[0], page.Height - s[1], s[2], page.Height - s[3]);
            for (var i = 0; i < page.Lines.Count; i++)
                dxf.AppendFormat(CultureInfo.InvariantCulture, "0\nTEXT\n8\n0\n10\n{0}\n20\n{1}\n40\n{2}\n1\n{3}\n", Page.Margin, page.Height - Page.Margin - Page.FontSize - i * Page.LineHeight, Page.FontSize, page.Lines[i]);
            return dxf.Append("0\nENDSEC\n0\nEOF\n").ToString();
        }

        private static string Csv(string cell)
        {
            return cell.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? cell : "\"" + cell.Replace("\"", "\"\"") + "\"";
        }

        private static string Rtf(string line)
        {
            var rtf = new StringBuilder();
            foreach (var c in line)
                rtf.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString());
            return rtf.ToString();
        }

        public static void WriteText(Stream output, string text)
        {
            var bytes = new UTF8Encoding(false).GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }
    }
}
