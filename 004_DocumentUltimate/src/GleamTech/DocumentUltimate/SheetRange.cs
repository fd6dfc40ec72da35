using System.ComponentModel;
using GleamTech.Collections;
using GleamTech.ComponentModel;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Represents a range of sheets, for example <c>1-2, 4</c>, <c>all</c>, or the keywords <c>active</c>
    /// (the active sheet) and <c>visible</c> (every visible sheet). Sheets are numbered starting with <c>1</c>.
    /// </summary>
    [TypeConverter(typeof(StringTypeConverter))]
    public class SheetRange : NumberRange
    {
        public SheetRange(string sheetRangeString)
            : base(sheetRangeString)
        {}

        /// <summary>
        /// Whether the range names the keyword, e.g. "active" or "visible".
        /// </summary>
        public bool Contains(string keyword)
        {
            return Keywords.Contains(keyword);
        }

        public static implicit operator SheetRange(string value)
        {
            return value == null ? null : new SheetRange(value);
        }

        public static implicit operator string(SheetRange value)
        {
            return value == null ? null : value.ToString();
        }
    }
}
