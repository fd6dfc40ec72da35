using System.Security;
using System.Security.Permissions;
using GleamTech.AspNet;
using GleamTech.AspNet.NetFramework;

namespace GleamTech.DocumentUltimate.AspNet.NetFramework
{
/// <summary>
/// Provides bootstrapping logic for the GleamTech Web Solutions.
/// </summary>
public static class WebActivation
{
    private static bool _wasPreApplicationStartInitialized;

    /// <summary>
    /// This method is designed to be called by ASP.NET during application pre-start.
    /// Calling it more than once has no further effect.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public static void PreApplicationStart()
    {
        if (_wasPreApplicationStartInitialized)
            return;

        GleamTech.AspNet.NetFramework.WebActivation.PreApplicationStart();

        // Subscribing only once keeps the configuration from loading twice when the application
        // starts.
        GleamTechWebConfiguration.ApplicationStarted += DocumentUltimateWebConfiguration.Load;

        // The flag is set only after the shared bootstrap and the handler subscription succeed, so
        // a failed attempt can run again. There is no lock.
        _wasPreApplicationStartInitialized = true;
    }
}
}
