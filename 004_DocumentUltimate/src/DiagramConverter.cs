/*
 * Adapts a diagram library to the converter framework, so diagram files can be loaded and then
 * written out in other formats. Load wraps the input in a conversion context and builds the
 * library Document. It picks the library's load format from the input format. Save reuses that
 * same context and document, so Load must run first. Save first builds format-specific save
 * options. SVG and single-page raster formats are then written one file per page through
 * SavePages, while every other format goes out as one output through SaveToContext.
 */
using DiagramEngine;
using GleamTech.DocumentUltimate;
using System.IO;

[Engine(GleamTech.DocumentUltimate.DocumentEngine.Diagram)]
internal class DiagramConverter : EngineProviderBase
{
	/// <summary>
	/// Created in Load and given its output side in Save; it carries input and output between the
	/// two calls.
	/// </summary>
	private GleamTech.DocumentUltimate.ConversionContext conversionContext;

	/// <summary>
	/// The loaded diagram, set by whichever loader callback runs in Load; Save reads it and Dispose
	/// clears it.
	/// </summary>
	private Document document;

	public override bool SupportsLoad(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		// Subtracting 37 and comparing as unsigned accepts exactly the enum values 37 through 49
		// inclusive: a value below 37 wraps to a huge unsigned number and fails, e.g. 36 - 37
		// becomes 4294967295.
		if ((uint)(format - 37) <= 12u)
		{
			return true;
		}
		return false;
	}

	public override bool SupportsSave(GleamTech.DocumentUltimate.DocumentFormat format)
	{
		// These 19 targets must match what Save and GetOutputFileFormat can handle; a format
		// listed here but mapped nowhere else would fall through to the Vsdx default.
		switch (format)
		{
		case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
		case GleamTech.DocumentUltimate.DocumentFormat.Emf:
		case GleamTech.DocumentUltimate.DocumentFormat.Gif:
		case GleamTech.DocumentUltimate.DocumentFormat.Html:
		case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
		case GleamTech.DocumentUltimate.DocumentFormat.Pdf:
		case GleamTech.DocumentUltimate.DocumentFormat.Png:
		case GleamTech.DocumentUltimate.DocumentFormat.Svg:
		case GleamTech.DocumentUltimate.DocumentFormat.Tif:
		case GleamTech.DocumentUltimate.DocumentFormat.Vdx:
		case GleamTech.DocumentUltimate.DocumentFormat.Vsdm:
		case GleamTech.DocumentUltimate.DocumentFormat.Vsdx:
		case GleamTech.DocumentUltimate.DocumentFormat.Vssm:
		case GleamTech.DocumentUltimate.DocumentFormat.Vssx:
		case GleamTech.DocumentUltimate.DocumentFormat.Vstm:
		case GleamTech.DocumentUltimate.DocumentFormat.Vstx:
		case GleamTech.DocumentUltimate.DocumentFormat.Vsx:
		case GleamTech.DocumentUltimate.DocumentFormat.Vtx:
		case GleamTech.DocumentUltimate.DocumentFormat.Xps:
			return true;
		default:
			return false;
		}
	}

	public override void Load(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		conversionContext = new GleamTech.DocumentUltimate.ConversionContext
		{
			InputContext = inputContext
		};
		// The base helper gets both a path-based and a stream-based builder; both pass the same
		// load options, which are derived from the input format.
		LoadFromContext(conversionContext, delegate(string path)
		{
			document = new Document(path, GetLoadOptions(inputContext));
		}, delegate(Stream stream)
		{
			document = new Document(stream, GetLoadOptions(inputContext));
		});
	}

	public override string[] Save(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		conversionContext.OutputContext = outputContext;
		// Null for every format without a case in GetOutputOptions (PDF, HTML, XPS and the Visio
		// formats), which drives the fallback in the default branch below.
		SaveOptions2 options = GetOutputOptions(outputContext);
		switch (outputContext.Format)
		{
		case GleamTech.DocumentUltimate.DocumentFormat.Svg:
		{
			// The cast holds because GetOutputOptions creates an SvgSaveOptions2 for Svg.
			SvgSaveOptions2 svgOptions = (SvgSaveOptions2)options;
			return SavePages(conversionContext, new PageRange("all"), document.Pages.Count, delegate(int pageNumber, string path)
			{
				// Pages are numbered from 1 here but indexed from 0 by the library, so page 3
				// saves with PageIndex 2; the one options object is reset before every save, so
				// each call must set it first.
				svgOptions.PageIndex = pageNumber - 1;
				document.Save(path, svgOptions);
			}, delegate(int pageNumber, Stream stream)
			{
				svgOptions.PageIndex = pageNumber - 1;
				document.Save(stream, svgOptions);
			});
		}
		case GleamTech.DocumentUltimate.DocumentFormat.Bmp:
		case GleamTech.DocumentUltimate.DocumentFormat.Emf:
		case GleamTech.DocumentUltimate.DocumentFormat.Gif:
		case GleamTech.DocumentUltimate.DocumentFormat.Jpg:
		case GleamTech.DocumentUltimate.DocumentFormat.Png:
		{
			// These five formats get PageCount = 1 in GetOutputOptions, so each call writes one
			// page image; TIFF is not here and goes through the default branch as a single output.
			ImageSaveOptions4 imageOptions = (ImageSaveOptions4)options;
			return SavePages(conversionContext, new PageRange("all"), document.Pages.Count, delegate(int pageNumber, string path)
			{
				imageOptions.PageIndex = pageNumber - 1;
				document.Save(path, imageOptions);
			}, delegate(int pageNumber, Stream stream)
			{
				imageOptions.PageIndex = pageNumber - 1;
				document.Save(stream, imageOptions);
			});
		}
		default:
			// One output for the whole document: explicit options are used when they were built
			// (TIFF), otherwise only the mapped library format is passed.
			return SaveToContext(conversionContext, delegate(string path)
			{
				if (options != null)
				{
					document.Save(path, options);
				}
				else
				{
					document.Save(path, GetOutputFileFormat(outputContext));
				}
			}, delegate(Stream stream)
			{
				if (options != null)
				{
					document.Save(stream, options);
				}
				else
				{
					document.Save(stream, GetOutputFileFormat(outputContext));
				}
			});
		}
	}

	public override void Dispose()
	{
		// Only drops the reference; a Save after this would find no document.
		document = null;
	}

	private static DiagramKind GetInputFileFormat(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		// Any format not listed, including ones SupportsLoad accepts but this switch lacks, is
		// read as Vsdx.
		return inputContext.Format switch
		{
			GleamTech.DocumentUltimate.DocumentFormat.Vsdx => DiagramKind.Vsdx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vsdm => DiagramKind.Vsdm, 
			GleamTech.DocumentUltimate.DocumentFormat.Vstx => DiagramKind.Vstx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vstm => DiagramKind.Vstm, 
			GleamTech.DocumentUltimate.DocumentFormat.Vssx => DiagramKind.Vssx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vssm => DiagramKind.Vssm, 
			GleamTech.DocumentUltimate.DocumentFormat.Vdx => DiagramKind.Vdx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vsx => DiagramKind.Vsx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vtx => DiagramKind.Vtx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vsd => DiagramKind.Vsd, 
			GleamTech.DocumentUltimate.DocumentFormat.Vss => DiagramKind.Vss, 
			GleamTech.DocumentUltimate.DocumentFormat.Vst => DiagramKind.Vst, 
			GleamTech.DocumentUltimate.DocumentFormat.Vdw => DiagramKind.Vdw, 
			_ => DiagramKind.Vsdx, 
		};
	}

	private static DiagramLoadOptions GetLoadOptions(GleamTech.DocumentUltimate.InputContext inputContext)
	{
		return new DiagramLoadOptions(GetInputFileFormat(inputContext));
	}

	private static SaveFileFormat GetOutputFileFormat(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		// Names differ for two formats (Tif to Tiff, Jpg to Jpeg); unlisted formats fall back to
		// Vsdx.
		return outputContext.Format switch
		{
			GleamTech.DocumentUltimate.DocumentFormat.Vsdx => SaveFileFormat.Vsdx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vsdm => SaveFileFormat.Vsdm, 
			GleamTech.DocumentUltimate.DocumentFormat.Vstx => SaveFileFormat.Vstx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vstm => SaveFileFormat.Vstm, 
			GleamTech.DocumentUltimate.DocumentFormat.Vssx => SaveFileFormat.Vssx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vssm => SaveFileFormat.Vssm, 
			GleamTech.DocumentUltimate.DocumentFormat.Vdx => SaveFileFormat.Vdx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vsx => SaveFileFormat.Vsx, 
			GleamTech.DocumentUltimate.DocumentFormat.Vtx => SaveFileFormat.Vtx, 
			GleamTech.DocumentUltimate.DocumentFormat.Pdf => SaveFileFormat.Pdf, 
			GleamTech.DocumentUltimate.DocumentFormat.Xps => SaveFileFormat.Xps, 
			GleamTech.DocumentUltimate.DocumentFormat.Html => SaveFileFormat.Html, 
			GleamTech.DocumentUltimate.DocumentFormat.Tif => SaveFileFormat.Tiff, 
			GleamTech.DocumentUltimate.DocumentFormat.Svg => SaveFileFormat.Svg, 
			GleamTech.DocumentUltimate.DocumentFormat.Emf => SaveFileFormat.Emf, 
			GleamTech.DocumentUltimate.DocumentFormat.Jpg => SaveFileFormat.Jpeg, 
			GleamTech.DocumentUltimate.DocumentFormat.Png => SaveFileFormat.Png, 
			GleamTech.DocumentUltimate.DocumentFormat.Gif => SaveFileFormat.Gif, 
			GleamTech.DocumentUltimate.DocumentFormat.Bmp => SaveFileFormat.Bmp, 
			_ => SaveFileFormat.Vsdx, 
		};
	}

	private static SaveOptions2 GetOutputOptions(GleamTech.DocumentUltimate.OutputContext outputContext)
	{
		// Image resolution comes from the caller's ImageOutputOptions when Options is one,
		// otherwise from a fresh default instance, and is narrowed to float. Only TIFF leaves
		// PageCount unset, keeping it out of the per-page path in Save.
		SaveOptions2 options = outputContext.Format switch
		{
			GleamTech.DocumentUltimate.DocumentFormat.Svg => new SvgSaveOptions2(), 
			GleamTech.DocumentUltimate.DocumentFormat.Tif => new ImageSaveOptions4(GetOutputFileFormat(outputContext))
			{
				Resolution = (float)(outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions()).Resolution
			}, 
			GleamTech.DocumentUltimate.DocumentFormat.Bmp => new ImageSaveOptions4(GetOutputFileFormat(outputContext))
			{
				PageCount = 1,
				Resolution = (float)(outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions()).Resolution
			}, 
			GleamTech.DocumentUltimate.DocumentFormat.Emf => new ImageSaveOptions4(GetOutputFileFormat(outputContext))
			{
				PageCount = 1,
				Resolution = (float)(outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions()).Resolution
			}, 
			GleamTech.DocumentUltimate.DocumentFormat.Jpg => new ImageSaveOptions4(GetOutputFileFormat(outputContext))
			{
				PageCount = 1,
				Resolution = (float)(outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions()).Resolution
			}, 
			GleamTech.DocumentUltimate.DocumentFormat.Png => new ImageSaveOptions4(GetOutputFileFormat(outputContext))
			{
				PageCount = 1,
				Resolution = (float)(outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions()).Resolution
			}, 
			GleamTech.DocumentUltimate.DocumentFormat.Gif => new ImageSaveOptions4(GetOutputFileFormat(outputContext))
			{
				PageCount = 1,
				Resolution = (float)(outputContext.Options as GleamTech.DocumentUltimate.ImageOutputOptions ?? new GleamTech.DocumentUltimate.ImageOutputOptions()).Resolution
			}, 
			_ => null, 
		};
		// Null means no special options; Save then saves by format alone.
		return options;
	}
}
