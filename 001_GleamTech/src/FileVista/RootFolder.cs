/*
 * Describes one root folder as a given user sees it. Its name and location have the user name
 * variables filled in, a physical location may take the user's logon credential, and for a
 * location with variables, creation of that folder is attempted. The static helpers replace and
 * detect the four variables case-insensitively. The InheritanceTree and AccessControls properties
 * start empty, with access controls keyed case-insensitively by string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GleamTech.AspNet;
using GleamTech.FileSystems;
using GleamTech.FileSystems.Physical;
using GleamTech.Web.UI;
using GleamTech.FileVista.Models;
using GleamTech.Security;

namespace GleamTech.FileVista
{
    public class RootFolder
    {
        #region Properties

        /// <summary>
        /// The same four tokens feed both VariableRegex and the ContainsVariables search. A token
        /// added here also needs a value in ReplaceVariables, or the lookup there throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly string[] VairableStrings =
            {"{User}", "{Domain}", "{UserWithDomain}", "{user.name}"};

        private static readonly Regex VariableRegex = new Regex(string.Join("|", VairableStrings), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        
        public int ModelId { get; private set; }

        public string Name { get; private set; }

        public Location Location { get; private set; }

        public InheritanceTree<AccessControl> InheritanceTree { get; private set; }

        public Dictionary<string, AccessControl> AccessControls { get; private set; }

        #endregion

        #region Constructors

        public RootFolder(RootFolderModel sourceModel, User user)
        {
            ModelId = sourceModel.Id;
            Name = ReplaceVariables(sourceModel.Name, user.NameInfo);
            Location = (Location)sourceModel.Location;

            if (user.LogonCredential != null)
            {
                PhysicalLocation physicalLocation = Location as PhysicalLocation;
                // The logon credential is used only when the location has no impersonation info of
                // its own.
                if (physicalLocation != null && physicalLocation.ImpersonationInfo == null)
                {
                    physicalLocation.UserName = user.LogonCredential.UserName;
                    physicalLocation.Password = user.LogonCredential.Password;
                }
            }
            
#region Create user's home folder (only if it doesn't exist already)

            // Variables are checked on the location before replacement. Any failure while creating
            // the folder is swallowed, so construction still succeeds.
            if (ContainsVariables(Location))
            {
                Location = ReplaceVariables(Location, user.NameInfo);

                try
                {
                    using (FileSystem fileSystem = new FileManagerRootFolder{Name = Name, Location = Location}.GetFolder(FileManagerAccessControl.Root)
                        .GetFileSystem())
                        fileSystem.Create();
                }
                catch
                {
                    //Ignore any exception
                }
            }

#endregion
            
            InheritanceTree = new InheritanceTree<AccessControl>();

            AccessControls = new Dictionary<string, AccessControl>(StringComparer.OrdinalIgnoreCase);
        }
        #endregion

        #region Public Methods

        public static Location ReplaceVariables(Location location, UserNameInfo userNameInfo)
        {
            // The given location is changed in place and returned. A null or empty path is left as
            // it is.
            if (!string.IsNullOrEmpty(location.Path))
                location.Path = ReplaceVariables(location.Path, userNameInfo);
            
            return location;
        }

        public static string ReplaceVariables(string original, UserNameInfo userNameInfo)
        {
            var keyValuePairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"{UserWithDomain}", userNameInfo.UserName},
                {"{Domain}", userNameInfo.Domain},
                {"{User}", userNameInfo.UserNameWithoutDomain},
                //Legacy {user.name} matches {UserWithDomain} for backwards compatibility
                {"{user.name}", userNameInfo.UserName}
            };

            // Each match is looked up by its own text. Because the dictionary is case-insensitive,
            // "{USER}" and "{user}" both map to the user name without domain.
            return VariableRegex.Replace(original, m => keyValuePairs[m.Value]);
        }

        public static bool ContainsVariables(Location location)
        {
            return !string.IsNullOrEmpty(location.Path) && ContainsVariables(location.Path);
        }

        public static bool ContainsVariables(string original)
        {
            // A case-insensitive substring search for the same tokens the regex matches.
            return VairableStrings.Any(v => original.IndexOf(v, StringComparison.OrdinalIgnoreCase) > -1);
        }

        #endregion
    }
}
