/*
 * Lists every document format the library names. Each has an explicit number, a display
 * Description from System.ComponentModel and a FormatGroup, and a few also carry FileExtension
 * strings. The numbers run from 1 to 80 without gaps. Members of each group sit together, and the
 * blocks appear in the same order as the values of DocumentFormatGroup. Because the attributes sit
 * on enum fields, code can only read them back through reflection.
 */
using System.ComponentModel;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// The values are set explicitly, so reordering members keeps their numbers. A new member needs
    /// an unused number above 80: reusing one would make two names share a value, and ToString
    /// would then return only one of them. Unknown, at 0, is also default(DocumentFormat) and
    /// carries neither a Description nor a FormatGroup.
    /// </summary>
    public enum DocumentFormat
    {
        // ReSharper disable UnusedMember.Global
        /// <summary>
        /// No format: the format is detected from the file name.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The Portable group spans 1 to 4: three fixed-layout page formats, then the web viewer
        /// format.
        /// </summary>
        [Description("Adobe Portable Document Format (PDF)")]
        [FormatGroup(DocumentFormatGroup.Portable)]
        Pdf = 1,

        [Description("Microsoft XML Paper Specification (XPS)")]
        [FormatGroup(DocumentFormatGroup.Portable)]
        Xps = 2,

        [Description("Microsoft Open XML Paper Specification (OpenXPS)")]
        [FormatGroup(DocumentFormatGroup.Portable)]
        Oxps = 3,

        [Description("DocumentUltimate Web Viewer Format (XPZ)")]
        [FormatGroup(DocumentFormatGroup.Portable)]
        Xpz = 4,

        /// <summary>
        /// WordProcessing spans 5 to 13: first the XML-based document and template variants, then
        /// the older binary pair, then RTF and the two OpenDocument text formats.
        /// </summary>
        [Description("Microsoft Word Document")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Docx = 5,

        [Description("Microsoft Word Macro-Enabled Document")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Docm = 6,

        [Description("Microsoft Word Template")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Dotx = 7,

        [Description("Microsoft Word Macro-Enabled Template")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Dotm = 8,

        [Description("Microsoft Word 97-2003 Document")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Doc = 9,

        [Description("Microsoft Word 97-2003 Template")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Dot = 10,

        [Description("Rich Text Document")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Rtf = 11,

        [Description("OpenDocument Text")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Odt = 12,

        [Description("OpenDocument Text Template")]
        [FormatGroup(DocumentFormatGroup.WordProcessing)]
        Ott = 13,

        /// <summary>
        /// Spreadsheet spans 14 to 26, thirteen members. Csv, Tsv and Dif are plain delimited or
        /// interchange text, yet they are grouped here rather than under Text.
        /// </summary>
        [Description("Microsoft Excel Worksheet")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xlsx = 14,

        [Description("Microsoft Excel Macro-Enabled Worksheet")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xlsm = 15,

        [Description("Microsoft Excel Template")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xltx = 16,

        [Description("Microsoft Excel Macro-Enabled Template")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xltm = 17,

        [Description("Microsoft Excel Macro-Enabled Add-In")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xlam = 18,

        [Description("Microsoft Excel Binary Worksheet")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xlsb = 19,

        [Description("Microsoft Excel 97-2003 Worksheet")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xls = 20,

        [Description("Microsoft Excel 97-2003 Template")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Xlt = 21,

        [Description("Comma Separated Values File")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Csv = 22,

        [Description("Tab Separated Values File")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Tsv = 23,

        [Description("Data Interchange Format")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Dif = 24,

        [Description("OpenDocument Spreadsheet")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Ods = 25,

        [Description("OpenDocument Spreadsheet Template")]
        [FormatGroup(DocumentFormatGroup.Spreadsheet)]
        Ots = 26,

        /// <summary>
        /// Presentation spans 27 to 36: presentation, template and slide-show variants with their
        /// macro-enabled forms, then the binary and OpenDocument ones.
        /// </summary>
        [Description("Microsoft PowerPoint Presentation")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Pptx = 27,

        [Description("Microsoft PowerPoint Macro-Enabled Presentation")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Pptm = 28,

        [Description("Microsoft PowerPoint Template")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Potx = 29,

        [Description("Microsoft PowerPoint Macro-Enabled Template")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Potm = 30,

        [Description("Microsoft PowerPoint Slide Show")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Ppsx = 31,

        [Description("Microsoft PowerPoint Macro-Enabled Slide Show")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Ppsm = 32,

        [Description("Microsoft PowerPoint 97-2003 Presentation")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Ppt = 33,

        [Description("Microsoft PowerPoint 97-2003 Slide Show")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Pps = 34,

        [Description("OpenDocument Presentation")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Odp = 35,

        [Description("OpenDocument Presentation Template")]
        [FormatGroup(DocumentFormatGroup.Presentation)]
        Otp = 36,

        /// <summary>
        /// Diagram spans 37 to 49, the same size as Spreadsheet. It holds the XML-based drawing,
        /// template and stencil sets, the older XML and binary sets, and a web drawing.
        /// </summary>
        [Description("Microsoft Visio Drawing")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vsdx = 37,

        [Description("Microsoft Visio Macro-Enabled Drawing")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vsdm = 38,

        [Description("Microsoft Visio Template")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vstx = 39,

        [Description("Microsoft Visio Macro-Enabled Template")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vstm = 40,

        [Description("Microsoft Visio Stencil")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vssx = 41,

        [Description("Microsoft Visio Macro-Enabled Stencil")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vssm = 42,

        [Description("Microsoft Visio 2003-2010 XML Drawing")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vdx = 43,

        [Description("Microsoft Visio 2003-2010 XML Stencil")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vsx = 44,

        [Description("Microsoft Visio 2003-2010 XML Template")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vtx = 45,

        [Description("Microsoft Visio 2003-2010 Drawing")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vsd = 46,

        [Description("Microsoft Visio 2003-2010 Stencil")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vss = 47,

        [Description("Microsoft Visio 2003-2010 Template")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vst = 48,

        [Description("Microsoft Visio 2010 Web Drawing")]
        [FormatGroup(DocumentFormatGroup.Diagram)]
        Vdw = 49,

        /// <summary>
        /// ProjectManagement has three members, 50 to 52.
        /// </summary>
        [Description("Microsoft Project Document")]
        [FormatGroup(DocumentFormatGroup.ProjectManagement)]
        Mpp = 50,

        [Description("Microsoft Project Template")]
        [FormatGroup(DocumentFormatGroup.ProjectManagement)]
        Mpt = 51,

        [Description("Microsoft Project Exchange File")]
        [FormatGroup(DocumentFormatGroup.ProjectManagement)]
        Mpx = 52,

        /// <summary>
        /// Email spans 53 to 55. Emlx is a member separate from Eml.
        /// </summary>
        [Description("Microsoft Outlook E-mail Message")]
        [FormatGroup(DocumentFormatGroup.Email)]
        Msg = 53,

        [Description("E-mail Message")]
        [FormatGroup(DocumentFormatGroup.Email)]
        Eml = 54,

        [Description("Apple Mail E-mail File")]
        [FormatGroup(DocumentFormatGroup.Email)]
        Emlx = 55,

        /// <summary>
        /// Epub, at 56, is the only Ebook member.
        /// </summary>
        [Description("Electronic Publication (EPUB)")]
        [FormatGroup(DocumentFormatGroup.Ebook)]
        Epub = 56,

        /// <summary>
        /// Markup spans 57 to 59. FileExtension attaches the string "htm" here. Jpg stacks several
        /// of these attributes, so the attribute type must allow multiple uses.
        /// </summary>
        [Description("HyperText Markup Language (HTML)")]
        [FormatGroup(DocumentFormatGroup.Markup)]
        [FileExtension("htm")]
        Html = 57,

        /// <summary>
        /// Mht carries "mhtml", the longer spelling. For Html the attribute holds the shorter one.
        /// </summary>
        [Description("Mime HTML (MHTML)")]
        [FormatGroup(DocumentFormatGroup.Markup)]
        [FileExtension("mhtml")]
        Mht = 58,

        /// <summary>
        /// Web has no FileExtension. Its Description calls it a directory of pages rather than a
        /// single file.
        /// </summary>
        [Description("Web Directory (One HTML file per page)")]
        [FormatGroup(DocumentFormatGroup.Markup)]
        Web = 59,

        /// <summary>
        /// Txt, at 60, is the only Text member. It carries the string "xml" although its group is
        /// Text, not Markup.
        /// </summary>
        [Description("Plain Text Document")]
        [FormatGroup(DocumentFormatGroup.Text)]
        [FileExtension("xml")]
        Txt = 60,

        /// <summary>
        /// Cad spans 61 to 63. The group shares its name with the last DocumentEngine member, which
        /// is numbered 9 there.
        /// </summary>
        [Description("AutoCAD Drawing (R13 to 2018)")]
        [FormatGroup(DocumentFormatGroup.Cad)]
        Dwg = 61,

        [Description("AutoCAD Drawing Interchange (R12 to 2018)")]
        [FormatGroup(DocumentFormatGroup.Cad)]
        Dxf = 62,

        [Description("STL File Format (3D Printing)")]
        [FormatGroup(DocumentFormatGroup.Cad)]
        Stl = 63,

        /// <summary>
        /// ScannerImage spans 64 to 66. Tif carries the four-letter spelling "tiff".
        /// </summary>
        [Description("Tagged Image File Format (TIFF)")]
        [FormatGroup(DocumentFormatGroup.ScannerImage)]
        [FileExtension("tiff")]
        Tif = 64,

        [Description("Deja Vu (DjVu)")]
        [FormatGroup(DocumentFormatGroup.ScannerImage)]
        DjVu = 65,

        [Description("Digital Imaging and Communications in Medicine (DICOM)")]
        [FormatGroup(DocumentFormatGroup.ScannerImage)]
        Dcm = 66,

        /// <summary>
        /// VectorImage spans 67 to 70. Emf is here, while Wmf sits under RasterImage at 79.
        /// </summary>
        [Description("PostScript (PS)")]
        [FormatGroup(DocumentFormatGroup.VectorImage)]
        Ps = 67,

        [Description("Scalable Vector Graphics (SVG)")]
        [FormatGroup(DocumentFormatGroup.VectorImage)]
        Svg = 68,

        [Description("Windows Enhanced Metafile (EMF)")]
        [FormatGroup(DocumentFormatGroup.VectorImage)]
        Emf = 69,

        [Description("Extensible Application Markup Language (XAML)")]
        [FormatGroup(DocumentFormatGroup.VectorImage)]
        Xaml = 70,

        /// <summary>
        /// RasterImage spans 71 to 80 and closes the enum.
        /// </summary>
        [Description("Adobe Photoshop Document (PSD)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        Psd = 71,

        /// <summary>
        /// Each of the three FileExtension strings becomes a separate attribute instance on the
        /// same field, and reflection returns all of them.
        /// </summary>
        [Description("Joint Photographic Experts Group (JPEG)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        [FileExtension("jpeg")]
        [FileExtension("jpe")]
        [FileExtension("jfif")]
        Jpg = 72,

        /// <summary>
        /// Jp2 carries the most extra strings, five.
        /// </summary>
        [Description("JPEG 2000 (JP2)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        [FileExtension("jpf")]
        [FileExtension("jpx")]
        [FileExtension("j2k")]
        [FileExtension("j2c")]
        [FileExtension("jpc")]
        Jp2 = 73,

        /// <summary>
        /// Neither of Jxr's strings, "wdp" and "hdp", begins with the member name.
        /// </summary>
        [Description("JPEG XR (HD Photo)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        [FileExtension("wdp")]
        [FileExtension("hdp")]
        Jxr = 74,

        [Description("Portable Network Graphics (PNG)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        Png = 75,

        [Description("Graphics Interchange Format (GIF)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        Gif = 76,

        [Description("WebP Image")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        WebP = 77,

        [Description("Bitmap Picture (BMP)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        Bmp = 78,

        [Description("Windows Metafile (WMF)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        Wmf = 79,

        /// <summary>
        /// Dib, at 80, is the highest value, so the next new format would take 81.
        /// </summary>
        [Description("Device Independent Bitmap (DIB)")]
        [FormatGroup(DocumentFormatGroup.RasterImage)]
        Dib = 80,
        
        // ReSharper restore UnusedMember.Global
    }
}
