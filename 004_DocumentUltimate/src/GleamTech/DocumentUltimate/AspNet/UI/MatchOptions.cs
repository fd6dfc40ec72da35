/*
 * Combinable match bits, for example MatchCase | MatchWholeWord = 0x6.
 */
using System;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
	[Flags]
	public enum MatchOptions
	{
		None = 0,
		MatchAnyWord = 0x1,
		MatchCase = 0x2,
		MatchWholeWord = 0x4,
		UseWildcard = 0x8,
	}
}
