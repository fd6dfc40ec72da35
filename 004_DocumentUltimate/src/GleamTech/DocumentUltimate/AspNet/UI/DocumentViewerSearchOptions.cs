using GleamTech.Util;
using System.Drawing;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <summary>
    /// Represents the document search options.
    /// </summary>
    public class DocumentViewerSearchOptions
    {
        /// <summary>
        /// Highlights default to yellow for all matches and orange for the current one. Term starts
        /// null, and MatchOptions starts at the enum's default value.
        /// </summary>
        private string _term;
        private DocumentViewerMatchOptions _matchOptions;
        private Color _highlightColor;
        private Color _activeHighlightColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewerSearchOptions"/> class.
        /// </summary>
        public DocumentViewerSearchOptions()
        {
            HighlightColor = Color.Yellow;
            ActiveHighlightColor = Color.Orange;
        }

        /// <summary>
        /// Gets or sets the search term.
        /// </summary>
        public string Term
        {
            get
            {
                return _term;
            }

            set
            {
                _term = value;
            }
        }

        /// <summary>
        /// Gets or sets the search options.
        /// </summary>
        public DocumentViewerMatchOptions MatchOptions
        {
            get
            {
                return _matchOptions;
            }

            set
            {
                _matchOptions = value;
            }
        }

        /// <summary>
        /// Gets or sets the color to be used highlighting the search results.
        /// </summary>
        public Color HighlightColor
        {
            get
            {
                return _highlightColor;
            }

            set
            {
                _highlightColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color to be used to highlight the currently selected search result.
        /// </summary>
        public Color ActiveHighlightColor
        {
            get
            {
                return _activeHighlightColor;
            }

            set
            {
                _activeHighlightColor = value;
            }
        }
    }
}
