using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GleamTech.IO
{
    /// <summary>
    /// A size given as a number of units (bytes, KB, MB, GB, TB; 1 KB = 1024 bytes).
    /// </summary>
    public class ByteSizeValue
    {
        private static readonly Regex parseRegex = new Regex(@"^\s*(\d+)\s*(Bytes|B|KB|MB|GB|TB)?\s*$", RegexOptions.IgnoreCase);

        public ByteSizeValue(long sizeInBytes)
            : this(sizeInBytes, ByteSizeUnit.Bytes)
        {
        }

        public ByteSizeValue(long size, ByteSizeUnit unit)
        {
            Size = size;
            Unit = unit;
        }

        public long Size { get; }

        public ByteSizeUnit Unit { get; }

        public long SizeInBytes
        {
            get { return Size << (10 * (int)Unit); }
        }

        /// <summary>
        /// The size in the largest unit that keeps it at least 1, with up to two decimals (e.g. "1.5 MB").
        /// </summary>
        public string ToFileSize()
        {
            var unit = ByteSizeUnit.Bytes;
            var value = (decimal)SizeInBytes;
            while (value >= 1024 && unit < ByteSizeUnit.TB)
            {
                value /= 1024;
                unit++;
            }

            return unit == ByteSizeUnit.Bytes
                ? string.Format(CultureInfo.InvariantCulture, "{0} Bytes", value)
                : string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", value, unit);
        }

        public override string ToString()
        {
            return Size.ToString(CultureInfo.InvariantCulture) + " " + Unit;
        }

        /// <summary>
        /// Parses a number followed by an optional unit, e.g. "10MB", "10 KB" or "512".
        /// </summary>
        public static bool TryParse(string value, out ByteSizeValue result)
        {
            result = null;
            var match = parseRegex.Match(value ?? string.Empty);
            if (!match.Success || !long.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var size))
                return false;

            var unitText = match.Groups[2].Value;
            var unit = ByteSizeUnit.Bytes;
            if (unitText.Length > 0 && !unitText.Equals("B", StringComparison.OrdinalIgnoreCase))
                unit = (ByteSizeUnit)Enum.Parse(typeof(ByteSizeUnit), unitText, true);

            result = new ByteSizeValue(size, unit);
            return true;
        }
    }
}
