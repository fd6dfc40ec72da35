namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Represents the output options used while converting an input to an image.
    /// </summary>
    public class ImageOutputOptions : OutputOptions
    {
        private double _resolution;

        public ImageOutputOptions()
        {
            // 96 PPI is the default when no resolution is set; the parameterless constructor
            // leaves the format to the base class.
            Resolution = 96;
        }
        
        public ImageOutputOptions(DocumentFormat format)
            : base(format)
        {
            Resolution = 96;
        }

        /// <summary>
        /// Conversion resolution in PPI (pixel per inch) units.
        /// </summary>
        public double Resolution
        {
            // The value is stored unchecked; zero or negative values are passed through as given.
            get { return _resolution; }
            set { _resolution = value; }
        }
    }
}
