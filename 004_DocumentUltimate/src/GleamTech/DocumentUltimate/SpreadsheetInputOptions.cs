namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents the options for spreadsheet input: which sheets to output and how they are laid
	/// out on rendered pages.
	/// </summary>
	public class SpreadsheetInputOptions : InputOptions
	{
		SheetRange _outputSheetRange;

		public SpreadsheetInputOptions()
		{
		}

		public SpreadsheetInputOptions(DocumentFormat format)
			: base(format)
		{
		}

		/// <summary>
		/// The sheets to output; defaults to all sheets. Assigning null restores that default.
		/// </summary>
		public SheetRange OutputSheetRange
		{
			get { return _outputSheetRange ?? (_outputSheetRange = new SheetRange("all")); }
			set { _outputSheetRange = value; }
		}

		/// <summary>
		/// The number of pages the columns are fitted to; 0 does not fit.
		/// </summary>
		public int RenderColumnsFitToPages { get; set; }

		/// <summary>
		/// The number of pages the rows are fitted to; 0 does not fit.
		/// </summary>
		public int RenderRowsFitToPages { get; set; }

		public bool RenderHeadings { get; set; }

		public bool RenderGridlines { get; set; }

		public bool RenderBlackAndWhite { get; set; }

		public bool RenderCenterHorizontally { get; set; }

		public bool RenderCenterVertically { get; set; }

		public string RenderTitleColumns { get; set; }

		public string RenderTitleRows { get; set; }

		public string RenderArea { get; set; }

		public string RenderLeftHeader { get; set; }

		public string RenderCenterHeader { get; set; }

		public string RenderRightHeader { get; set; }

		public string RenderLeftFooter { get; set; }

		public string RenderCenterFooter { get; set; }

		public string RenderRightFooter { get; set; }
	}
}
