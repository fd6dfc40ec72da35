namespace GleamTech.FileVista
{
    /// <summary>
    /// How FileVista is licensed; stored by name in the LicenseMode setting.
    /// </summary>
    public enum LicenseMode
    {
        Unlicensed,
        Trial,
        Purchased
    }
}
