/*
 * Runs the DocumentUltimate web setup once, before the ASP.NET application starts, through the
 * assembly-level PreApplicationStartMethod. It first runs the shared activation and then
 * subscribes InitializeWebResources to ApplicationStarted.
 */
using System.ComponentModel;
using System.Security.Permissions;
using GleamTech.AspNet;

[assembly: System.Web.PreApplicationStartMethod(typeof(GleamTech.DocumentUltimate.AspNet.WebActivation), "PreApplicationStart")]

namespace GleamTech.DocumentUltimate.AspNet
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class WebActivation
    {
        static bool _isActivated;

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void PreApplicationStart()
        {
            // Guards against running the shared activation and the subscription twice.
            if (_isActivated)
                return;

            GleamTech.AspNet.WebActivation.PreApplicationStart();

            GleamTechWebConfiguration.ApplicationStarted += DocumentUltimateWebConfiguration.InitializeWebResources;

            _isActivated = true;
        }
    }
}
