using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using GleamTech.AspNet.NetFramework;
using GleamTech.Examples;

[assembly: PreApplicationStartMethod(typeof(GleamTech.AspNet.WebActivation), "PreApplicationStart")]

namespace GleamTech.AspNet
{
    /// <summary>
    /// Started by ASP.NET before the application starts (the assembly's PreApplicationStartMethod):
    /// registers the module that routes requests to handlers and raises ApplicationStarted, and the
    /// handlers of this library.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class WebActivation
    {
        private static bool _isActivated;

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void PreApplicationStart()
        {
            if (_isActivated)
                return;

            HttpApplication.RegisterModule(typeof(GleamTechHttpModule));

            HandlerRouter.Register<ResourceHandler>(ResourceManager.HandlerPath);
            HandlerRouter.Register<ExampleExplorerHandler>(ExamplesConfiguration.HandlerPath);
            ResourceManager.Register(ExampleExplorer.AssemblyResourceStore);

            _isActivated = true;
        }
    }
}
