/*
 * Page ranges are parsed from strings such as "2-3, 5, 8" and stored by the NumberRange base
 * class, which every override here forwards to unchanged. The type converter attribute and the two
 * implicit operators let a page range be written and read as plain text.
 */
using System.ComponentModel;
using GleamTech.Collections;
using GleamTech.ComponentModel;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Represents a range of pages, for example <c>2-3, 5, 8</c>. Pages are numbered starting with <c>1</c>.
    /// </summary>
    [TypeConverter(typeof(StringTypeConverter))]
    public class PageRange : NumberRange
    {
        public PageRange(string pageRangeString)
            : base(pageRangeString)
        {}

        public override void Add(int singlePage)
        {
            base.Add(singlePage);
        }

        public override void Add(int? startPage, int? endPage)
        {
            base.Add(startPage, endPage);
        }

        public override void Add(string pageRangeString)
        {
            base.Add(pageRangeString);
        }

        public override System.Collections.Generic.IEnumerable<int> Enumerate(int finalPageNumber)
        {
            return base.Enumerate(finalPageNumber);
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// A null string becomes a null PageRange rather than an empty range, while any other
        /// string is parsed by the constructor.
        /// </summary>
        public static implicit operator PageRange(string value)
        {
            return value == null ? null : new PageRange(value);
        }

        public static implicit operator string(PageRange value)
        {
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Unlike the implicit conversion, Parse has no null check and passes the value straight to
        /// the constructor.
        /// </summary>
        public static PageRange Parse(string value)
        {
            return new PageRange(value);
        }
    }
}
