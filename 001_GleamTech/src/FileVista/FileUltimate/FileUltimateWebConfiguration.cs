using GleamTech.AspNet;
using GleamTech.Reflection;
using GleamTech.Web.UI;

namespace GleamTech.FileUltimate.AspNet
{
    /// <summary>
    /// The file manager's web configuration, made from its <see cref="FileUltimateConfiguration"/>:
    /// registers the file manager's resources (those of the control in GleamTech.Web.UI) as the
    /// resource store "fu".
    /// </summary>
    public class FileUltimateWebConfiguration
    {
        public FileUltimateWebConfiguration(FileUltimateConfiguration configuration)
        {
            Configuration = configuration;

            AssemblyResourceStore assemblyResourceStore;
            if (!ResourceManager.TryGet("fu", out assemblyResourceStore))
                ResourceManager.Register(new AssemblyResourceStore("fu", typeof(FileManager)));
        }

        public FileUltimateConfiguration Configuration { get; }
    }
}
