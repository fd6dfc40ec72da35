/*
 * WebServer is 0 and ClaimsUpn is 1. The obsolete True, Windows and Claims share those values, so
 * they compare equal, and AuthenticatedUserConverter handles type conversion.
 */
using System;
using System.ComponentModel;

namespace GleamTech.Security
{
    [TypeConverter(typeof(AuthenticatedUserConverter))]
    public enum AuthenticatedUser
    {
        WebServer,
        ClaimsUpn,
        [Obsolete("True is deprecated, use WebServer instead.")]
        True = WebServer,
        [Obsolete("Windows is deprecated, use WebServer instead.")]
        Windows = WebServer,
        [Obsolete("Claims is deprecated, use ClaimsUpn instead.")]
        Claims = ClaimsUpn
    }
}
