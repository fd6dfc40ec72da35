using System.Security.Permissions;
using GleamTech.AspNet;

namespace GleamTech.DocumentUltimate.AspNet
{
    /// <summary>
    /// This is a designated class used for initialization of Web and Mvc components before the http pipeline begins.
    /// </summary>
    public static class WebActivation
    {
        /// <summary>
        /// Not synchronized; repeated calls after the first return at once.
        /// </summary>
        private static bool _initialized;

        [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
        public static void PreApplicationStart()
        {
            // Guard against calling this method multiple times
            if (_initialized)
                return;

            GleamTech.AspNet.WebActivation.PreApplicationStart();

#pragma warning disable CS0618
            // Component registration is deferred until the application has started, so handlers
            // and resources see the final configuration.
            GleamTechWebConfiguration.ApplicationStarted += DocumentUltimateWebConfiguration.RegisterComponents;
#pragma warning restore CS0618

            _initialized = true;
        }
    }
}
