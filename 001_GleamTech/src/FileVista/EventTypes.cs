using System;

namespace GleamTech.FileVista
{
    /// <summary>
    /// The kinds of logged events. Stored as a number in [Event].[Type] and, OR-ed, in the LogEvents
    /// setting: one bit each (Update5_0 turned the old ordinals into 2^n), Download is 4096 and
    /// Preview 16384 (Update6_6 gives Preview to every log that had Download).
    /// </summary>
    [Flags]
    public enum EventTypes
    {
        None = 0,
        Login = 1,
        Logout = 2,
        Failure = 4,
        Browse = 8,
        Create = 16,
        Delete = 32,
        Rename = 64,
        Copy = 128,
        Move = 256,
        Compress = 512,
        Extract = 1024,
        Upload = 2048,
        Download = 4096,
        PublicLink = 8192,
        Preview = 16384
    }
}
