/*
 * Converts spreadsheet workbooks to other spreadsheet formats and to PDF, XPS, HTML, MHT and image
 * formats. Load opens the input into a Workbook and stores it with a ConversionContext, and Save2
 * needs Load to have run first because it reads both fields. Save2 first drops every sheet not
 * picked by the input options, then takes one of three routes: one output per sheet for CSV, TSV,
 * DIF and HTML, one image per rendered page for JPG, PNG, GIF, BMP and SVG, or a single saved
 * output for the rest. Static helpers map DocumentFormat to the library's load, save and image
 * enums, and a nested stream provider writes HTML side files next to the output file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using GleamTech.DocumentUltimate;
using GleamTech.IO;

[EngineName("GleamTech.DocumentUltimate.DocumentEngine.Spreadsheet")]
internal class SpreadsheetConverter : ConversionEngine {
	/// <summary>
	/// The loaded workbook, null before Load and after Dispose. Save2 changes it in place by
	/// removing sheets and editing page setup, so a later Save2 sees the already trimmed workbook.
	/// </summary>
	private Workbook _spreadsheetDocument;
	/// <summary>
	/// Created by Load with the input side; Save2 adds the output side and passes it to the base
	/// class save helpers.
	/// </summary>
	private ConversionContext _conversionContext;
	/// <summary>
	/// Each format accepted here has a specific case in getReadFormat, so loading never falls
	/// through to LoadFormat2.Unknown for a format this accepts.
	/// </summary>
	public override bool CanLoad(DocumentFormat format) {
		switch (format) {
			case DocumentFormat.Xlsx:
			case DocumentFormat.Xlsm:
			case DocumentFormat.Xltx:
			case DocumentFormat.Xltm:
			case DocumentFormat.Xlam:
			case DocumentFormat.Xlsb:
			case DocumentFormat.Xls:
			case DocumentFormat.Xlt:
			case DocumentFormat.Csv:
			case DocumentFormat.Tsv:
			case DocumentFormat.Ods:
			case DocumentFormat.Ots:
				return true;
			default:
				return false;
		}
	}
	
	/// <summary>
	/// Jpg, Png, Gif and Bmp have no case in getFormat, but createSaveFormat always gives them
	/// ImageSaveOptions3, so Save2 renders them page by page and never reaches getFormat for them.
	/// </summary>
	public override bool CanSave(DocumentFormat format) {
		switch (format) {
			case DocumentFormat.Pdf:
			case DocumentFormat.Xps:
			case DocumentFormat.Xlsx:
			case DocumentFormat.Xlsm:
			case DocumentFormat.Xltx:
			case DocumentFormat.Xltm:
			case DocumentFormat.Xlam:
			case DocumentFormat.Xlsb:
			case DocumentFormat.Xls:
			case DocumentFormat.Xlt:
			case DocumentFormat.Csv:
			case DocumentFormat.Tsv:
			case DocumentFormat.Dif:
			case DocumentFormat.Ods:
			case DocumentFormat.Ots:
			case DocumentFormat.Html:
			case DocumentFormat.Mht:
			case DocumentFormat.Tif:
			case DocumentFormat.Svg:
			case DocumentFormat.Jpg:
			case DocumentFormat.Png:
			case DocumentFormat.Gif:
			case DocumentFormat.Bmp:
				return true;
				
			default:
				return false;
		}
	}
	
	public override void Load(InputContext inputContext) {
		this._conversionContext = (new ConversionContext {
			InputContext = inputContext
		});
		// LoadInput picks the path delegate or the stream delegate; both build the workbook with
		// the same read options, so format and password apply either way.
		LoadInput(this._conversionContext, delegate(string path) {
			this._spreadsheetDocument = new Workbook(path, SpreadsheetConverter.createReadOptions(inputContext));
		}, delegate(Stream stream) {
			this._spreadsheetDocument = new Workbook(stream, SpreadsheetConverter.createReadOptions(inputContext));
		});
	}
	
	public override string[] Save2(OutputContext outputContext) {
		this._conversionContext.OutputContext = outputContext;
		// Falls back to default options for the input format when none or non-spreadsheet options
		// were given.
		SpreadsheetInputOptions inputOptions = (this._conversionContext.InputContext.Options as SpreadsheetInputOptions) ?? new SpreadsheetInputOptions(this._conversionContext.InputContext.Format);
		// A set, so a sheet chosen by the numeric range and also by "active" or "visible" is kept
		// once.
		HashSet<int> sheetIndexes = new HashSet<int>();
		// The range yields 1-based sheet numbers bounded by the sheet count; a range yielding 1
		// and 3 keeps indexes 0 and 2.
		foreach (int pageIndex in inputOptions.OutputSheetRange.Enumerate(this._spreadsheetDocument.Worksheets.Count)) {
			sheetIndexes.Add(pageIndex - 1);
		}
		if (inputOptions.OutputSheetRange.Contains("active")) {
			sheetIndexes.Add(this._spreadsheetDocument.Worksheets.ActiveSheetIndex);
		}
		if (inputOptions.OutputSheetRange.Contains("visible")) {
			for (int i = 0; i < this._spreadsheetDocument.Worksheets.Count; i++) {
				if (this._spreadsheetDocument.Worksheets[i].IsVisible) {
					sheetIndexes.Add(i);
				}
			}
		}
		// Walks backwards so RemoveAt only shifts sheets already visited; going forwards, removing
		// index 1 would move index 2 into a slot the loop has passed.
		for (int j = this._spreadsheetDocument.Worksheets.Count - 1; j >= 0; j--) {
			Worksheet worksheet = this._spreadsheetDocument.Worksheets[j];
			if (!sheetIndexes.Contains(j)) {
				this._spreadsheetDocument.Worksheets.RemoveAt(j);
				// The removed sheet is no longer owned by the workbook, so it is disposed here.
				worksheet.Dispose();
			}
		}
		// Null for formats saved with a plain SaveFormat2; the save delegates below test for that.
		SaveOptions3 saveOptions = SpreadsheetConverter.createSaveFormat(outputContext);
		switch (outputContext.Format) {
			case DocumentFormat.Csv:
			case DocumentFormat.Tsv:
			case DocumentFormat.Dif:
			case DocumentFormat.Html:
				// One output per remaining sheet. Making the sheet active picks which one is
				// written, which HTML relies on through ExportActiveWorksheetOnly; page number 2
				// writes sheet index 1.
				return SavePages(this._conversionContext, new PageRange("all"), this._spreadsheetDocument.Worksheets.Count, delegate(int pageNumber, string path) {
					this._spreadsheetDocument.Worksheets.ActiveSheetIndex = pageNumber - 1;
					if (saveOptions != null) {
						this._spreadsheetDocument.Save(path, saveOptions);
						return;
					}
					this._spreadsheetDocument.Save(path, SpreadsheetConverter.getFormat(outputContext));
				}, delegate(int pageNumber, Stream stream) {
					this._spreadsheetDocument.Worksheets.ActiveSheetIndex = pageNumber - 1;
					if (saveOptions != null) {
						this._spreadsheetDocument.Save(stream, saveOptions);
						return;
					}
					this._spreadsheetDocument.Save(stream, SpreadsheetConverter.getFormat(outputContext));
				});
			case DocumentFormat.Pdf:
			case DocumentFormat.Xps:
			case DocumentFormat.Mht:
			case DocumentFormat.Tif:
			case DocumentFormat.Svg:
			case DocumentFormat.Jpg:
			case DocumentFormat.Png:
			case DocumentFormat.Gif:
			case DocumentFormat.Bmp:
			{
				// Applies the render options to every kept sheet; forcing visibility lets hidden
				// sheets picked by the range appear in paged output.
				for (int k = 0; k < this._spreadsheetDocument.Worksheets.Count; k++) {
					Worksheet worksheet2 = this._spreadsheetDocument.Worksheets[k];
					worksheet2.IsVisible = true;
					worksheet2.PageSetup.FitToPagesWide = inputOptions.RenderColumnsFitToPages;
					worksheet2.PageSetup.FitToPagesTall = inputOptions.RenderRowsFitToPages;
					worksheet2.PageSetup.PrintHeadings = inputOptions.RenderHeadings;
					worksheet2.PageSetup.PrintGridlines = inputOptions.RenderGridlines;
					worksheet2.PageSetup.PrintTitleColumns = inputOptions.RenderTitleColumns;
					worksheet2.PageSetup.PrintTitleRows = inputOptions.RenderTitleRows;
					worksheet2.PageSetup.PrintArea = inputOptions.RenderArea;
					worksheet2.PageSetup.BlackAndWhite = inputOptions.RenderBlackAndWhite;
					worksheet2.PageSetup.CenterHorizontally = inputOptions.RenderCenterHorizontally;
					worksheet2.PageSetup.CenterVertically = inputOptions.RenderCenterVertically;
					// Header and footer sections are indexed 0, 1 and 2 for left, center and
					// right.
					worksheet2.PageSetup.SetHeader(0, inputOptions.RenderLeftHeader);
					worksheet2.PageSetup.SetHeader(1, inputOptions.RenderCenterHeader);
					worksheet2.PageSetup.SetHeader(2, inputOptions.RenderRightHeader);
					worksheet2.PageSetup.SetFooter(0, inputOptions.RenderLeftFooter);
					worksheet2.PageSetup.SetFooter(1, inputOptions.RenderCenterFooter);
					worksheet2.PageSetup.SetFooter(2, inputOptions.RenderRightFooter);
				}
				ImageSaveOptions3 excelOptions = saveOptions as ImageSaveOptions3;
				// Pdf, Xps and Mht have null options and Tif is excluded, so all four break out to
				// the single SaveOutput below, which gives Tif one file with ImageSaveOptions3.
				if (excelOptions != null && outputContext.Format != DocumentFormat.Tif) {
					// Flattens pages across sheets into one list: sheet A with 2 pages and sheet B
					// with 1 gives (A,0), (A,1), (B,0), so page number 3 maps to index 2 and
					// renders page 0 of B.
					List<Tuple<SheetImageRenderer, int>> pageEntries = new List<Tuple<SheetImageRenderer, int>>();
					foreach (Worksheet sheet in this._spreadsheetDocument.Worksheets) {
						SheetImageRenderer excelToImage = new SheetImageRenderer(sheet, excelOptions.ImageOrPrintOptions);
						for (int l = 0; l < excelToImage.PageCount; l++) {
							pageEntries.Add(new Tuple<SheetImageRenderer, int>(excelToImage, l));
						}
					}
					return SavePages(this._conversionContext, new PageRange("all"), pageEntries.Count, delegate(int pageNumber, string path) {
						int index = pageNumber - 1;
						Tuple<SheetImageRenderer, int> tuple = pageEntries[index];
						SheetImageRenderer item = tuple.Item1;
						int item2 = tuple.Item2;
						item.ToImage(item2, path);
					}, delegate(int pageNumber, Stream stream) {
						int index2 = pageNumber - 1;
						Tuple<SheetImageRenderer, int> tuple2 = pageEntries[index2];
						SheetImageRenderer item3 = tuple2.Item1;
						int item4 = tuple2.Item2;
						item3.ToImage(item4, stream);
					});
				}
				break;
			}
		}
		// Single-output route for spreadsheet formats, Pdf, Xps, Mht and Tif.
		return SaveOutput(this._conversionContext, delegate(string path) {
			if (saveOptions != null) {
				this._spreadsheetDocument.Save(path, saveOptions);
				return;
			}
			this._spreadsheetDocument.Save(path, SpreadsheetConverter.getFormat(outputContext));
		}, delegate(Stream stream) {
			if (saveOptions != null) {
				this._spreadsheetDocument.Save(stream, saveOptions);
				return;
			}
			this._spreadsheetDocument.Save(stream, SpreadsheetConverter.getFormat(outputContext));
		});
	}
	
	/// <summary>
	/// Nulls the field after disposing, so a second call does nothing.
	/// </summary>
	public override void Dispose() {
		if (this._spreadsheetDocument != null) {
			this._spreadsheetDocument.Dispose();
			this._spreadsheetDocument = null;
		}
	}
	
	private static LoadFormat2 getReadFormat(InputContext inputContext) {
		switch (inputContext.Format) {
			case DocumentFormat.Xlsx:
			case DocumentFormat.Xlsm:
			case DocumentFormat.Xltx:
			case DocumentFormat.Xltm:
			case DocumentFormat.Xlam:
				return LoadFormat2.Xlsx;
			case DocumentFormat.Xlsb:
				return LoadFormat2.Xlsb;
			case DocumentFormat.Xls:
			case DocumentFormat.Xlt:
				return LoadFormat2.Xls;
			case DocumentFormat.Csv:
				return LoadFormat2.Csv;
			case DocumentFormat.Tsv:
				return LoadFormat2.Tsv;
			case DocumentFormat.Ods:
			case DocumentFormat.Ots:
				return LoadFormat2.Ods;
			default:
				return LoadFormat2.Unknown;
		}
	}
	
	/// <summary>
	/// Carries the input password into the load options alongside the mapped format.
	/// </summary>
	private static LoadOptions createReadOptions(InputContext inputContext) {
		LoadOptions loadOptions = new LoadOptions(SpreadsheetConverter.getReadFormat(inputContext));
		loadOptions.Password = inputContext.Options.Password;
		return loadOptions;
	}
	
	private static SaveFormat2 getFormat(OutputContext outputContext) {
		switch (outputContext.Format) {
			case DocumentFormat.Xlsx:
				return SaveFormat2.Xlsx;
			case DocumentFormat.Xlsm:
				return SaveFormat2.Xlsm;
			case DocumentFormat.Xltx:
				return SaveFormat2.Xltx;
			case DocumentFormat.Xltm:
				return SaveFormat2.Xltm;
			case DocumentFormat.Xlam:
				return SaveFormat2.Xlam;
			case DocumentFormat.Xlsb:
				return SaveFormat2.Xlsb;
			case DocumentFormat.Xls:
			case DocumentFormat.Xlt:
				return SaveFormat2.Xls;
			case DocumentFormat.Csv:
				return SaveFormat2.Csv;
			case DocumentFormat.Tsv:
				return SaveFormat2.Tsv;
			case DocumentFormat.Ods:
			case DocumentFormat.Ots:
				return SaveFormat2.Ods;
			case DocumentFormat.Pdf:
				return SaveFormat2.Pdf;
			case DocumentFormat.Xps:
				return SaveFormat2.Xps;
			case DocumentFormat.Html:
				return SaveFormat2.Html;
			case DocumentFormat.Mht:
				return SaveFormat2.Mhtml;
			case DocumentFormat.Tif:
				return SaveFormat2.Tiff;
			case DocumentFormat.Svg:
				return SaveFormat2.Svg;
			case DocumentFormat.Dif:
				return SaveFormat2.Dif;
			default:
				return SaveFormat2.Unknown;
		}
	}
	
	/// <summary>
	/// Returns null wherever a plain SaveFormat2 is enough; only HTML and image outputs need option
	/// objects.
	/// </summary>
	private static SaveOptions3 createSaveFormat(OutputContext outputContext) {
		switch (outputContext.Format) {
			case DocumentFormat.Xlsx:
			case DocumentFormat.Xlsm:
			case DocumentFormat.Xltx:
			case DocumentFormat.Xltm:
			case DocumentFormat.Xlam:
			case DocumentFormat.Xlsb:
			case DocumentFormat.Xls:
			case DocumentFormat.Xlt:
			case DocumentFormat.Csv:
			case DocumentFormat.Tsv:
			case DocumentFormat.Ods:
			case DocumentFormat.Ots:
			case DocumentFormat.Pdf:
			case DocumentFormat.Xps:
			case DocumentFormat.Mht:
			case DocumentFormat.Dif:
				return null;
			case DocumentFormat.Html:
			{
				// ExternalImages is inverted: images are embedded as base64 unless external images
				// are asked for. The stream provider decides where side files such as separate CSS
				// go.
				HtmlOutputOptions htmlOptions = (outputContext.Options as HtmlOutputOptions) ?? new HtmlOutputOptions();
				return new HtmlSaveOptions3 {
					ExportImagesAsBase64 = !htmlOptions.ExternalImages,
					ExportWorksheetCSSSeparately = htmlOptions.ExternalCss,
					ExportActiveWorksheetOnly = true,
					StreamProvider = new OutputStreamProvider(outputContext)
				};
			}
			case DocumentFormat.Tif:
			{
				ImageOutputOptions imageOptions = (outputContext.Options as ImageOutputOptions) ?? new ImageOutputOptions();
				// Resolution is cast to int, so a fractional value is truncated toward zero before
				// being used for both axes.
				return new ImageSaveOptions3 {
					ImageOrPrintOptions = {
						ImageType = SpreadsheetConverter.getImageType(outputContext.Format),
						HorizontalResolution = ((int)imageOptions.Resolution),
						VerticalResolution = ((int)imageOptions.Resolution)
					}
				};
			}
			case DocumentFormat.Jpg:
			case DocumentFormat.Png:
			case DocumentFormat.Gif:
			case DocumentFormat.Bmp:
			{
				ImageOutputOptions imageOptions2 = (outputContext.Options as ImageOutputOptions) ?? new ImageOutputOptions();
				return new ImageSaveOptions3 {
					ImageOrPrintOptions = {
						ImageType = SpreadsheetConverter.getImageType(outputContext.Format),
						HorizontalResolution = ((int)imageOptions2.Resolution),
						VerticalResolution = ((int)imageOptions2.Resolution)
					}
				};
			}
			// SVG sets a save format on the render options rather than an image type, and takes no
			// resolution from the output options.
			case DocumentFormat.Svg:
				return new ImageSaveOptions3 {
					ImageOrPrintOptions = {
						SaveFormat = SaveFormat2.Svg
					}
				};
			default:
				return null;
		}
	}
	
	private static ImageType getImageType(DocumentFormat documentFormat) {
		switch (documentFormat) {
			case DocumentFormat.Tif:
				return ImageType.Tiff;
			case DocumentFormat.Jpg:
				return ImageType.Jpeg;
			case DocumentFormat.Png:
				return ImageType.Png;
			case DocumentFormat.Gif:
				return ImageType.Gif;
			case DocumentFormat.Bmp:
				return ImageType.Bmp;
			case DocumentFormat.Emf:
				return ImageType.Emf;
			case DocumentFormat.Wmf:
				return ImageType.Wmf;
			default:
				return ImageType.None;
		}
	}
	
	/// <summary>
	/// Both fields start null; Load sets them and Dispose clears the workbook again.
	/// </summary>
	public SpreadsheetConverter() {
		this._spreadsheetDocument = null;
		this._conversionContext = null;
	}
	
	/// <summary>
	/// Places each HTML side file, such as images or CSS, under the output file's folder, renaming
	/// it as it goes.
	/// </summary>
	private class OutputStreamProvider : IStreamProvider {
		private readonly BackSlashPath _baseFolder;
		public OutputStreamProvider(OutputContext outputContext) {
			// All side files are resolved relative to the folder that holds the output file.
			this._baseFolder = new BackSlashPath(outputContext.File).Parent();
		}
		
		public void InitStream(StreamOptions options) {
			ForwardSlashPath pathForSheet = new ForwardSlashPath(options.DefaultPath);
			// Moves the sheet number to the front of the name: "book_sheet_2_5.png" becomes
			// "sheet2-book-5.png". Names that do not match the pattern are left as they are.
			pathForSheet = this.getPathWithNewFileName(pathForSheet, Regex.Replace(pathForSheet.FileName, "(.+)_sheet_(\\d+)_(\\d+)", "sheet$2-$1-$3"));
			BackSlashPath outputPath = this._baseFolder.Append((string)pathForSheet);
			// Creates any subfolders in the relative path so File.Create can succeed.
			Directory.CreateDirectory((string)outputPath.Parent());
			options.Stream = File.Create((string)outputPath);
			// Records the rewritten relative path, in forward-slash form, so it matches the file
			// actually created.
			options.CustomPath = (string)pathForSheet;
		}
		
		/// <summary>
		/// Tolerates a missing stream and clears the reference after disposing it.
		/// </summary>
		public void CloseStream(StreamOptions options) {
			options.Stream?.Dispose();
			options.Stream = null;
		}
		
		/// <summary>
		/// Keeps only the file-name part of the new name and reattaches the original folder; with
		/// no folder the bare name is returned.
		/// </summary>
		private ForwardSlashPath getPathWithNewFileName(ForwardSlashPath path, string newFileName) {
			ForwardSlashPath dir = path.Parent();
			newFileName = new ForwardSlashPath(newFileName).FileName;
			if (dir.ToString().Length != 0) {
				return dir.Append(newFileName);
			}
			return new ForwardSlashPath(newFileName);
		}
	}
}
