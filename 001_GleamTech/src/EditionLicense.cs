/*
 * Describes a license edition. The constructor lets LicenseBase process the key, then maps the
 * base's numeric Type onto a static table of edition names, descriptions and user limits, which
 * three read-only properties expose. Both overrides return false, declining trial and unlicensed
 * use for this license type.
 */
using System;
using System.Collections.Generic;
using GleamTech.Configuration;
using GleamTech.Reflection;

internal class EditionLicense : LicenseBase
{
    /// <summary>
    /// The explicit numbers matter because the constructor casts base.Type straight to this enum,
    /// so renumbering a member would attach a different table entry to existing keys.
    /// </summary>
    internal enum LicenseEdition
    {
        Micro = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        XLarge = 4,
        Enterprise = 5,
        EnterpriseSource = 6,
        Business10 = 7,
        Business50 = 8,
        Business250 = 9,
        Business1000 = 10,
        Enterprise2 = 11,
        Source = 12
    }

    /// <summary>
    /// This holder is mutable, but its instances live in the static table and are shared by every
    /// EditionLicense. Setting a property on one would therefore change all licenses of that
    /// edition.
    /// </summary>
    private class EditionDetails
    {
        private string name;

        private string description;

        private int userLimit;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public int UserLimit
        {
            get
            {
                return userLimit;
            }
            set
            {
                userLimit = value;
            }
        }
    }

    /// <summary>
    /// Holds one entry for each of the thirteen enum members. int.MaxValue is the user limit for
    /// every edition described as unlimited, so no int user count can exceed it. Names and limits
    /// are not unique: Enterprise and Enterprise2 are both named "Enterprise", and Business50 and
    /// Large both allow 50 users.
    /// </summary>
    private static readonly Dictionary<LicenseEdition, EditionDetails> Editions = new Dictionary<LicenseEdition, EditionDetails>
    {
        {
            LicenseEdition.Business10,
            new EditionDetails
            {
                Name = "B10",
                Description = "10 user accounts, One single domain and all its subdomains",
                UserLimit = 10
            }
        },
        {
            LicenseEdition.Business50,
            new EditionDetails
            {
                Name = "B50",
                Description = "50 user accounts, One single domain and all its subdomains",
                UserLimit = 50
            }
        },
        {
            LicenseEdition.Business250,
            new EditionDetails
            {
                Name = "B250",
                Description = "250 user accounts, One single domain and all its subdomains",
                UserLimit = 250
            }
        },
        {
            LicenseEdition.Business1000,
            new EditionDetails
            {
                Name = "B1000",
                Description = "1000 user accounts, One single domain and all its subdomains",
                UserLimit = 1000
            }
        },
        {
            LicenseEdition.Enterprise2,
            new EditionDetails
            {
                Name = "Enterprise",
                Description = "Unlimited user accounts, Multiple domains which you own",
                UserLimit = int.MaxValue
            }
        },
        {
            LicenseEdition.Source,
            new EditionDetails
            {
                Name = "Source",
                Description = "Unlimited user accounts, Multiple customer domains, Full source code",
                UserLimit = int.MaxValue
            }
        },
        {
            LicenseEdition.Micro,
            new EditionDetails
            {
                Name = "Micro",
                Description = "5 user accounts",
                UserLimit = 5
            }
        },
        {
            LicenseEdition.Small,
            new EditionDetails
            {
                Name = "Small",
                Description = "15 user accounts",
                UserLimit = 15
            }
        },
        {
            LicenseEdition.Medium,
            new EditionDetails
            {
                Name = "Medium",
                Description = "25 user accounts",
                UserLimit = 25
            }
        },
        {
            LicenseEdition.Large,
            new EditionDetails
            {
                Name = "Large",
                Description = "50 user accounts",
                UserLimit = 50
            }
        },
        {
            LicenseEdition.XLarge,
            new EditionDetails
            {
                Name = "X-Large",
                Description = "100 user accounts",
                UserLimit = 100
            }
        },
        {
            LicenseEdition.Enterprise,
            new EditionDetails
            {
                Name = "Enterprise",
                Description = "Unlimited user accounts",
                UserLimit = int.MaxValue
            }
        },
        {
            LicenseEdition.EnterpriseSource,
            new EditionDetails
            {
                Name = "Enterprise + Source",
                Description = "Unlimited user accounts, Full source code",
                UserLimit = int.MaxValue
            }
        }
    };

    /// <summary>
    /// Assigned once in the constructor and never null afterwards, since every table value is a
    /// constructed object and a failed lookup throws instead of returning.
    /// </summary>
    private readonly EditionDetails details;

    public string EditionName
    {
        get
        {
            return details.Name;
        }
    }

    public string Description
    {
        get
        {
            return details.Description;
        }
    }

    public int UserLimit
    {
        get
        {
            return details.UserLimit;
        }
    }

    public EditionLicense(string licenseKey, AssemblyInfo assemblyInfo, bool ignoreVersion = false)
        : base(licenseKey, assemblyInfo, ignoreVersion)
    {
        // The base constructor runs first, so Type is already set here. A Type with no table
        // entry, such as 13, throws KeyNotFoundException, and construction fails rather than
        // producing a license without details.
        details = Editions[(LicenseEdition)base.Type];
    }

    protected override bool AllowsTrialUse()
    {
        return false;
    }

    protected override bool AllowsUnlicensedUse()
    {
        return false;
    }
}
