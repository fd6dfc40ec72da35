/*
 * Holds the placement, size, rotation, opacity, layering and visibility settings that watermark
 * kinds share, with a page range that defaults to one built from "all".
 */
namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Classes for setting watermarks on converted documents.
    /// </summary>
    /// <threadsafety type="StaticAndInstanceMembers" />
    public abstract class Watermark
    {

        /// <summary>
        /// Because the constructor is internal, only types in this assembly can derive. New
        /// watermarks start at Opacity 100 and are visible both in print and on screen.
        /// </summary>
        internal Watermark()
        {
            Opacity = 100;
            PrintVisible = true;
            ScreenVisible = true;
        }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public double HorizontalDistance { get; set; }

        public double VerticalDistance { get; set; }

        public bool DistanceIsPercentage { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool SizeIsPercentage { get; set; }

        public double Rotation { get; set; }

        public double Opacity { get; set; }

        public bool InBackground { get; set; }

        public bool AnnotationMode { get; set; }

        public bool PrintVisible { get; set; }

        public bool ScreenVisible { get; set; }

        private PageRange _pageRange;
        public PageRange PageRange
        {
            // The range is created on first read if none is set; assigning null makes the next
            // read build a fresh "all" range.
            get { return _pageRange ?? (_pageRange = new PageRange("all")); }
            set { _pageRange = value; }
        }
    }
}
