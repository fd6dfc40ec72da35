/*
 * Decides license features from the base class's numeric Type cast to the nested enum. Developer,
 * Site and Professional are fully licensed, but only Developer and Professional are
 * watermark-free.
 */
using System;
using GleamTech.Reflection;

class ProductLicense : GleamTech.Configuration.LicenseBase
{
    public ProductLicense(string licenseKey, AssemblyInfo assemblyInfo) :
        base(licenseKey, assemblyInfo, false)
    {
    }

    protected override bool IsFullyLicensed()
    {
        switch ((LicenseType)Type)
        {
            case LicenseType.Developer:
            case LicenseType.Site:
            case LicenseType.Professional: return true;
            default: return false;
        }
    }

    protected override bool IsWatermarkFree()
    {
        switch ((LicenseType)Type)
        {
            case LicenseType.Developer:
            case LicenseType.Professional: return true;
            default: return false;
        }
    }

    /// <summary>
    /// The cast depends on declaration order, 0 for Developer through 6 for Distribution.
    /// </summary>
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
}
