/*
 * Parses a comma-separated list of numbers, ranges and words once and keeps it in two parallel
 * forms: _ranges holds each numeric item as a nullable start and end for Enumerate, and _items
 * holds each item's text for ToString, so a parsed string can be written back in a normalised
 * form. Words other than all go to Keywords and _items only, so Enumerate never sees them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GleamTech.Collections
{
    /// <summary>
    /// A set of 1-based numbers written like <c>2-3, 5, 8-</c>: single numbers, closed ranges, open
    /// ranges (<c>8-</c> up to the final number, <c>-3</c> from 1) and <c>all</c>. Any other word is
    /// kept as a keyword for subclasses to interpret.
    /// </summary>
    public class NumberRange
    {
        private readonly List<KeyValuePair<int?, int?>> _ranges = new List<KeyValuePair<int?, int?>>();
        private readonly List<string> _items = new List<string>();
        protected readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public NumberRange(string rangeString)
        {
            Add(rangeString);
        }

        public virtual void Add(int singleNumber)
        {
            Add(singleNumber, singleNumber);
        }

        public virtual void Add(int? startNumber, int? endNumber)
        {
            _ranges.Add(new KeyValuePair<int?, int?>(startNumber, endNumber));
            // Equal non-null bounds print as a single number; otherwise a null bound prints as
            // empty, so (8, null) gives "8-" and (null, 3) gives "-3".
            _items.Add(startNumber == endNumber && startNumber != null
                ? startNumber.Value.ToString(CultureInfo.InvariantCulture)
                : startNumber + "-" + endNumber);
        }

        public virtual void Add(string rangeString)
        {
            if (rangeString == null)
                return;

            foreach (var item in rangeString.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0))
            {
                if (item.Equals("all", StringComparison.OrdinalIgnoreCase))
                {
                    _ranges.Add(new KeyValuePair<int?, int?>(1, null));
                    _items.Add(item);
                    continue;
                }

                // Only the first dash splits the item, so "1-2-3" gives the end text "2-3", which
                // ParseBound rejects with a FormatException.
                var dashIndex = item.IndexOf('-');
                if (dashIndex < 0)
                {
                    // NumberStyles.None accepts digits only, so a word such as "odd" or "+5"
                    // becomes a keyword rather than a number.
                    if (int.TryParse(item, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                        Add(number);
                    else
                    {
                        Keywords.Add(item);
                        _items.Add(item);
                    }
                    continue;
                }

                var start = ParseBound(item.Substring(0, dashIndex), item);
                var end = ParseBound(item.Substring(dashIndex + 1), item);
                Add(start, end);
            }
        }

        /// <summary>
        /// Yields the numbers in the order they were added, each once, up to finalNumber.
        /// </summary>
        public virtual IEnumerable<int> Enumerate(int finalNumber)
        {
            var seen = new HashSet<int>();
            foreach (var range in _ranges)
            {
                // Bounds are clamped to 1..finalNumber and numbers already yielded are skipped:
                // "2-3, 5, 8-, 3-4" with finalNumber 9 yields 2, 3, 5, 8, 9, 4, and a reversed
                // range such as 5-2 yields nothing.
                var end = Math.Min(range.Value ?? finalNumber, finalNumber);
                for (var number = Math.Max(range.Key ?? 1, 1); number <= end; number++)
                    if (seen.Add(number))
                        yield return number;
            }
        }

        public override string ToString()
        {
            return string.Join(", ", _items);
        }

        private static int? ParseBound(string text, string item)
        {
            text = text.Trim();
            // An empty side is an open bound, as in "8-" or "-3".
            if (text.Length == 0)
                return null;

            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                throw new FormatException(string.Format("\"{0}\" is not a valid number range.", item));

            return number;
        }
    }
}
