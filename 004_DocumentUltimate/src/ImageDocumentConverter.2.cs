/*
 * Loads raster, vector and multipage image formats into one RasterImage field and writes them to
 * other image formats or to PDF. Load builds a ConversionContext and picks a loader by input
 * format. Save must follow Load, since it reuses that context and the loaded image. For TIFF,
 * DICOM, PSD and WebP input, PDF output is built by rendering pages to GDI bitmaps and passing
 * them to PageWriter. Every other conversion uses CreateSaveOptions and the image's own Save. When
 * the target format holds only one page, TIFF, DjVu and DICOM input is written as one file per
 * page.
 */
using System;
using System.Linq;
using GleamTech.DocumentUltimate;
using GleamTech.IO;

[EngineNamespace(DocumentEngine.Imaging)]
class ImageDocumentConverter : DocumentConverter
{
	public override bool SupportsLoad(DocumentFormat format)
	{
		switch (format)
		{
			case DocumentFormat.Tif:
			case DocumentFormat.DjVu:
			case DocumentFormat.Dcm:
			case DocumentFormat.Svg:
			case DocumentFormat.Emf:
			case DocumentFormat.Psd:
			case DocumentFormat.Jpg:
			case DocumentFormat.Jp2:
			case DocumentFormat.Png:
			case DocumentFormat.Gif:
			case DocumentFormat.WebP:
			case DocumentFormat.Bmp:
			case DocumentFormat.Wmf:
				return true;
		}

		return false;
	}

	public override bool SupportsSave(DocumentFormat format)
	{
		switch (format)
		{
			case DocumentFormat.Pdf:
			case DocumentFormat.Tif:
			case DocumentFormat.Svg:
			case DocumentFormat.Psd:
			case DocumentFormat.Jpg:
			case DocumentFormat.Jp2:
			case DocumentFormat.Png:
			case DocumentFormat.Gif:
			case DocumentFormat.WebP:
			case DocumentFormat.Bmp:
			case DocumentFormat.Wmf:
				return true;
		}

		return false;
	}

	/// <summary>
	/// A Pdf, Svg or Wmf target accepts only the inputs listed under it. For example, Png to Pdf
	/// returns false here even though each format is supported on its own. Every other target
	/// defers to the base rule.
	/// </summary>
	public override bool CanConvertFormat(DocumentFormat loadFormat, DocumentFormat saveFormat)
	{
		switch (saveFormat)
		{
			case DocumentFormat.Pdf:
				switch (loadFormat)
				{
					case DocumentFormat.Tif:
					case DocumentFormat.DjVu:
					case DocumentFormat.Dcm:
					case DocumentFormat.Svg:
					case DocumentFormat.Emf:
					case DocumentFormat.Psd:
					case DocumentFormat.Wmf:
					case DocumentFormat.WebP:
						return true;
				}
				return false;
			case DocumentFormat.Svg:
				switch (loadFormat)
				{
					case DocumentFormat.Svg:
					case DocumentFormat.Emf:
					case DocumentFormat.Wmf:
						return true;
				}
				return false;
			case DocumentFormat.Wmf:
				switch (loadFormat)
				{
					case DocumentFormat.Emf:
					case DocumentFormat.Wmf:
						return true;
				}
				return false;
			default:
				return base.CanConvertFormat(loadFormat, saveFormat);
		}
	}

	public override void Load(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
	{
		_conversionContext = new ConversionContext
		{
			InputFile = inputFile,
			InputOptions = inputOptions,
			InputHandler = inputHandler
		};

		switch (inputOptions.Format)
		{
			case DocumentFormat.Emf:
			case DocumentFormat.Gif:
			case DocumentFormat.Wmf:
				// Emf, Gif and Wmf go through the generic RasterImage.Load and use the stream as
				// given.
				Load(_conversionContext, path => _image = RasterImage.Load(path), stream => _image = RasterImage.Load(stream));
				break;
			case DocumentFormat.Tif:
			case DocumentFormat.DjVu:
				// Tif and DjVu streams are first passed through ToMemoryStream, as are Dcm streams
				// below.
				Load(_conversionContext, path => _image = RasterImage.Load(path), stream => _image = RasterImage.Load(stream.ToMemoryStream()));
				break;
			case DocumentFormat.Dcm:
				Load(_conversionContext, path => _image = new DicomDocument(path), stream => _image = new DicomDocument(stream.ToMemoryStream()));
				break;
			case DocumentFormat.Svg:
				Load(_conversionContext, path => _image = new SvgDocument(path), stream => _image = new SvgDocument(stream));
				break;
			case DocumentFormat.Psd:
				Load(_conversionContext, path => _image = new PsdDocument(path), stream => _image = new PsdDocument(stream));
				break;
			case DocumentFormat.Jpg:
				Load(_conversionContext, path => _image = new JpegImage(path), stream => _image = new JpegImage(stream));
				break;
			case DocumentFormat.Jp2:
				Load(_conversionContext, path => _image = new Jpeg2000Image(path), stream => _image = new Jpeg2000Image(stream));
				break;
			case DocumentFormat.Png:
				Load(_conversionContext, path => _image = new PngImage(path), stream => _image = new PngImage(stream));
				break;
			case DocumentFormat.WebP:
				Load(_conversionContext, path => _image = new WebPImage(path), stream => _image = new WebPImage(stream));
				break;
			case DocumentFormat.Bmp:
				// Bmp is loaded as a RasterCanvas, not as a dedicated BMP type.
				Load(_conversionContext, path => _image = new RasterCanvas(path), stream => _image = new RasterCanvas(stream));
				break;
		}
	}

	public override string[] Save(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
	{
		var conversionContext = _conversionContext;
		conversionContext.OutputFile = outputFile;
		conversionContext.OutputOptions = outputOptions;
		conversionContext.OutputHandler = outputHandler;

		// Only Dcm, Tif, Psd and WebP inputs are handled here. Other PDF sources such as Svg, Emf,
		// Wmf and DjVu fall through and use PdfOptions from CreateSaveOptions.
		if (outputOptions.Format == DocumentFormat.Pdf)
		{
			switch (conversionContext.InputOptions.Format)
			{
				case DocumentFormat.Dcm:
					var dicomImage = (DicomDocument) _image;
					// ToList renders every page to a bitmap before writing. That way the finally
					// block can dispose each bitmap whether the write succeeds or throws.
					var dicomPngImages = dicomImage.DicomPages.Select(dicomPage => RenderDicomPage(dicomPage)).ToList();

					try
					{
						return Save(conversionContext, path => PageWriter.ConvertImagesToPdf(dicomPngImages, path), stream => PageWriter.ConvertImagesToPdf(dicomPngImages, stream));
					}
					finally
					{
						foreach (var dicomPngImage in dicomPngImages)
							dicomPngImage.Dispose();
					}
				case DocumentFormat.Tif:
					var tifImage = (TiffImage) _image;
					// Each TIFF frame is rendered to its own bitmap, so a 3-frame TIFF becomes a
					// 3-page PDF.
					var tifPngImages = tifImage.Frames.Select(tifFrame => RenderTiffFrame(tifFrame)).ToList();

					try
					{
						return Save(conversionContext, path => PageWriter.ConvertImagesToPdf(tifPngImages, path), stream => PageWriter.ConvertImagesToPdf(tifPngImages, stream));
					}
					finally
					{
						foreach (var tifPngImage in tifPngImages)
							tifPngImage.Dispose();
					}
				case DocumentFormat.Psd:
				case DocumentFormat.WebP:
					// PSD and WebP are treated as one image, giving a single-page PDF.
					var gdiImage = (System.Drawing.Bitmap) GdiImageConverter.ToGdiImage(_image);
					try
					{
						return Save(conversionContext, path => PageWriter.ConvertImagesToPdf(new[] { gdiImage }, path), stream => PageWriter.ConvertImagesToPdf(new[] { gdiImage }, stream));
					}
					finally
					{
						gdiImage.Dispose();
					}
			}
		}

		// A single options object is built once and shared by every per-page save below.
		var saveOptions = CreateSaveOptions(_image, conversionContext.InputOptions, outputOptions);

		// For a single-page target such as Png, multipage input is split. For example, a 3-frame
		// TIFF gives SavePages a count of 3. The callback maps page numbers 1 to 3 onto Frames[0]
		// to Frames[2] by setting the active frame before each save.
		if (!SupportsMultiPageSave(outputOptions.Format))
		{
			switch (conversionContext.InputOptions.Format)
			{
				case DocumentFormat.Tif:
					var tifImage = (TiffImage) _image;
					return SavePages(conversionContext, new PageRange("all"), tifImage.Frames.Length, (pageNumber, path) =>
					{
						tifImage.ActiveFrame = tifImage.Frames[pageNumber - 1];
						tifImage.Save(path, saveOptions);
					}, (pageNumber, stream) =>
					{
						tifImage.ActiveFrame = tifImage.Frames[pageNumber - 1];
						tifImage.Save(stream, saveOptions);
					});
				case DocumentFormat.DjVu:
					var djVuImage = (DjVuDocument) _image;
					return SavePages(conversionContext, new PageRange("all"), djVuImage.Pages.Length, (pageNumber, path) =>
					{
						djVuImage.ActivePage = djVuImage.Pages[pageNumber - 1];
						djVuImage.Save(path, saveOptions);
					}, (pageNumber, stream) =>
					{
						djVuImage.ActivePage = djVuImage.Pages[pageNumber - 1];
						djVuImage.Save(stream, saveOptions);
					});
				case DocumentFormat.Dcm:
					var dicomImage = (DicomDocument) _image;
					return SavePages(conversionContext, new PageRange("all"), dicomImage.DicomPages.Length, (pageNumber, path) =>
					{
						dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1];
						dicomImage.Save(path, saveOptions);
					}, (pageNumber, stream) =>
					{
						dicomImage.ActivePage = dicomImage.DicomPages[pageNumber - 1];
						dicomImage.Save(stream, saveOptions);
					});
			}
		}

		// Any remaining case saves the whole image once. This includes multipage input going to a
		// multipage format.
		return Save(conversionContext, path => _image.Save(path, saveOptions), stream => _image.Save(stream, saveOptions));
	}

	public override void Dispose()
	{
		if (_image != null)
		{
			_image.Dispose();
			_image = null;
		}
	}

	private RasterImage _image;

	private ConversionContext _conversionContext;

	/// <summary>
	/// Picks the save options type by output format and throws for any format that has no options
	/// type here. Vector inputs (Svg, Emf, Wmf) get rasterization options whose page size equals
	/// the image's width and height. DjVu input gets multipage options. Resolution comes from
	/// ImageOutputOptions, or from a fresh default instance when outputOptions is not that type.
	/// The same value is used for both the horizontal and the vertical axis.
	/// </summary>
	private static ImageSaveOptions CreateSaveOptions(RasterImage image, InputOptions inputOptions, OutputOptions outputOptions)
	{
		ImageSaveOptions saveOptions;
		switch (outputOptions.Format)
		{
			case DocumentFormat.Pdf:
				saveOptions = new ImagingEngine.ImageOptions.PdfOptions();
				break;
			case DocumentFormat.Tif:
				saveOptions = new TiffSaveOptions(TiffCompression.Lzw);
				break;
			case DocumentFormat.Svg:
				saveOptions = new ImagingEngine.ImageOptions.SvgOptions();
				break;
			case DocumentFormat.Psd:
				saveOptions = new PsdSaveOptions();
				break;
			case DocumentFormat.Jpg:
				saveOptions = new JpegSaveOptions();
				break;
			case DocumentFormat.Jp2:
				saveOptions = new Jpeg2000SaveOptions { Codec = Jpeg2000Codec.Jp2 };
				break;
			case DocumentFormat.Png:
				saveOptions = new PngSaveOptions();
				break;
			case DocumentFormat.Gif:
				saveOptions = new GifSaveOptions();
				break;
			case DocumentFormat.WebP:
				saveOptions = new WebPSaveOptions();
				break;
			case DocumentFormat.Bmp:
				saveOptions = new BmpSaveOptions();
				break;
			case DocumentFormat.Wmf:
				saveOptions = new WmfSaveOptions();
				break;
			default:
				throw new Exception("Not supported image save format.");
		}

		switch (inputOptions.Format)
		{
			case DocumentFormat.Svg:
				saveOptions.VectorRasterizationOptions = new ImagingEngine.ImageOptions.SvgRasterizationOptions
				{
					PageWidth = image.Width,
					PageHeight = image.Height
				};
				break;
			case DocumentFormat.Emf:
				saveOptions.VectorRasterizationOptions = new ImagingEngine.ImageOptions.EmfRasterizationOptions
				{
					PageWidth = image.Width,
					PageHeight = image.Height
				};
				break;
			case DocumentFormat.Wmf:
				saveOptions.VectorRasterizationOptions = new ImagingEngine.ImageOptions.WmfRasterizationOptions
				{
					PageWidth = image.Width,
					PageHeight = image.Height
				};
				break;
			case DocumentFormat.DjVu:
				saveOptions.MultiPageOptions = new DjVuMultiPageOptions();
				break;
		}

		var imageOutputOptions = (outputOptions as ImageOutputOptions) ?? new ImageOutputOptions();

		saveOptions.ResolutionSettings = new ResolutionSettings(imageOutputOptions.Resolution, imageOutputOptions.Resolution);

		return saveOptions;
	}

	/// <summary>
	/// Decides in Save whether multipage input is written as one file or split into one file per
	/// page.
	/// </summary>
	private static bool SupportsMultiPageSave(DocumentFormat format)
	{
		switch (format)
		{
			case DocumentFormat.Pdf:
			case DocumentFormat.Tif:
			case DocumentFormat.DjVu:
			case DocumentFormat.Dcm:
				return true;
		}

		return false;
	}

	/// <summary>
	/// Draws a DICOM page unscaled at the origin onto a black-filled canvas of the same size, then
	/// converts the canvas to a GDI bitmap. The canvas is disposed here, and the caller owns and
	/// disposes the returned bitmap.
	/// </summary>
	private static System.Drawing.Bitmap RenderDicomPage(DicomPage dicomPage)
	{
		using (var canvas = new RasterCanvas(dicomPage.Width, dicomPage.Height))
		{
			var graphics = new ImageGraphics(canvas);
			graphics.FillRectangle(new SolidBrush(Color.Black), canvas.Bounds);
			graphics.DrawImageUnscaled(dicomPage, 0, 0);
			return (System.Drawing.Bitmap) GdiImageConverter.ToGdiImage(canvas);
		}
	}

	/// <summary>
	/// Copies a TIFF frame's pixels, over the frame's full bounds, into a canvas of the same size,
	/// then converts the canvas to a GDI bitmap that the caller must dispose.
	/// </summary>
	private static System.Drawing.Bitmap RenderTiffFrame(TiffFrame tifFrame)
	{
		using (var canvas = new RasterCanvas(tifFrame.Width, tifFrame.Height))
		{
			var pixels = ((IPixelAccess) tifFrame).LoadPixels(tifFrame.Bounds);
			((IPixelAccess) canvas).SavePixels(tifFrame.Bounds, pixels);
			return (System.Drawing.Bitmap) GdiImageConverter.ToGdiImage(canvas);
		}
	}
}
