/*
 * Maps a license's numeric type to one of a fixed set of edition definitions and exposes that
 * edition's name, description and user limit. The base class receives the key and assembly info;
 * the constructor then casts the base Type to Editions and looks up the definition once. Both the
 * enterprise and flexible-upgrade feature checks report false.
 */
using System.Collections.Generic;
using GleamTech.Configuration;
using GleamTech.Reflection;

namespace GleamTech.FileVista
{
    internal class License : LicenseBase
    {
        #region Nested Types

        /// <summary>
        /// Values come from declaration order, Micro = 0 through Source = 12, so inserting or
        /// reordering members changes which edition a given Type number maps to; for example, 7 is
        /// B10.
        /// </summary>
        internal enum Editions
        {
            Micro, Small, Medium, Large, XLarge, Enterprise, EnterpriseSource, //Version 1.0/2.0 editions for reference
            B10, B50, B250, B1000, Enterprise2, Source //Version 3.0 editions
        }

        private class EditionDefinition
        {
            public string Name { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// Editions described as unlimited carry int.MaxValue here.
            /// </summary>
            public int TotalUsers { get; set; }
        }

        /// <summary>
        /// Holds one entry for each of the 13 Editions members, so any defined value finds a
        /// definition; a Type outside 0 to 12 throws KeyNotFoundException in the constructor.
        /// Display names are not unique: Enterprise2 and Enterprise are both shown as "Enterprise".
        /// </summary>
        private static readonly Dictionary<Editions, EditionDefinition> LicenseDefinitionsInternal =
            new Dictionary<Editions, EditionDefinition>
            {
                {
                    Editions.B10, new EditionDefinition
                    {
                        Name = "B10",
                        Description = "10 user accounts, One single domain and all its subdomains",
                        TotalUsers = 10
                    }
                },
                {
                    Editions.B50, new EditionDefinition
                    {
                        Name = "B50",
                        Description = "50 user accounts, One single domain and all its subdomains",
                        TotalUsers = 50
                    }
                },
                {
                    Editions.B250, new EditionDefinition
                    {
                        Name = "B250",
                        Description = "250 user accounts, One single domain and all its subdomains",
                        TotalUsers = 250
                    }
                },
                {
                    Editions.B1000, new EditionDefinition
                    {
                        Name = "B1000",
                        Description = "1000 user accounts, One single domain and all its subdomains",
                        TotalUsers = 1000
                    }
                },
                {
                    Editions.Enterprise2, new EditionDefinition
                    {
                        Name = "Enterprise",
                        Description = "Unlimited user accounts, Multiple domains which you own",
                        TotalUsers = int.MaxValue
                    }
                },
                {
                    Editions.Source, new EditionDefinition
                    {
                        Name = "Source",
                        Description = "Unlimited user accounts, Multiple customer domains, Full source code",
                        TotalUsers = int.MaxValue
                    }
                },

                //Version 1.0/2.0 editions for reference
                {
                    Editions.Micro, new EditionDefinition
                    {
                        Name = "Micro",
                        Description = "5 user accounts",
                        TotalUsers = 5
                    }
                },
                {
                    Editions.Small, new EditionDefinition
                    {
                        Name = "Small",
                        Description = "15 user accounts",
                        TotalUsers = 15
                    }
                },
                {
                    Editions.Medium, new EditionDefinition
                    {
                        Name = "Medium",
                        Description = "25 user accounts",
                        TotalUsers = 25
                    }
                },
                {
                    Editions.Large, new EditionDefinition
                    {
                        Name = "Large",
                        Description = "50 user accounts",
                        TotalUsers = 50
                    }
                },
                {
                    Editions.XLarge, new EditionDefinition
                    {
                        Name = "X-Large",
                        Description = "100 user accounts",
                        TotalUsers = 100
                    }
                },
                {
                    Editions.Enterprise, new EditionDefinition
                    {
                        Name = "Enterprise",
                        Description = "Unlimited user accounts",
                        TotalUsers = int.MaxValue
                    }
                },
                {
                    Editions.EnterpriseSource, new EditionDefinition
                    {
                        Name = "Enterprise + Source",
                        Description = "Unlimited user accounts, Full source code",
                        TotalUsers = int.MaxValue
                    }
                }
            };

        /// <summary>
        /// Assigned once in the constructor; the three edition properties read from it.
        /// </summary>
        private readonly EditionDefinition LicenseDefinition;

        #endregion

        #region Constructors

        internal License(string licenseKey, AssemblyInfo assemblyInfo, bool ignoreVersion = false)
            : base(licenseKey, assemblyInfo, ignoreVersion: ignoreVersion)
        {
            // For example, a Type of 9 casts to B250, so EditionName is "B250" and
            // EditionTotalUsers is 250.
            LicenseDefinition = LicenseDefinitionsInternal[(Editions)Type];
        }
        #endregion
        #region Public properties

        public string EditionName => LicenseDefinition.Name;
        public string EditionDescription => LicenseDefinition.Description;
        public int EditionTotalUsers => LicenseDefinition.TotalUsers;

        #endregion

        #region Override

        /// <summary>
        /// Both feature checks report false for every edition of this license.
        /// </summary>
        protected override bool HasEnterpriseFeaturesInternal() => false;
        protected override bool HasFlexibleUpgradeFeaturesInternal() => false;

        #endregion
    }
}
