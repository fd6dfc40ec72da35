using System.Globalization;
using System.Text;

namespace GleamTech.Globalization
{
    public static partial class Unidecoder
    {
        /// <summary>
        /// Turns text into plain ASCII: a character found in the transliteration table takes its entry;
        /// any other character is decomposed and loses its diacritics, and what is still not ASCII is dropped.
        /// </summary>
        public static string Unidecode(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var result = new StringBuilder(input.Length);
            foreach (var c in input.Normalize(NormalizationForm.FormD))
            {
                if (c < 0x80)
                {
                    result.Append(c);
                    continue;
                }

                if (characters != null && characters.TryGetValue(c >> 8, out var page) && page != null && (c & 0xff) < page.Length)
                {
                    result.Append(page[c & 0xff]);
                    continue;
                }

                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
            }

            return result.ToString();
        }
    }
}
