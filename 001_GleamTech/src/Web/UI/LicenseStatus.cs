namespace GleamTech.Web.UI
{
    /// <summary>
    /// The result of the licence key check of the FileManager control.
    /// </summary>
    public enum LicenseStatus
    {
        DesignMode,
        InvalidOrMissingLicense,
        Valid
    }
}
