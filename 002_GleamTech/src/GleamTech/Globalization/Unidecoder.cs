/*
 * Declares the static dictionary field that this partial class's members share.
 */
using System.Collections.Generic;

namespace GleamTech.Globalization
{
    public static partial class Unidecoder
    {
        /// <summary>
        /// Readonly fixes only the reference; the dictionary's entries can still change.
        /// </summary>
        private static readonly Dictionary<int, string[]> characters;
    }
}
