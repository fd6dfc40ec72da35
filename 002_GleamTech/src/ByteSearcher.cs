/*
 * Returns the first offset where needle occurs within the first haystackLength bytes of haystack,
 * or -1, using needleHashset as the needle's byte set to skip windows.
 */
using System;
using System.Collections.Generic;

internal sealed class ByteSearcher
{
    public static int FindSubsequence(byte[] haystack,
        byte[] needle,
        HashSet<byte> needleHashset,
        int haystackLength)
    {
        var needleLength = needle.Length;
        var carret = 0;

        while ((carret + needleLength) <= haystackLength)
        {
            // A window-ending byte absent from the needle rules out every window covering it, so
            // the caret jumps past it entirely.
            if (!needleHashset.Contains(haystack[carret + needleLength - 1]))
            {
                carret += needleLength;
                continue;
            }

            var scanSuccessCount = 0;

            while (haystack[carret + scanSuccessCount] == needle[scanSuccessCount])
            {
                scanSuccessCount++;
                if (scanSuccessCount == needle.Length)
                    return carret;
            }

            carret++;
        }

        return -1;
    }
}
