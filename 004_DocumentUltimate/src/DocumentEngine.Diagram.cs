/// <summary>
/// Converts diagram files between the diagram formats this engine accepts and a set of document,
/// vector and raster outputs. Load must run before Save2: it creates the conversion context and
/// keeps the loaded document in fields that Save2 then reads. On save, the requested format decides
/// the route. SVG and raster images are written one page at a time through SavePages. Every other
/// format is written once through SaveOutput, using either prepared save options or only a target
/// format enum mapped from the output format.
/// </summary>
[EngineName(GleamTech.DocumentUltimate.DocumentEngine.Diagram)]
internal class DiagramConverter : ConversionEngine
{
	/// <summary>
	/// Set by Load through the LoadInput callbacks and read by every save branch; Dispose only
	/// clears the reference.
	/// </summary>
	private LoadedDocument document;
	/// <summary>
	/// Created in Load and given its OutputContext in Save2, so calling Save2 before Load has
	/// nothing to write into.
	/// </summary>
	private GleamTech.DocumentUltimate.ConversionContext conversionContext;

	/// <summary>
	/// Only the thirteen diagram formats listed below can be loaded; the Convert overload for input
	/// formats maps each of them to its own file version.
	/// </summary>
	public override bool CanLoad(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		switch (format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdm:
			case GleamTech.DocumentUltimate.DocumentFormat.Vstx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vstm:
			case GleamTech.DocumentUltimate.DocumentFormat.Vssx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vssm:
			case GleamTech.DocumentUltimate.DocumentFormat.Vdx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vsx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vtx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vsd:
			case GleamTech.DocumentUltimate.DocumentFormat.Vss:
			case GleamTech.DocumentUltimate.DocumentFormat.Vst:
			case GleamTech.DocumentUltimate.DocumentFormat.Vdw:
				return true;

			default:
				return false;
		}
	}

	/// <summary>
	/// Vsd, Vss, Vst and Vdw can be loaded but not saved, so those files must be converted to
	/// another format.
	/// </summary>
	public override bool CanSave(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		switch (format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Pdf:
			case GleamTech.DocumentUltimate.DocumentFormat.Xps:
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdm:
			case GleamTech.DocumentUltimate.DocumentFormat.Vstx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vstm:
			case GleamTech.DocumentUltimate.DocumentFormat.Vssx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vssm:
			case GleamTech.DocumentUltimate.DocumentFormat.Vdx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vsx:
			case GleamTech.DocumentUltimate.DocumentFormat.Vtx:
			case GleamTech.DocumentUltimate.DocumentFormat.Html:
			case GleamTech.DocumentUltimate.DocumentFormat.Tif:
			case GleamTech.DocumentUltimate.DocumentFormat.Svg:
			case GleamTech.DocumentUltimate.DocumentFormat.Emf:
			case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
			case GleamTech.DocumentUltimate.DocumentFormat.Png:
			case GleamTech.DocumentUltimate.DocumentFormat.Gif:
			case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
				return true;

			default:
				return false;
		}
	}

	/// <summary>
	/// A new context is built on every Load, replacing any earlier one, before LoadInput picks the
	/// path or stream callback.
	/// </summary>
	public override void Load(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		conversionContext = new GleamTech.DocumentUltimate.ConversionContext
		{
			InputContext = inputContext
		};

		// Both callbacks build load options from the input format, so the engine is told the file
		// version and does not have to work it out from the content.
		LoadInput(conversionContext, path => document = new LoadedDocument(path, BuildLoadOptions(inputContext)), stream => document = new LoadedDocument(stream, BuildLoadOptions(inputContext)));
	}

	public override string[] Save2(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		// The save callbacks and SavePages read the context, so it must hold the current output
		// before any branch runs.
		conversionContext.OutputContext = outputContext;

		// Returns null for every format except Svg, Tif and the five raster image formats; the
		// default branch below relies on that null.
		var saveOptions = BuildSaveOptions(outputContext);

		switch (outputContext.Format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Svg:
				{
					var svgOptions = (SvgSaveOptions2)saveOptions;

					// Page range "all" with the document's page count gives one output per page,
					// so each save writes a single SVG page.
					return SavePages(conversionContext, new GleamTech.DocumentUltimate.PageRange("all"), document.Pages.Count, (pageNumber, path) =>
					{
						// SavePages numbers pages from 1, while PageIndex counts from 0, so page 3
						// is written with PageIndex 2; the same options object is changed again
						// for each page.
						svgOptions.PageIndex = pageNumber - 1;

						document.Save(path, (SaveOptions)svgOptions);
					}, (pageNumber, stream) =>
					{
						svgOptions.PageIndex = pageNumber - 1;

						document.Save(stream, (SaveOptions)svgOptions);
					});
				}

			case GleamTech.DocumentUltimate.DocumentFormat.Emf:
			case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
			case GleamTech.DocumentUltimate.DocumentFormat.Png:
			case GleamTech.DocumentUltimate.DocumentFormat.Gif:
			case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
				{
					// These options were built with PageCount 1, so each call writes only the page
					// selected by PageIndex.
					var imageOptions = (ImageSaveOptions)saveOptions;

					return SavePages(conversionContext, new GleamTech.DocumentUltimate.PageRange("all"), document.Pages.Count, (pageNumber, path) =>
					{
						// Same numbering shift as for SVG: page 1 becomes PageIndex 0.
						imageOptions.PageIndex = pageNumber - 1;

						document.Save(path, (SaveOptions)imageOptions);
					}, (pageNumber, stream) =>
					{
						imageOptions.PageIndex = pageNumber - 1;

						document.Save(stream, (SaveOptions)imageOptions);
					});
				}

			// Covers Pdf, Xps, Html, Tif and the saveable diagram formats. Tif reaches this branch
			// with non-null options, so it is written in a single call rather than per page.
			default:
				{
					return SaveOutput(conversionContext, path =>
					{
						// With no prepared options, only the mapped target format is passed to the
						// engine.
						if (saveOptions != null)
							document.Save(path, saveOptions);
						else
							document.Save(path, Convert(outputContext));
					}, stream =>
					{
						if (saveOptions != null)
							document.Save(stream, saveOptions);
						else
							document.Save(stream, Convert(outputContext));
					});
				}
		}
	}

	/// <summary>
	/// Only drops the reference and does not call any dispose method on the document.
	/// </summary>
	public override void Dispose()
	{
		document = null;
	}

	private static VisioLoadOptions BuildLoadOptions(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		var nativeFormat = Convert(inputContext);

		var loadOptions = new VisioLoadOptions(nativeFormat);

		return loadOptions;
	}

	/// <summary>
	/// Any format not listed falls back to Vsdx, but CanLoad lets through only listed formats.
	/// </summary>
	private static VisioFileVersion Convert(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		switch (inputContext.Format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdx: return VisioFileVersion.Vsdx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdm: return VisioFileVersion.Vsdm;
			case GleamTech.DocumentUltimate.DocumentFormat.Vstx: return VisioFileVersion.Vstx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vstm: return VisioFileVersion.Vstm;
			case GleamTech.DocumentUltimate.DocumentFormat.Vssx: return VisioFileVersion.Vssx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vssm: return VisioFileVersion.Vssm;
			case GleamTech.DocumentUltimate.DocumentFormat.Vdx: return VisioFileVersion.Vdx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vsx: return VisioFileVersion.Vsx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vtx: return VisioFileVersion.Vtx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vsd: return VisioFileVersion.Vsd;
			case GleamTech.DocumentUltimate.DocumentFormat.Vss: return VisioFileVersion.Vss;
			case GleamTech.DocumentUltimate.DocumentFormat.Vst: return VisioFileVersion.Vst;
			case GleamTech.DocumentUltimate.DocumentFormat.Vdw: return VisioFileVersion.Vdw;

			default: return VisioFileVersion.Vsdx;
		}
	}

	/// <summary>
	/// Tif maps to Tiff and Jpg to Jpeg. Formats not listed, including the load-only diagram
	/// formats, fall back to Vsdx.
	/// </summary>
	private static global::DiagramEngine.SaveFileFormat Convert(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		switch (outputContext.Format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdx: return global::DiagramEngine.SaveFileFormat.Vsdx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vsdm: return global::DiagramEngine.SaveFileFormat.Vsdm;
			case GleamTech.DocumentUltimate.DocumentFormat.Vstx: return global::DiagramEngine.SaveFileFormat.Vstx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vstm: return global::DiagramEngine.SaveFileFormat.Vstm;
			case GleamTech.DocumentUltimate.DocumentFormat.Vssx: return global::DiagramEngine.SaveFileFormat.Vssx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vssm: return global::DiagramEngine.SaveFileFormat.Vssm;
			case GleamTech.DocumentUltimate.DocumentFormat.Vdx: return global::DiagramEngine.SaveFileFormat.Vdx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vsx: return global::DiagramEngine.SaveFileFormat.Vsx;
			case GleamTech.DocumentUltimate.DocumentFormat.Vtx: return global::DiagramEngine.SaveFileFormat.Vtx;
			case GleamTech.DocumentUltimate.DocumentFormat.Pdf: return global::DiagramEngine.SaveFileFormat.Pdf;
			case GleamTech.DocumentUltimate.DocumentFormat.Xps: return global::DiagramEngine.SaveFileFormat.Xps;
			case GleamTech.DocumentUltimate.DocumentFormat.Html: return global::DiagramEngine.SaveFileFormat.Html;
			case GleamTech.DocumentUltimate.DocumentFormat.Tif: return global::DiagramEngine.SaveFileFormat.Tiff;
			case GleamTech.DocumentUltimate.DocumentFormat.Svg: return global::DiagramEngine.SaveFileFormat.Svg;
			case GleamTech.DocumentUltimate.DocumentFormat.Emf: return global::DiagramEngine.SaveFileFormat.Emf;
			case GleamTech.DocumentUltimate.DocumentFormat.Jpg: return global::DiagramEngine.SaveFileFormat.Jpeg;
			case GleamTech.DocumentUltimate.DocumentFormat.Png: return global::DiagramEngine.SaveFileFormat.Png;
			case GleamTech.DocumentUltimate.DocumentFormat.Gif: return global::DiagramEngine.SaveFileFormat.Gif;
			case GleamTech.DocumentUltimate.DocumentFormat.Bmp: return global::DiagramEngine.SaveFileFormat.Bmp;

			default: return global::DiagramEngine.SaveFileFormat.Vsdx;
		}
	}

	private static SaveOptions BuildSaveOptions(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		switch (outputContext.Format)
		{
			case GleamTech.DocumentUltimate.DocumentFormat.Svg:
				return new SvgSaveOptions2();

			// Missing or non-image output options are replaced by a fresh ImageOutputOptions, so
			// its default Resolution applies.
			case GleamTech.DocumentUltimate.DocumentFormat.Tif:
				{
					var saveOptions = outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions();

					// No PageCount is set here, unlike the single-image formats below.
					return new ImageSaveOptions(Convert(outputContext))
					{
						Resolution = (float)saveOptions.Resolution
					};
				}

			case GleamTech.DocumentUltimate.DocumentFormat.Emf:
			case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
			case GleamTech.DocumentUltimate.DocumentFormat.Png:
			case GleamTech.DocumentUltimate.DocumentFormat.Gif:
			case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
				{
					var saveOptions = outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions();

					// PageCount 1 pairs with the PageIndex set in each SavePages callback, so one
					// image is written per page.
					return new ImageSaveOptions(Convert(outputContext))
					{
						PageCount = 1,
						Resolution = (float)saveOptions.Resolution
					};
				}

			default:
				return null;
		}
	}
}
