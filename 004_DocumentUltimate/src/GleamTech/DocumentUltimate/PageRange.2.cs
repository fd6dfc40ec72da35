using System.Collections.Generic;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// An object which represents number ranges in human-readable generic range string.
    /// </summary>
    [StringJsonContract]
    public class PageRange : NumberRange
    {
        /// <summary>
        /// Initializes a new instance of the PageRange class by using from the specified range string.
        /// </summary>
        /// <param name="pageRangeString">A string containing range values.</param>
        public PageRange(string pageRangeString)
            : base(pageRangeString)
        {
        }

        /// <summary>
        /// Adds the specified value to this range.
        /// </summary>
        /// <param name="singlePage">The value to add.</param>
        public override void Add(int singlePage)
        {
            base.Add(singlePage);
        }

        /// <summary>
        /// Adds the specified start and end values(for multiple pages) to this range.
        /// </summary>
        /// <param name="startPage">Start value of multiple pages(optional)</param>
        /// <param name="endPage">End value of multiple pages</param>
        public override void Add(int? startPage, int? endPage)
        {
            // Either bound may be null, as the nullable parameters allow, for example an open
            // start or an open end.
            base.Add(startPage, endPage);
        }

        /// <summary>
        /// Adds the range(s) in the specified range string to this range.
        /// </summary>
        /// <param name="pageRangeString">A string containing range values.</param>
        public override void Add(string pageRangeString)
        {
            // Adds to the ranges already held rather than replacing them, so "1-3" followed by "5"
            // covers pages 1, 2, 3 and 5.
            base.Add(pageRangeString);
        }

        /// <summary>
        /// Enumerates page numbers in this range.
        /// </summary>
        /// <param name="finalPageNumber">Number of the last page to be enumerated.</param>
        /// <returns>Numbers in this range.</returns>
        public override IEnumerable<int> Enumerate(int finalPageNumber)
        {
            // The caller supplies the last page number, so ranges left open in the range text can
            // be bounded by the actual page count of the document.
            return base.Enumerate(finalPageNumber);
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>The string representation of this instance.</returns>
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Returns a PageRange object that represent the specified range string.
        /// </summary>
        /// <param name="value">Range string to be converted to PageRange instance.</param>
        /// <returns>The converted instance or null if value is null.</returns>
        public static implicit operator PageRange(string value)
        {
            // A null string gives a null PageRange instead of an exception, so assigning null
            // through this conversion leaves the range unset.
            return value != null ? new PageRange(value) : null;
        }

        /// <summary>
        /// Converts this instance to string representation.
        /// </summary>
        /// <param name="value">A PageRange instance.</param>
        /// <returns>The string representation of PageRange.</returns>
        public static implicit operator string(PageRange value)
        {
            // Mirrors the conversion from string: a null PageRange yields a null string, so values
            // can round-trip through string properties without null checks.
            return value != null ? value.ToString() : null;
        }

        /// <summary>
        /// Converts the specified string to its PageRange object.
        /// </summary>
        /// <param name="value">A string containing range values.</param>
        /// <returns>An object that is equivalent to the value that is contained in value.</returns>
        public static PageRange Parse(string value)
        {
            // Unlike the implicit conversion, this has no null check and passes the value straight
            // to the constructor, so null handling depends on the base class.
            return new PageRange(value);
        }
    }
}
