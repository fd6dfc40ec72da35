namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents the options for document output as Html.
	/// </summary>
	public class HtmlOutputOptions : OutputOptions
	{
		/// <summary>
		/// Both flags start false, so by default images (base64) and styles are embedded in the
		/// single html file.
		/// </summary>
		bool _externalImages;
		bool _externalCss;

		/// <summary>
		/// Creates a new instance of <see cref="HtmlOutputOptions"/>.
		/// </summary>
		public HtmlOutputOptions() : base(DocumentFormat.Html)
		{
		}
		
		/// <summary>
		/// Determines if images are referenced from an external pagefile or embedded (as base64 encoded) within the generated html file.
		/// Defaults to <c>false</c>.
		/// </summary>
		public bool ExternalImages
		{
			get { return _externalImages; }
			set { _externalImages = value; }
		}

		/// <summary>
		/// Determines if the styles are referenced from an external css file or embedded within the generated html file.
		/// Defaults to <c>false</c>.
		/// </summary>
		public bool ExternalCss
		{
			get { return _externalCss; }
			set { _externalCss = value; }
		}
	}
}
