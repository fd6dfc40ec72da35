namespace GleamTech.FileUltimate
{
    /// <summary>
    /// The file manager's configuration as FileVista sets it: the licence key its file manager runs
    /// under ("Integrated", licensed with FileVista).
    /// </summary>
    public class FileUltimateConfiguration
    {
        public string LicenseKey { get; set; }
    }
}
