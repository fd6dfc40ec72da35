namespace GleamTech.FileUltimate.AspNet
{
    /// <summary>
    /// The file manager's web configuration, made from its <see cref="FileUltimateConfiguration"/>.
    /// </summary>
    public class FileUltimateWebConfiguration
    {
        public FileUltimateWebConfiguration(FileUltimateConfiguration configuration)
        {
            Configuration = configuration;
        }

        public FileUltimateConfiguration Configuration { get; }
    }
}
