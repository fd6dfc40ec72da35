namespace GleamTech.DocumentUltimate.AspNet.UI
{
    using System.Drawing;
    
    /// <summary>
    /// Print settings; by default high quality is on at level 100 and all pages print.
    /// </summary>
    public class PrintOptions
    {
        private bool _highQuality;
        private int _highQualityLevel;
        private bool _grayscale;
        private bool _includeComments;
        private bool _skipDialog;
        private string _pageRange;

        public PrintOptions()
        {
            HighQuality = true;
            HighQualityLevel = 100;
            // Empty string, not null, is what means all pages.
            PageRange = "";
        }
        
        /// <summary>
        /// Use high quality when printing
        /// </summary>
        public bool HighQuality
        {
            get { return _highQuality; }
            set { _highQuality = value; }
        }
        
        /// <summary>
        /// High quality level when printing 
        /// </summary>
        public int HighQualityLevel
        {
            get { return _highQualityLevel; }
            set { _highQualityLevel = value; }
        }
        
        /// <summary>
        /// Use grayscale when printing
        /// </summary>
        public bool Grayscale
        {
            get { return _grayscale; }
            set { _grayscale = value; }
        }
        
        /// <summary>
        /// Include comments when printing
        /// </summary>
        public bool IncludeComments
        {
            get { return _includeComments; }
            set { _includeComments = value; }
        }

        /// <summary>
        /// Skip print dialog when printing
        /// </summary>
        public bool SkipDialog
        {
            get { return _skipDialog; }
            set { _skipDialog = value; }
        }

        /// <summary>
        /// Pages to print when printing, specified using
        /// a syntax that browsers support, e.g: "2-5, 8-14, 17"
        /// Empty string will print all pages. 
        /// </summary>
        public string PageRange
        {
            get { return _pageRange; }
            set { _pageRange = value; }
        }
    }

    /// <summary>
    /// Search settings; highlights default to yellow and the current match to orange.
    /// </summary>
    public class SearchOptions
    {
        private string _term;
        private MatchOptions _matchOptions;
        private Color _highlightColor;
        private Color _activeHighlightColor;

        public SearchOptions()
        {
            HighlightColor = Color.Yellow;
            ActiveHighlightColor = Color.Orange;
        }

        public string Term
        {
            get { return _term; }
            set { _term = value; }
        }

        public MatchOptions MatchOptions
        {
            get { return _matchOptions; }
            set { _matchOptions = value; }
        }

        public Color HighlightColor
        {
            get { return _highlightColor; }
            set { _highlightColor = value; }
        }

        public Color ActiveHighlightColor
        {
            get { return _activeHighlightColor; }
            set { _activeHighlightColor = value; }
        }
    }
}
