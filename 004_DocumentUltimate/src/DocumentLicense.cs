/*
 * Decides license tiers from the base class's Type cast to the nested enum, whose values follow
 * declaration order from zero. Developer, Site and Professional count as full licenses, and only
 * Developer and Professional count as professional.
 */
using System;
using GleamTech.Configuration;
using GleamTech.Reflection;

class DocumentLicense : LicenseBase
{
    public DocumentLicense(string licenseKey, AssemblyInfo assemblyInfo)
		: base(licenseKey, assemblyInfo, false)
	{
	}

    protected override bool IsFullLicense()
    {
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

    protected override bool IsProfessional()
    {
        LicenseType type = (LicenseType)Type;

        return (type == LicenseType.Developer ||
            type == LicenseType.Professional);
    }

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
