/*
 * Holds the viewer settings kept between requests: the web configuration id, the download file
 * name, and permissions as two flag sets. Effective permissions are the allowed bits minus the
 * denied ones. SetPermission moves bits between the sets, so the bits it touches never sit in
 * both.
 */
namespace GleamTech.DocumentUltimate.AspNet.UI
{
    using System;
    using System.ComponentModel;
    using GleamTech.AspNet.UI;
    
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class DocumentViewerState : ComponentState
    {
        internal int WebConfigurationId
        {
            get; set;
        }

        internal DocumentViewerPermissions AllowedPermissions
        {
            get; set;
        }

        internal DocumentViewerPermissions DeniedPermissions
        {
            get; set;
        }

        internal DocumentViewerPermissions EffectivePermissions
        {
            get
            {
                // Denied wins: a bit present in both sets is not effective.
                return AllowedPermissions & ~DeniedPermissions;
            }
        }

        internal string DownloadFileName
        {
            get; set;
        }

        internal bool HasPermission(
            DocumentViewerPermissions permissions)
        {
            // Needs every requested bit, so an empty request returns true here but false from
            // HasAnyPermission.
            return (EffectivePermissions & permissions) == permissions;
        }

        internal bool HasAnyPermission(
            DocumentViewerPermissions permissions)
        {
            return (EffectivePermissions & permissions) != 0;
        }

        internal void SetPermission(
            DocumentViewerPermissions permissions, bool state)
        {
            if (state)
            {
                AllowedPermissions |= permissions;
                DeniedPermissions &= ~permissions;
            }
            else
            {
                AllowedPermissions &= ~permissions;
                DeniedPermissions |= permissions;
            }
        }

        /// <summary>
        /// Any exception from GetInstance gives false, with the configuration left null.
        /// </summary>
        internal bool TryGetWebConfiguration(
            out DocumentUltimateWebConfiguration webConfiguration)
        {
            webConfiguration = null;
            try
            {
                webConfiguration =
                    DocumentUltimateWebConfiguration.
                    GetInstance(WebConfigurationId);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
