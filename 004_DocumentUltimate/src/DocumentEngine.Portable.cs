/*
 * Converts documents by loading every supported input (PDF, the XPS family, one named Pptx case,
 * EMF, TIFF and single-image formats) into one in-memory PdfDocument, then writing that document
 * out in the requested format. The static constructor points the engine's temp and cache folders
 * at a product temp path before initializing the engine, once per type. LoadInput must run before
 * SaveOutput: it creates both the shared ConversionContext and pdfDoc, and SaveOutput adds the
 * output fields to that context. Watermark, security and linearization helpers apply only when
 * saving PDF. Dispose releases the working document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using GleamTech;
using GleamTech.IO;
using GleamTech.DocumentUltimate;

[DocumentEngine(DocumentEngine.Portable)]
internal class PortableDocumentConverter : ConverterBase
{
	#region Static Members

	#region All Formats
	/// <summary>
	/// Runs once before the type is first used; a failure is logged and rethrown, so later uses of
	/// the type fail with TypeInitializationException.
	/// </summary>
	static PortableDocumentConverter()
	{
		try
		{
			Initialize();
		}
		catch (Exception exception)
		{
			Debugger.Log(0, "Error", "DocumentConverter Initialize Error: " + exception);
			throw;
		}
	}

	/// <summary>
	/// NoInlining keeps Initialize a separate method, so it appears as its own frame in the logged
	/// exception's stack trace.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void Initialize()
	{
		var tempPath = TemporaryPath.Get(DocumentUltimateConfiguration.AssemblyInfo.Product);

		using (TemporaryPath.GetContext())
		{
			// Failures while creating the folder or setting the paths are only logged as warnings,
			// and engine initialization still runs afterwards.
			try
			{
				Directory.CreateDirectory((string)tempPath);
				EngineConfiguration.SetTempPath((string)tempPath);
				EngineConfiguration.SetPersistentCachePath((string)tempPath);
			}
			catch (Exception exception)
			{
				Debugger.Log(0, "Warning",
					"DocumentConverter Initialize Warning: " + exception);
			}

			//Do the actual initialization after we setting the temp folder.
			EngineConfiguration.Initialize();
		}
	}
	#endregion All Formats
	#endregion

	#region Instance Members

	#region All Formats
	/// <summary>
	/// The single working document, created by LoadInput and read by every SaveOutput branch. It is
	/// released by Dispose, or by the PDF save that overwrites its own source file.
	/// </summary>
	PdfDocument pdfDoc;

	/// <summary>
	/// Created fresh by LoadInput; SaveOutput only sets its output fields, so calling SaveOutput
	/// first would dereference null.
	/// </summary>
	ConversionContext context;

	/// <summary>
	/// Only the listed formats return true; every other format is reported as non-raster.
	/// </summary>
	public override bool IsRasterFormat(DocumentFormat format)
	{
		switch (format)
		{
			case DocumentFormat.Pdf:
			case DocumentFormat.Xps:
			case DocumentFormat.Oxps:
			case DocumentFormat.Xpz:
			case DocumentFormat.Tif:
			case DocumentFormat.Emf:
			case DocumentFormat.Jpg:
			case DocumentFormat.Jp2:
			case DocumentFormat.Jxr:
			case DocumentFormat.Png:
			case DocumentFormat.Gif:
			case DocumentFormat.Bmp:
			case DocumentFormat.Wmf:
			case DocumentFormat.Dib:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Only the listed formats return true; every other format is reported as non-paginated.
	/// </summary>
	public override bool IsPaginatedFormat(DocumentFormat format)
	{
		switch (format)
		{
			case DocumentFormat.Pdf:
			case DocumentFormat.Xps:
			case DocumentFormat.Oxps:
			case DocumentFormat.Xpz:
			case DocumentFormat.Epub:
			case DocumentFormat.Web:
			case DocumentFormat.Txt:
			case DocumentFormat.Tif:
			case DocumentFormat.Svg:
			case DocumentFormat.Emf:
			case DocumentFormat.Jpg:
			case DocumentFormat.Png:
			case DocumentFormat.Bmp:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// For text, SVG, EMF, JPG, PNG and BMP output, only PDF and XPS-family input is accepted here.
	/// For example, Png to Png returns false without asking the base class. Every other output
	/// format defers to the base rule.
	/// </summary>
	public override bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
	{
		switch (saveFormat)
		{
			case DocumentFormat.Txt:
			case DocumentFormat.Svg:
			case DocumentFormat.Emf:
			case DocumentFormat.Jpg:
			case DocumentFormat.Png:
			case DocumentFormat.Bmp:
				switch (loadFormat)
				{
					case DocumentFormat.Pdf:
					case DocumentFormat.Xps:
					case DocumentFormat.Oxps:
					case DocumentFormat.Xpz:
						return true;
					default:
						return false;
				}

			default:
				return base.CanConvert(loadFormat, saveFormat);
		}
	}

	/// <summary>
	/// Each format case passes the inherited LoadInput two callbacks, one taking a path and one
	/// taking a stream; which one runs is left to that helper. A format not listed leaves pdfDoc
	/// unchanged.
	/// </summary>
	public override void LoadInput(string inputFile, InputOptions inputOptions, IInputHandler inputHandler)
	{
		context = new ConversionContext
		{
			InputFile = inputFile,
			InputOptions = inputOptions,
			InputHandler = inputHandler
		};

		switch (inputOptions.Format)
		{
			case DocumentFormat.Pdf:
				LoadInput(context, path => pdfDoc = new PdfDocument(path), 
					stream => pdfDoc = new PdfDocument(stream));

				// The password is applied only after the file is loaded. A null password skips the
				// check entirely, and a rejected password throws.
				if (inputOptions.Password != null)
				{
					if (!pdfDoc.InitStdSecurityHandler(inputOptions.Password))
						throw new Exception("The specified password is not valid for the pdf file.");
				}
				break;

			case DocumentFormat.Xps:
			case DocumentFormat.Oxps:
			case DocumentFormat.Xpz:
				// The non-PDF cases create an empty document first, so the callbacks can add pages
				// to it.
				pdfDoc = new PdfDocument();
				LoadInput(context, path =>
				  {
					  PdfConverter.FromXps(pdfDoc, path);
				  }, stream =>
				  {
					  // The whole XPS stream is buffered into a byte array, and its length is
					  // passed along with it.
					  var bytes = stream.ToBytes();
					  PdfConverter.FromXps(pdfDoc, bytes, bytes.Length);
				  });
				break;

			case DocumentFormat.Pptx:
				pdfDoc = new PdfDocument();
				// The path callback passes the resolved path argument, so the presentation is
				// read from the path the input handler supplies.
				LoadInput(context, path => PdfConverter.WordToPDF(pdfDoc, path, null), stream =>
					{
						// The conversion call here takes only a file path, so the stream is first
						// copied into a temporary file with the input format's extension.
						using (var tempFile = CreateTemporaryFile(inputOptions.FormatInfo))
						{
							using (var fileStream = tempFile.FileInfo.OpenWrite())
							{
								stream.CopyTo(fileStream);
							}

							PdfConverter.WordToPDF(pdfDoc, tempFile.FileInfo.FullName, null);
						}
					});
				break;

			case DocumentFormat.Emf:
				pdfDoc = new PdfDocument();
				LoadInput(context, path => PdfConverter.FromEmf(pdfDoc, path), stream =>
					{
						using (var tempFile = CreateTemporaryFile(inputOptions.FormatInfo))
						{
							using (var fileStream = tempFile.FileInfo.OpenWrite())
							{
								stream.CopyTo(fileStream);
							}

							PdfConverter.FromEmf(pdfDoc, tempFile.FileInfo.FullName);
						}
					});
				break;

			case DocumentFormat.Tif:
				pdfDoc = new PdfDocument();
				LoadInput(context, path =>
				{
					// The bitmap must stay open while CreatePdfImages enumerates the lazy Select,
					// which is why the call sits inside the using. Each part returned by
					// GetBitmapParts becomes one page.
					using (var bitmap = new Bitmap(path))
					{
						CreatePdfImages(pdfDoc, BitmapReader.GetBitmapParts(bitmap)
							.Select(bitmapPart => PdfImage.Create(pdfDoc, bitmapPart)));
					}
				}, stream =>
				{
					using (var bitmap = new Bitmap(stream))
					{
						CreatePdfImages(pdfDoc, BitmapReader.GetBitmapParts(bitmap)
							.Select(bitmapPart => PdfImage.Create(pdfDoc, bitmapPart)));
					}
				});
				break;

			case DocumentFormat.Jpg:
			case DocumentFormat.Jp2:
			case DocumentFormat.Jxr:
			case DocumentFormat.Png:
			case DocumentFormat.Gif:
			case DocumentFormat.Bmp:
			case DocumentFormat.Wmf:			
			case DocumentFormat.Dib:
				pdfDoc = new PdfDocument();
				// Single-image formats produce a one-page document.
				LoadInput(context, path =>
				{
					CreatePdfImages(pdfDoc, new[] {PdfImage.Create(pdfDoc, path)});
				}, stream =>
				{
					CreatePdfImages(pdfDoc, new[] { PdfImage.Create(pdfDoc, stream) });
				});
				break;
		}
	}

	/// <summary>
	/// Dispatches on the output format, and each branch calls an inherited save helper with a path
	/// callback and a stream callback. A format with no case returns outputFile unchanged and
	/// writes nothing.
	/// </summary>
	public override string[] SaveOutput(string outputFile, OutputOptions outputOptions, IOutputHandler outputHandler)
	{
		this.context.OutputFile = outputFile;
		this.context.OutputOptions = outputOptions;
		this.context.OutputHandler = outputHandler;

		switch (outputOptions.FormatInfo.Value)
		{
			case DocumentFormat.Pdf:
				// The cast yields null for other option types, and GetPdfOutputFlags treats null
				// as no flags and no security change.
				var pdfOutputOptions = this.context.OutputOptions as PdfOutputOptions;
				if (pdfOutputOptions?.Watermarks != null)
				{
					// Watermarks are stamped into pdfDoc itself before saving. Any entry that is
					// not a TextWatermark is cast to ImageWatermark, so any other Watermark
					// subtype throws InvalidCastException.
					foreach (var watermark in pdfOutputOptions.Watermarks)
					{
						var textWatermark = watermark as TextWatermark;
						if (textWatermark != null)
							AddWatermark(this.pdfDoc, textWatermark);
						else
							AddWatermark(this.pdfDoc, (ImageWatermark)watermark);
					}
				}
				return SaveOutput(this.context, path =>
				{
					var fileName = this.pdfDoc.GetFileName();
					// When the target is the file the document was loaded from, it is saved to a
					// temp file first. The document is then disposed and the original file is
					// replaced by a delete and a move. After this, pdfDoc is null.
					if (fileName.Equals(path, StringComparison.OrdinalIgnoreCase))
					{
						using (var tempFile = CreateTemporaryFile(outputOptions.FormatInfo))
						{
							using (var fileStream = tempFile.FileInfo.Create())
							{
								this.pdfDoc.Save(fileStream, GetPdfOutputFlags(this.pdfDoc, pdfOutputOptions));
							}
							this.pdfDoc.Dispose();
							this.pdfDoc = null;
							File.Delete(fileName);
							File.Move(tempFile.FileInfo.FullName, fileName);
						}
						return;
					}

					// FileMode.Create truncates an existing file or creates a new one.
					using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
					{
						this.pdfDoc.Save(fileStream, GetPdfOutputFlags(this.pdfDoc, pdfOutputOptions));
					}
				}, stream =>
				{
					this.pdfDoc.Save(stream, GetPdfOutputFlags(this.pdfDoc, pdfOutputOptions));
				});

			case DocumentFormat.Xps:
				// ToXps writes only to a path, so the stream variant renders into a temp file and
				// copies it into the caller's stream.
				return SaveOutput(this.context, path => PdfConverter.ToXps(this.pdfDoc, path), stream =>
				{
					using (var tempFile = CreateTemporaryFile(outputOptions.FormatInfo))
					{
						PdfConverter.ToXps(this.pdfDoc, tempFile.FileInfo.FullName);

						using (var fileStream = tempFile.FileInfo.OpenRead())
						{
							fileStream.CopyTo(stream);
						}
					}
				});

			case DocumentFormat.Oxps:
				// Same flow as XPS, with the OpenXps flag set on the settings object shared by
				// both callbacks.
				var openXpsSaveOptions = new PdfConverter.XpsSettings();
				openXpsSaveOptions.SetOpenXps(true);
				return SaveOutput(this.context, path => PdfConverter.ToXps(this.pdfDoc, path, openXpsSaveOptions), stream =>
				{
					using (var tempFile = CreateTemporaryFile(outputOptions.FormatInfo))
					{
						PdfConverter.ToXps(this.pdfDoc, tempFile.FileInfo.FullName, openXpsSaveOptions);

						using (var fileStream = tempFile.FileInfo.OpenRead())
						{
							fileStream.CopyTo(stream);
						}
					}
				});

			case DocumentFormat.Xpz:
				// The stream variant uses the ToXpz overload that returns a FilterStream and
				// drains it through CopyStream.
				return SaveOutput(this.context, path => PdfConverter.ToXpz(this.pdfDoc, path, 
					GetXpzSaveOptions(this.context.OutputOptions as XpzOutputOptions)),
					stream =>
				{
					using (var xpzStream = PdfConverter.ToXpz(this.pdfDoc,
						GetXpzSaveOptions(this.context.OutputOptions as XpzOutputOptions)))
					{
						CopyStream(xpzStream, stream);
					}
				});

			case DocumentFormat.Epub:
				return SaveOutput(this.context, path => PdfConverter.ToEpub(this.pdfDoc, path), stream =>
				{
					using (var tempFile = CreateTemporaryFile(outputOptions.FormatInfo))
					{
						PdfConverter.ToEpub(this.pdfDoc, tempFile.FileInfo.FullName);

						using (var fileStream = tempFile.FileInfo.OpenRead())
						{
							fileStream.CopyTo(stream);
						}
					}
				});

			case DocumentFormat.Web:
				// Web output can be written only to a path; the stream callback always throws.
				var result = SaveOutput(this.context, path => PdfConverter.ToHtml(this.pdfDoc, path), stream =>
				{
					throw new Exception(string.Format(
						"PortableEngine cannot save {0} format to stream. Save to a physical file or try another engine.",
						outputOptions.Format));
				});
				// The first returned entry gets a trailing slash appended, so it reads as a folder
				// path.
				result[0] = (string)new BackSlashPath(result[0]).AppendTrailingSlash();
				return result;

			case DocumentFormat.Txt:
				return SaveOutput(this.context, path =>
				{
					// Each page's text is followed by WriteLine, so pages end up separated by a
					// line break. The false argument overwrites any existing file.
					using (var scopeText = new TextExtractor())
					using (var writer = new StreamWriter(path, false))
					{
						//get pageIterator of our doc
						var pageIterator = this.pdfDoc.GetPageIterator();

						// Read every page
						while (pageIterator.HasNext())
						{
							// Get current page
							var page = pageIterator.Current();

							// Begin scope
							scopeText.Begin(page);

							// Get text as unicode data
							var text = scopeText.GetAsText();

							writer.WriteLine(text);

							// Go next page
							pageIterator.Next();
						}
					}
				} , stream =>
				{
					// Disposing the StreamWriter also closes the caller's stream.
					using (var scopeText = new TextExtractor())
					using (var writer = new StreamWriter(stream))
					{
						//get pageIterator of our doc
						var pageIterator = this.pdfDoc.GetPageIterator();

						// Read every page
						while (pageIterator.HasNext())
						{
							// Get current page
							var page = pageIterator.Current();

							// Begin scope
							scopeText.Begin(page);

							// Get text as unicode data
							var text = scopeText.GetAsText();

							writer.WriteLine(text);

							// Go next page
							pageIterator.Next();
						}
					}
				});

			case DocumentFormat.Tif:
				// Missing or differently typed options fall back to a default ImageOutputOptions,
				// and its Resolution becomes the DPI.
				var tiffFormatOptions = this.context.OutputOptions as ImageOutputOptions ?? new ImageOutputOptions();
				var tiffSaveOptions = new PdfConverter.TiffSettings();
				tiffSaveOptions.SetDPI(tiffFormatOptions.Resolution);
				return SaveOutput(this.context, path => PdfConverter.ToTiff(this.pdfDoc, path, tiffSaveOptions),
					stream =>
				{
					using (var tempFile = CreateTemporaryFile(outputOptions.FormatInfo))
					{
						PdfConverter.ToTiff(this.pdfDoc, tempFile.FileInfo.FullName, tiffSaveOptions);

						using (var fileStream = tempFile.FileInfo.OpenRead())
						{
							fileStream.CopyTo(stream);
						}
					}
				});

			case DocumentFormat.Svg:
				var svgSaveOptions = new PdfConverter.SvgSettings();
				svgSaveOptions.SetEmbedFonts(true);
				svgSaveOptions.SetEmbedImages(true);
				svgSaveOptions.SetOutputThumbnails(false);
				svgSaveOptions.SetCreateXmlWrapper(false);
				// Every page is written: the "all" range is bounded by the page count, and each
				// callback receives one page number.
				return SavePages(this.context,
					new PageRange("all"), this.pdfDoc.GetPageCount(),
					(pageNumber, path) => PdfConverter.ToSvg(this.pdfDoc.GetPage(pageNumber), path, svgSaveOptions),
					(pageNumber, stream) =>
					{
						using (var tempFile = CreateTemporaryFile(outputOptions.FormatInfo))
						{
							PdfConverter.ToSvg(this.pdfDoc.GetPage(pageNumber), tempFile.FileInfo.FullName, svgSaveOptions);

							using (var fileStream = tempFile.FileInfo.OpenRead())
							{
								fileStream.CopyTo(stream);
							}
						}
					});

			case DocumentFormat.Emf:
				return SavePages(this.context,
					new PageRange("all"), this.pdfDoc.GetPageCount(),
					(pageNumber, path) => PdfConverter.ToEmf(this.pdfDoc.GetPage(pageNumber), path), 
					(pageNumber, stream) =>
				{
					using (var tempFile = CreateTemporaryFile(outputOptions.FormatInfo))
					{
						PdfConverter.ToEmf(this.pdfDoc.GetPage(pageNumber), tempFile.FileInfo.FullName);

						using (var fileStream = tempFile.FileInfo.OpenRead())
						{
							fileStream.CopyTo(stream);
						}
					}
				});

			case DocumentFormat.Jpg:
				var jpegFormatOptions = this.context.OutputOptions as ImageOutputOptions ?? new ImageOutputOptions();
				// The exporter is disposed as soon as SavePages returns, so every page must be
				// exported within that call.
				using (var exportOptions = new BitmapExporter())
				{
					exportOptions.SetDPI(jpegFormatOptions.Resolution);
					return SavePages(this.context,
						new PageRange("all"), this.pdfDoc.GetPageCount(),
						(pageNumber, path) => exportOptions.Export(this.pdfDoc.GetPage(pageNumber), path, "JPEG"),
						(pageNumber, stream) =>
						{
							// The stream variant renders the page to a bitmap and encodes it with
							// System.Drawing, rather than using the exporter's named-format file
							// export.
							using (var bitmap = exportOptions.GetBitmap(this.pdfDoc.GetPage(pageNumber)))
							{
								bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
							}
						});
				}

			case DocumentFormat.Png:
				var pngFormatOptions = this.context.OutputOptions as ImageOutputOptions ?? new ImageOutputOptions();
				using (var exportOptions = new BitmapExporter())
				{
					exportOptions.SetDPI(pngFormatOptions.Resolution);
					return SavePages(this.context,
						new PageRange("all"), this.pdfDoc.GetPageCount(),
						(pageNumber, path) => exportOptions.Export(this.pdfDoc.GetPage(pageNumber), path, "PNG"),
						(pageNumber, stream) =>
						{
							using (var bitmap = exportOptions.GetBitmap(this.pdfDoc.GetPage(pageNumber)))
							{
								bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
							}
						});
				}

			case DocumentFormat.Bmp:
				var bmpFormatOptions = this.context.OutputOptions as ImageOutputOptions ?? new ImageOutputOptions();
				using (var exportOptions = new BitmapExporter())
				{
					exportOptions.SetDPI(bmpFormatOptions.Resolution);
					return SavePages(this.context,
						new PageRange("all"), this.pdfDoc.GetPageCount(),
						(pageNumber, path) => exportOptions.Export(this.pdfDoc.GetPage(pageNumber), path, "BMP"),
						(pageNumber, stream) =>
						{
							using (var bitmap = exportOptions.GetBitmap(this.pdfDoc.GetPage(pageNumber)))
							{
								bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
							}
						});
				}

			default:
				return new[] { outputFile };
		}
	}

	/// <summary>
	/// Safe to call again: the second call finds pdfDoc null and does nothing.
	/// </summary>
	public override void Dispose()
	{
		if (pdfDoc != null)
		{
			pdfDoc.Dispose();
			pdfDoc = null;
		}
	}

	/// <summary>
	/// Names the temp file after the product and gives it the format's default extension.
	/// </summary>
	static TemporaryFile CreateTemporaryFile(DocumentFormatInfo formatInfo)
	{
		return new TemporaryFile(
			DocumentUltimateConfiguration.AssemblyInfo.Product,
			   formatInfo.DefaultExtension);
	}
	#endregion All Formats

	#region Pdf Format
	/// <summary>
	/// Copies in 64 KB chunks until Read returns 0. Only the FilterReader is disposed; the
	/// destination stream stays open.
	/// </summary>
	static void CopyStream(FilterStream filter, Stream stream)
	{
		using (var filterStream = new FilterReader(filter))
		{
			var buffer = new byte[64 * 1024];
			int read;

			while ((read = filterStream.Read(buffer)) > 0)
				stream.Write(buffer, 0, read);
		}
	}

	/// <summary>
	/// Besides building flags, this changes pdfDoc's security, and it runs while the Save arguments
	/// are evaluated. Null options give 0 flags and leave security untouched. A null password
	/// removes security, so an encrypted input is saved unencrypted. Otherwise an existing standard
	/// handler is reused, or a new one is attached, and the user password is set.
	/// </summary>
	static PdfDocumentBase.SaveFlags GetPdfOutputFlags(PdfDocument pdfDoc, PdfOutputOptions pdfOutputOptions)
	{
		PdfDocumentBase.SaveFlags outputFlags = 0;

		if (pdfOutputOptions == null)
			return outputFlags;

		if (pdfOutputOptions.FastWebViewEnabled)
			outputFlags |= PdfDocumentBase.SaveFlags.Linearized;

		if (pdfOutputOptions.Password == null)
		{
			pdfDoc.RemoveSecurity();
		}
		else
		{
			var securityHandler = pdfDoc.GetSecurityHandler() as StandardSecurityHandler;

			if (securityHandler == null)
			{
				securityHandler = new StandardSecurityHandler();
				pdfDoc.SetSecurityHandler(securityHandler);
			}

			securityHandler.ChangeUserPassword(pdfOutputOptions.Password);
		}

		return outputFlags;
	}

	/// <summary>
	/// Adds one page per image, in input order, and disposes each image once it has been placed.
	/// </summary>
	static void CreatePdfImages(PdfDocument pdfDoc, IEnumerable<PdfImage> images)
	{
		using (var pageBuilder = new ImageElementFactory())
		{
			using (var builder = new PageContentBuilder())
			{
				foreach (var image in images)
				{
					using (image)
					{
						//Use the new page
						var newPage = pdfDoc.PageCreate();
						// Begin must precede writing, and End must come before PagePushBack, so
						// the page content is finished before the page is appended.
						builder.Begin(newPage);

						//reset page builder for this new one page
						pageBuilder.Reset();
						
						// The page size equals the image's pixel size, so an 800×600 image gives
						// an 800×600 unit page with matching crop and media boxes.
						var rectangle = new PdfRectangle(0, 0, image.GetImageWidth(), image.GetImageHeight());
						newPage.SetCropBox(rectangle);
						newPage.SetMediaBox(rectangle);

						//Create element for ourpage image
						var imageElement = pageBuilder.CreateImage(image, new PdfMatrix(
							image.GetImageWidth(), 0, 0,
							image.GetImageHeight(), 0, 0));

						builder.WritePlacedElement(imageElement);

						builder.End();
						pdfDoc.PagePushBack(newPage);
					}
				}
			}
		}
	}

	#endregion Pdf Format

	#region Bitmap Conversion
	//Static Methods
	internal static void SaveBitmapsAsPdf(IEnumerable<Bitmap> bitmaps, object output)
	{
		using (var pdfDoc = new PdfDocument())
		{
			CreatePdfImages(pdfDoc, bitmaps.Select(bitmap => PdfImage.Create(pdfDoc, bitmap)));

			var stream = output as Stream;
			if (stream != null)
			{
				pdfDoc.Save(stream, GetPdfOutputFlags(pdfDoc, null));
			}
			else
			{
				using (var fileStream = new FileStream((string) output, FileMode.Create, FileAccess.ReadWrite))
				{
					pdfDoc.Save(fileStream, GetPdfOutputFlags(pdfDoc, null));
				}
			}
		}
	}
	#endregion Bitmap Conversion

	#region Xpz Format
	/// <summary>
	/// Null options return default settings. High quality turns flattening off, keeps all content
	/// and skips page rendering. A password enables encryption.
	/// </summary>
	static PdfConverter.XpzSettings GetXpzSaveOptions(XpzOutputOptions xpzOutputOptions)
	{
		var saveOptions = new PdfConverter.XpzSettings();

		if (xpzOutputOptions == null) 
			return saveOptions;

		if (xpzOutputOptions.HighQualityEnabled)
		{
			saveOptions.SetFlattenContent(PdfConverter.FlattenMode.Off);
			saveOptions.SetFlattenThreshold(PdfConverter.FlattenThreshold.KeepAll);
			saveOptions.SetRenderPages(false);
		}

		if (xpzOutputOptions.Password != null)
			saveOptions.SetEncryptPassword(xpzOutputOptions.Password);

		return saveOptions;
	}
	#endregion Xpz Format

	#region Watermark
	/// <summary>
	/// A blank text or a null page range returns without stamping anything.
	/// </summary>
	static void AddWatermark(PdfDocument pdfDoc, TextWatermark textWatermark)
	{
		if (string.IsNullOrWhiteSpace(textWatermark.Text))
			return;

		if (textWatermark.PageRange == null)
			return;

		using (var scopeWatermark = CreateWatermark(textWatermark))
		{
			scopeWatermark.SetTextAlignment(GetTextAlign(textWatermark.TextAlignment));

			if (textWatermark.Font != null)
			{
				scopeWatermark.SetFont(FontLoader.CreateTrueTypeFont(pdfDoc, textWatermark.Font, true, true));

				// With UseFontSize, the font's point size is used for both stamp dimensions, in
				// font-size units.
				if (textWatermark.UseFontSize)
					scopeWatermark.SetSize(WatermarkStamp.StampUnit.FontSize, textWatermark.Font.SizeInPoints, textWatermark.Font.SizeInPoints);
			}

			// Color channels from 0 to 255 are scaled to 0 to 1; for example, R=255 gives 1.0 and
			// 128 gives about 0.502.
			scopeWatermark.SetFontColor(new PdfColor(
				textWatermark.FontColor.R / 255d,
				textWatermark.FontColor.G / 255d,
				textWatermark.FontColor.B / 255d,
				textWatermark.FontColor.A / 255d));

			using (var pages = ParsePageRange(textWatermark.PageRange, pdfDoc.GetPageCount()))
			{
				scopeWatermark.StampText(pdfDoc, textWatermark.Text, pages);
			}
		}
	}

	/// <summary>
	/// The image source is checked in order: Bitmap, then Stream, then Path. If none is set,
	/// nothing is stamped. The Bitmap or Stream is disposed here, so the same watermark object
	/// cannot supply it again.
	/// </summary>
	static void AddWatermark(PdfDocument pdfDoc, ImageWatermark imageWatermark)
	{
		if (imageWatermark.PageRange == null)
			return;

		PdfImage image;

		try
		{
			if (imageWatermark.Bitmap != null)
			{
				using (imageWatermark.Bitmap)
				{
					image = PdfImage.Create(pdfDoc, imageWatermark.Bitmap);
				}
			}
			else if (imageWatermark.Stream != null)
			{
				using (imageWatermark.Stream)
				{
					// The stream is passed with a one-entry filter array naming Flate.
					var objBuilder = new PdfObjectFactory();
					var filter = objBuilder.CreateArray();
					filter.PushBack(objBuilder.CreateName("Flate"));

					image = PdfImage.Create(pdfDoc, imageWatermark.Stream, filter);
				}
			}
			else if (!string.IsNullOrWhiteSpace(imageWatermark.Path))
			{
				image = PdfImage.Create(pdfDoc, imageWatermark.Path);
			}
			else
				return;
		}
		catch (Exception exception)
		{
			// Any load failure is rethrown with a fixed message, keeping the original exception as
			// the inner exception.
			throw new Exception("Could not load image file for the watermark.", exception);
		}

		using (image)
		{
			using (var scopeWatermark = CreateWatermark(imageWatermark))
			{
				using (var pages = ParsePageRange(imageWatermark.PageRange, pdfDoc.GetPageCount()))
				{
					scopeWatermark.StampImage(pdfDoc, image, pages);
				}
			}
		}
	}

	/// <summary>
	/// Percentage sizes are divided by 100 and passed as a relative scale, so a Width of 50 becomes
	/// 0.5; otherwise the values are absolute. Distances follow the same rule, with the flag set to
	/// true. Opacity runs from 0 to 100 and maps to 0 to 1, so 40 becomes 0.4. The caller owns and
	/// disposes the returned stamp.
	/// </summary>
	static WatermarkStamp CreateWatermark(Watermark watermark)
	{
		var scopeWatermark = watermark.SizeIsPercentage
			? new WatermarkStamp(WatermarkStamp.StampUnit.RelativeScale, watermark.Width / 100d, watermark.Height / 100d)
			: new WatermarkStamp(WatermarkStamp.StampUnit.AbsoluteSize, watermark.Width, watermark.Height);

		scopeWatermark.SetAlignment(GetHorizontalAlign(watermark.HorizontalAlignment), 
			GetVerticalAlign(watermark.VerticalAlignment));

		if (watermark.DistanceIsPercentage)
			scopeWatermark.SetPosition(watermark.HorizontalDistance / 100d, watermark.VerticalDistance / 100d, true);
		else
			scopeWatermark.SetPosition(watermark.HorizontalDistance, watermark.VerticalDistance, false);

		scopeWatermark.SetRotation(watermark.Rotation);
		scopeWatermark.SetOpacity(watermark.Opacity / 100d);
		scopeWatermark.SetAsBackground(watermark.InBackground);
		scopeWatermark.SetAsAnnotation(watermark.AnnotationMode);
		scopeWatermark.ShowsOnPrint(watermark.PrintVisible);
		scopeWatermark.ShowsOnScreen(watermark.ScreenVisible);

		return scopeWatermark;
	}

	/// <summary>
	/// Maps the three alignment values one to one; any other value throws
	/// ArgumentOutOfRangeException, as do the two mappers below.
	/// </summary>
	static WatermarkStamp.StampHorizontalAlignment GetHorizontalAlign(HorizontalAlignment horizontalAlignment)
	{
		switch (horizontalAlignment)
		{
			case HorizontalAlignment.Left:
				return WatermarkStamp.StampHorizontalAlignment.Left;
			case HorizontalAlignment.Right:
				return WatermarkStamp.StampHorizontalAlignment.Right;
			case HorizontalAlignment.Center:
				return WatermarkStamp.StampHorizontalAlignment.Center;
			default:
				throw new ArgumentOutOfRangeException("horizontalAlignment", horizontalAlignment, null);
		}
	}

	static WatermarkStamp.StampVerticalAlignment GetVerticalAlign(VerticalAlignment verticalAlignment)
	{
		switch (verticalAlignment)
		{
			case VerticalAlignment.Top:
				return WatermarkStamp.StampVerticalAlignment.Top;
			case VerticalAlignment.Bottom:
				return WatermarkStamp.StampVerticalAlignment.Bottom;
			case VerticalAlignment.Center:
				return WatermarkStamp.StampVerticalAlignment.Center;
			default:
				throw new ArgumentOutOfRangeException("verticalAlignment", verticalAlignment, null);
		}
	}

	static WatermarkStamp.StampTextAlignment GetTextAlign(TextAlignment textAlignment)
	{
		switch (textAlignment)
		{
			case TextAlignment.Left:
				return WatermarkStamp.StampTextAlignment.Left;
			case TextAlignment.Right:
				return WatermarkStamp.StampTextAlignment.Right;
			case TextAlignment.Center:
				return WatermarkStamp.StampTextAlignment.Center;
			default:
				throw new ArgumentOutOfRangeException("textAlignment", textAlignment, null);
		}
	}

	/// <summary>
	/// finalPageNumber is the document's page count and bounds the enumeration, so every yielded
	/// page number is added. The caller disposes the returned selection.
	/// </summary>
	static PageSelection ParsePageRange(PageRange pageRange, int finalPageNumber)
	{
		var pages = new PageSelection();

		foreach (var pageNumber in pageRange.Enumerate(finalPageNumber))
		{
			pages.AddPage(pageNumber);
		}

		return pages;
	}
	#endregion Watermark
	#endregion Instance Members
}
