/*
 * Classifies the base class's integer license type against the nested enum, answering whether a
 * license counts as full or as developer/professional.
 */
using System;
using GleamTech.Configuration;
using GleamTech.Reflection;

class ProductLicense : LicenseBase
{
	public ProductLicense(string licenseKey, AssemblyInfo assemblyInfo) : base(licenseKey, assemblyInfo, false)
	{
	}

	#region 1.8 LICENSE CODE

	/// <summary>
	/// OEM variants, Enterprise and Distribution return false here.
	/// </summary>
	protected override bool IsFullLicenseType()
	{
		switch (base.Type)
		{
			case (int)LicenseType.Developer:
			case (int)LicenseType.Site:
			case (int)LicenseType.Professional:
				return true;
			default:
				return false;
		}
	}

	protected override bool IsDeveloperOrProfessional()
	{
		switch ((LicenseType)base.Type)
		{
			case LicenseType.Developer:
			case LicenseType.Professional:
				return true;
			default:
				return false;
		}
	}

	#endregion

	#region LicenseType enum

	/// <summary>
	/// Values run 0 to 6 in declared order; Type is compared against them, so reordering members
	/// changes results.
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

	#endregion
}
