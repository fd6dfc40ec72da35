/*
 * Lists file formats as one enum numbered 1 to 79 and groups them with a second enum of 14 groups.
 * Each format member carries a Description text and exactly one FormatGroup attribute naming its
 * group; seven members also carry FileExtension attributes. These values live only in attributes,
 * so code that needs a format's label, group or listed extensions must read them by reflection on
 * the enum field. Regions appear in the same order as the group numbering, from Portable (1) to
 * RasterImage (14).
 */
using System.ComponentModel;
 
namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// No member has the value 0, so default(DocumentFormat) or an unset field is not a named
	/// format. Values run from 1 to 79 with no gaps. A new format needs the next free number (80),
	/// because inserting a value and shifting the rest would change what any stored or cast integer
	/// maps to.
	/// </summary>
	public enum DocumentFormat
	{
		#region Portable

		/// <summary>
		/// Each member pairs a DescriptionAttribute label with a FormatGroup attribute. Regions
		/// mean nothing to the compiler, so the group comes only from the attribute, which must
		/// agree with the surrounding region.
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

		/// <summary>
		/// Xpz closes the Portable group, which has four members with values 1 to 4.
		/// </summary>
		[Description("DocumentUltimate Web Viewer Format (XPZ)")]
		[FormatGroup(DocumentFormatGroup.Portable)]
		Xpz = 4,

		#endregion

		#region Word Processing

		/// <summary>
		/// Word processing spans 5 to 13, nine members, and includes Rtf and the OpenDocument pair
		/// alongside the Word forms.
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

		#endregion

		#region Spreadsheet

		/// <summary>
		/// Spreadsheet runs from Xlsx (14) to Ots (26), thirteen members, the same count as
		/// Diagram.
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

		/// <summary>
		/// Csv, Tsv and Dif sit in the Spreadsheet group only because of their FormatGroup
		/// attribute.
		/// </summary>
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

		#endregion

		#region Presentation

		/// <summary>
		/// Presentation covers 27 to 36, ten members.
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

		#endregion

		#region Diagram

		/// <summary>
		/// Diagram runs 37 to 49, thirteen members, ending with Vdw.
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

		#endregion

		#region Project Management

		/// <summary>
		/// Project management is 50 to 52 and email is 53 to 55, three members each.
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

		#endregion

		#region Email

		[Description("Microsoft Outlook E-mail Message")]
		[FormatGroup(DocumentFormatGroup.Email)]
		Msg = 53,

		[Description("E-mail Message")]
		[FormatGroup(DocumentFormatGroup.Email)]
		Eml = 54,

		[Description("Apple Mail E-mail File")]
		[FormatGroup(DocumentFormatGroup.Email)]
		Emlx = 55,

		#endregion

		#region Ebook

		/// <summary>
		/// Epub (56) is the only member of Ebook, just as Txt (60) is the only member of Text.
		/// </summary>
		[Description("Electronic Publication (EPUB)")]
		[FormatGroup(DocumentFormatGroup.Ebook)]
		Epub = 56,

		#endregion

		#region Markup

		/// <summary>
		/// Only Html, Mht, Txt, Tif, Jpg, Jp2 and Jxr carry FileExtension attributes. A reader of
		/// these attributes gets none for every other member and several for Jpg (three), Jp2
		/// (five) and Jxr (two), so it must handle zero, one or many. Repeating the attribute
		/// compiles only if its type allows multiple uses.
		/// </summary>
		[Description("HyperText Markup Language (HTML)")]
		[FormatGroup(DocumentFormatGroup.Markup)]
		[FileExtension("htm")]
		Html = 57,

		[Description("Mime HTML (MHTML)")]
		[FormatGroup(DocumentFormatGroup.Markup)]
		[FileExtension("mhtml")]
		Mht = 58,

		/// <summary>
		/// Web has no FileExtension attribute and completes the Markup group at 57 to 59.
		/// </summary>
		[Description("Web Directory (One HTML file per page)")]
		[FormatGroup(DocumentFormatGroup.Markup)]
		Web = 59,

		#endregion

		#region Text

		[Description("Plain Text Document")]
		[FormatGroup(DocumentFormatGroup.Text)]
		[FileExtension("xml")]
		Txt = 60,

		#endregion

		#region Cad

		/// <summary>
		/// Cad holds two members, Dwg (61) and Dxf (62); the version range appears only in the
		/// description text.
		/// </summary>
		[Description("AutoCAD Drawing (R13 to 2018)")]
		[FormatGroup(DocumentFormatGroup.Cad)]
		Dwg = 61,

		[Description("AutoCAD Drawing Interchange (R12 to 2018)")]
		[FormatGroup(DocumentFormatGroup.Cad)]
		Dxf = 62,

		#endregion

		#region Scanner Image

		/// <summary>
		/// Scanner image formats run 63 to 65.
		/// </summary>
		[Description("Tagged Image File Format (TIFF)")]
		[FormatGroup(DocumentFormatGroup.ScannerImage)]
		[FileExtension("tiff")]
		Tif = 63,

		[Description("Deja Vu (DjVu)")]
		[FormatGroup(DocumentFormatGroup.ScannerImage)]
		DjVu = 64,

		[Description("Digital Imaging and Communications in Medicine (DICOM)")]
		[FormatGroup(DocumentFormatGroup.ScannerImage)]
		Dcm = 65,

		#endregion

		#region Vector Image

		/// <summary>
		/// Vector image formats run 66 to 69, four members.
		/// </summary>
		[Description("PostScript (PS)")]
		[FormatGroup(DocumentFormatGroup.VectorImage)]
		Ps = 66,

		[Description("Scalable Vector Graphics (SVG)")]
		[FormatGroup(DocumentFormatGroup.VectorImage)]
		Svg = 67,

		[Description("Windows Enhanced Metafile (EMF)")]
		[FormatGroup(DocumentFormatGroup.VectorImage)]
		Emf = 68,

		[Description("Extensible Application Markup Language (XAML)")]
		[FormatGroup(DocumentFormatGroup.VectorImage)]
		Xaml = 69,

		#endregion

		#region Raster Image

		/// <summary>
		/// Raster image closes the enum with ten members, from Psd (70) to Dib (79), the highest
		/// value.
		/// </summary>
		[Description("Adobe Photoshop Document (PSD)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		Psd = 70,

		[Description("Joint Photographic Experts Group (JPEG)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		[FileExtension("jpeg")]
		[FileExtension("jpe")]
		[FileExtension("jfif")]
		Jpg = 71,

		/// <summary>
		/// Jp2 carries five FileExtension attributes, the most of any member.
		/// </summary>
		[Description("JPEG 2000 (JP2)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		[FileExtension("jpf")]
		[FileExtension("jpx")]
		[FileExtension("j2k")]
		[FileExtension("j2c")]
		[FileExtension("jpc")]
		Jp2 = 72,

		[Description("JPEG XR (HD Photo)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		[FileExtension("wdp")]
		[FileExtension("hdp")]
		Jxr = 73,

		[Description("Portable Network Graphics (PNG)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		Png = 74,

		[Description("Graphics Interchange Format (GIF)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		Gif = 75,

		[Description("WebP Image")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		WebP = 76,

		[Description("Bitmap Picture (BMP)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		Bmp = 77,

		[Description("Windows Metafile (WMF)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		Wmf = 78,

		[Description("Device Independent Bitmap (DIB)")]
		[FormatGroup(DocumentFormatGroup.RasterImage)]
		Dib = 79,

		#endregion
	}

	/// <summary>
	/// Group numbers 1 to 14 follow the region order of DocumentFormat. Like that enum, this one
	/// has no 0 member. Each Description gives the plural group label.
	/// </summary>
	public enum DocumentFormatGroup
	{
		[Description("Portable Formats")]
		Portable = 1,

		[Description("Word Processing Formats")]
		WordProcessing = 2,

		[Description("Spreadsheet Formats")]
		Spreadsheet = 3,

		[Description("Presentation Formats")]
		Presentation = 4,

		[Description("Diagram Formats")]
		Diagram = 5,

		[Description("Project Management Formats")]
		ProjectManagement = 6,

		[Description("Email Formats")]
		Email = 7,

		[Description("Ebook Formats")]
		Ebook = 8,

		[Description("Markup Formats")]
		Markup = 9,

		[Description("Text Formats")]
		Text = 10,

		[Description("Cad Formats")]
		Cad = 11,

		[Description("Scanner Image Formats")]
		ScannerImage = 12,

		[Description("Vector Image Formats")]
		VectorImage = 13,

		/// <summary>
		/// RasterImage (14) is the last group. A new group needs the value 15 and matching
		/// FormatGroup attributes on its formats.
		/// </summary>
		[Description("Raster Image Formats")]
		RasterImage = 14
	}
}
