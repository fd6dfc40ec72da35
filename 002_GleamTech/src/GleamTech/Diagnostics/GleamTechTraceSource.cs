/*
 * Holds one shared trace source named GleamTech, defaulting to all levels.
 */
using System.Diagnostics;

namespace GleamTech.Diagnostics
{
    public static class GleamTechTraceSource
    {
        public static TraceSourceEx Current = new TraceSourceEx("GleamTech", SourceLevels.All);
    }
}
