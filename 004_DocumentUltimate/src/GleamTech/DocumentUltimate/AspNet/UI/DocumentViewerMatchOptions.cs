/*
 * Search options combined bitwise. None (0) means no option is set.
 */
using System;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    [Flags]
    public enum DocumentViewerMatchOptions
    {
        None = 0,
        MatchAnyWord = 1,
        MatchCase = 2,
        MatchWholeWord = 4,
        UseWildcard = 8
    }
}
