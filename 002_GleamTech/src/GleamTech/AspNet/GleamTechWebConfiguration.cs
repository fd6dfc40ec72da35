using System;

namespace GleamTech.AspNet
{
    /// <summary>
    /// Web-wide events of the GleamTech components.
    /// </summary>
    public static class GleamTechWebConfiguration
    {
        private static readonly object StartLock = new object();
        private static bool _started;

        /// <summary>
        /// Raised once, when the web application has started (after Application_Start), before the
        /// first request is handled; components register their handlers and resources here.
        /// </summary>
        public static event Action ApplicationStarted;

        internal static void OnApplicationStarted()
        {
            lock (StartLock)
            {
                if (_started)
                    return;

                _started = true;
                ApplicationStarted?.Invoke();
            }
        }
    }
}
