using System.Diagnostics;
using System.Linq;

namespace GleamTech.Diagnostics
{
    public class TraceSourceEx : TraceSource
    {
        public TraceSourceEx(string name) : this(name, default(SourceLevels))
        {
        }

        public TraceSourceEx(string name, SourceLevels defaultLevel) : base(name, defaultLevel)
        {
            // Drops the DefaultTraceListener that TraceSource adds, so output goes only to
            // listeners configured here.
            Listeners.Remove("Default");

            // Checked once at construction. A debugger attached later gets no listener, and the
            // check avoids adding a second one.
            if (Debugger.IsAttached && !Listeners.OfType<DebuggerTraceListener>().Any())
                Listeners.Add(new DebuggerTraceListener());
        }

        /// <summary>
        /// All listener exceptions are swallowed so tracing never disrupts the caller. The event id
        /// is the numeric event type.
        /// </summary>
        public void TraceEventSafe(TraceEventType eventType, string message)
        {
            try
            {
                TraceEvent(eventType, (int)eventType, message);
                Flush();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates new TraceSource instance with the same configuration but with another source name.
        /// </summary>
        /// <param name="name">Full name of the sub TraceSource.</param>
        /// <returns>New TraceSource instance.</returns>
        public TraceSourceEx CreateSubTraceSource(string name)
        {
            // Only the switch level carries over. Listeners are not copied.
            return new TraceSourceEx(Name + "." + name, Switch.Level);
        }
    }
}
