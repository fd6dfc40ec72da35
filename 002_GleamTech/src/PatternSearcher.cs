/*
 * Returns the first index where a byte pattern starts within the first haystackLength bytes, or
 * -1; a set of the pattern's bytes lets it skip whole windows.
 */
using System.Collections.Generic;

internal sealed class PatternSearcher
{
    public static int FindPattern(byte[] haystack, byte[] needle, HashSet<byte> needleHashset, int haystackLength)
    {
        int needleLength = needle.Length;

        for (int haystackStart = 0; haystackStart + needleLength <= haystackLength; haystackStart++)
        {
            // A window whose last byte isn't anywhere in the pattern can't overlap a match, so
            // with length 4 the next start jumps from s to s+4.
            if (!needleHashset.Contains(haystack[haystackStart + needleLength - 1]))
            {
                haystackStart += needleLength - 1;
                continue;
            }

            int i;
            for (i = 0; haystack[haystackStart + i] == needle[i]; i++)
            {
                if (i == needle.Length - 1)
                    return haystackStart;
            }
        }

        return -1;
    }
}
