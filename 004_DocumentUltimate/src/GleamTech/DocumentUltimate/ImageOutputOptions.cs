namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents the options for document output as images.
	/// </summary>
	public class ImageOutputOptions : OutputOptions
	{
		double _resolution;
		
		/// <summary>
		/// Creates a new instance of <see cref="ImageOutputOptions"/>.
		/// </summary>
		public ImageOutputOptions()
		{
			// Both constructors start at 96 DPI. The setter accepts any value, including zero or
			// negative.
			Resolution = 96;
		}

		/// <summary>
		/// Creates a new instance of <see cref="ImageOutputOptions"/> for given output format.
		/// </summary>
		public ImageOutputOptions(DocumentFormat format) : base(format)
		{
			Resolution = 96;
		}

		/// <summary>
		/// Gets or sets the resolution of the output image in DPI.
		/// </summary>
		public double Resolution
		{
			get { return _resolution; }
			set { _resolution = value; }
		}
	}
}
