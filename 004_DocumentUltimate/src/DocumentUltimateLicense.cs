/*
 * Maps a license's numeric Type onto the LicenseType tiers and answers two tier questions for the
 * LicenseBase base class, which supplies Type and decides how the answers are used.
 */
using GleamTech.Configuration;
using GleamTech.Reflection;

internal class DocumentUltimateLicense : LicenseBase
{
    internal enum LicenseType
    {
        Developer,
        DeveloperOem,
        Site,
        SiteOem,
        Professional,
        Enterprise,
        Distribution
    }

    public DocumentUltimateLicense(string licenseKey, AssemblyInfo assemblyInfo)
        : base(licenseKey, assemblyInfo, false)
    {
    }

    protected override bool IsLicensedLevel()
    {
        // True only for Developer, Site and Professional; the OEM tiers, Enterprise, Distribution
        // and any out-of-range value fall to false.
        switch ((LicenseType)Type)
        {
            case LicenseType.Developer:
            case LicenseType.Site:
            case LicenseType.Professional:
                return true;

            default:
                return false;
        }
    }

    protected override bool IsDeveloperOrProfessional()
    {
        // Same as above but without Site.
        switch ((LicenseType)Type)
        {
            case LicenseType.Developer:
            case LicenseType.Professional:
                return true;

            default:
                return false;
        }
    }
}
