/*
 * Converts CAD drawings into PDF, DXF or raster images. Load wraps the input in a
 * ConversionContext. It then builds an engine image that matches the input format, from either a
 * file path or a stream, and makes the image's default layout current. Save attaches the output
 * context to that same context and writes through one shared export routine. Load must run before
 * Save, because Save reads the context and image that Load stores. Rendering colours come from
 * CadInputOptions and are applied both to the PDF exporter and to the raster painter.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GleamTech.DocumentUltimate;

[Engine(DocumentEngine.Cad)]
internal class CadDocumentConverter : EngineProviderBase
{
	private CadImage _cadImage;

	private ConversionContext _conversionContext;

	public override bool SupportsLoad(DocumentFormat format)
	{
		// Casting to unsigned turns the range test into a single compare. Format values 61 to 63
		// give 0 to 2 and pass, while 60 gives -1, which wraps to a huge uint and fails.
		if ((uint)(format - 61) <= 2u)
		{
			return true;
		}
		return false;
	}

	public override bool SupportsSave(DocumentFormat format)
	{
		switch (format)
		{
		case DocumentFormat.Pdf:
		case DocumentFormat.Dxf:
		case DocumentFormat.Tif:
		case DocumentFormat.Jpg:
		case DocumentFormat.Png:
		case DocumentFormat.Gif:
		case DocumentFormat.Bmp:
			return true;
		default:
			return false;
		}
	}

	public override void Load(InputContext inputContext)
	{
		_conversionContext = new ConversionContext
		{
			InputContext = inputContext
		};
		// Both a path loader and a stream loader are supplied; either one replaces _cadImage with
		// an engine image chosen by the input format before it reads.
		LoadFromContext(_conversionContext, delegate(string path)
		{
			_cadImage = CreateCadImage(inputContext.Format);
			_cadImage.LoadFromFile(path);
		}, delegate(Stream stream)
		{
			_cadImage = CreateCadImage(inputContext.Format);
			_cadImage.LoadFromStream(stream);
		});
		// Fixes the default layout as current; the PDF export later exports only the current
		// layout.
		_cadImage.SetCurrentLayout(_cadImage.DefaultLayoutIndex);
	}

	public override string[] Save(OutputContext outputContext)
	{
		// Reuses the context built in Load, so the writers below see both the input options and
		// the output format.
		_conversionContext.OutputContext = outputContext;
		return SaveToContext(_conversionContext, WriteToFile, WriteToStream);
	}

	public override void Dispose()
	{
		// Nulling the field after disposal makes a repeated Dispose a no-op.
		if (_cadImage != null)
		{
			_cadImage.Dispose();
			_cadImage = null;
		}
	}

	private void WriteToFile(string path)
	{
		SaveCadImage(_cadImage, path, _conversionContext);
	}

	private void WriteToStream(Stream stream)
	{
		SaveCadImage(_cadImage, stream, _conversionContext);
	}

	private static CadImage CreateCadImage(DocumentFormat format)
	{
		switch (format)
		{
		case DocumentFormat.Dwg:
			return new DwgCadImage();
		case DocumentFormat.Dxf:
			return new CadImage();
		case DocumentFormat.Stl:
			return new StlCadImage();
		// Any format other than DWG, DXF or STL falls back to the generic image type.
		default:
			return new GenericCadImage();
		}
	}

	private static void SaveCadImage(CadImage cadImage, string path, ConversionContext conversionContext)
	{
		using FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
		SaveCadImage(cadImage, stream, conversionContext);
	}

	private static void SaveCadImage(CadImage cadImage, Stream stream, ConversionContext conversionContext)
	{
		switch (conversionContext.OutputContext.Format)
		{
		case DocumentFormat.Dxf:
			using (DxfExporter dxfExporter = new DxfExporter(cadImage))
			{
				dxfExporter.SaveToStream(stream);
				break;
			}
		case DocumentFormat.Pdf:
			using (PdfExporter pdfExporter = new PdfExporter(cadImage))
			{
				ApplyRenderSettings(conversionContext.InputContext.Options, pdfExporter.Settings);
				pdfExporter.Settings.LayoutsExportMode = LayoutsExportMode.CurrentLayout;
				// Scales so the larger drawing extent maps to 1085. For AbsWidth 2170 and
				// AbsHeight 1085, min(0.5, 1.0) gives 0.5.
				pdfExporter.Settings.XScale = Math.Min(1085.0 / cadImage.AbsWidth, 1085.0 / cadImage.AbsHeight);
				pdfExporter.SaveToStream(stream);
				break;
			}
		case DocumentFormat.Tif:
		case DocumentFormat.Jpg:
		case DocumentFormat.Png:
		case DocumentFormat.Gif:
		case DocumentFormat.Bmp:
		{
			// Output options that are missing or are not image options fall back to defaults.
			ImageOutputOptions imageOutputOptions = conversionContext.OutputContext.Options as ImageOutputOptions ?? new ImageOutputOptions();
			// Width and height use the same formula, so the render rectangle is square. At
			// Resolution 192 both become 1085 * 192 / 96 = 2170.
			double width = 1085.0 * imageOutputOptions.Resolution / 96.0;
			double height = 1085.0 * imageOutputOptions.Resolution / 96.0;
			ApplyRenderSettings(conversionContext.InputContext.Options, cadImage.Painter.Settings);
			cadImage.Painter.Settings.TTFSmoothing = TtfSmoothing.Enabled;
			cadImage.SaveToStream(stream, TiffImageHelper.GetImageFormat(conversionContext.OutputContext.Format), new CadRectangle(0.0, 0.0, width, height));
			break;
		}
		}
	}

	private static void ApplyRenderSettings(InputOptions inputOptions, CadRenderSettings settings)
	{
		// Input options that are absent or not CAD-specific fall back to a default
		// CadInputOptions.
		CadInputOptions cadInputOptions = inputOptions as CadInputOptions ?? new CadInputOptions();
		settings.BackgroundColor = cadInputOptions.RenderBackgroundColor.ToArgb();
		if (cadInputOptions.RenderForegroundColor.HasValue)
		{
			settings.DefaultColor = cadInputOptions.RenderForegroundColor.Value.ToArgb();
			settings.DrawMode = DrawMode.UserColor;
		}
		else
		{
			// With no explicit foreground, drawing uses the inverse of the background at full
			// alpha; a white background (255,255,255) yields black (0,0,0).
			Color color = Color.FromArgb(255, 255 - cadInputOptions.RenderBackgroundColor.R, 255 - cadInputOptions.RenderBackgroundColor.G, 255 - cadInputOptions.RenderBackgroundColor.B);
			settings.DefaultColor = color.ToArgb();
		}
		settings.BorderType = BorderType.None;
	}
}
