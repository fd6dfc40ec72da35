/*
 * Holds the viewer state that the handler reads back: the configuration instance id and two
 * permission flag sets. Allowed and denied flags combine into the effective permissions that the
 * download methods check.
 */
using GleamTech.AspNet.UI;
using GleamTech.DocumentUltimate.Caching;
using System.ComponentModel;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <exclude/>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class DocumentViewerState : ComponentState
    {
        public int WebConfigurationId { get; set; }
        public DocumentViewerPermissions AllowedPermissions { get; set; }
        public DocumentViewerPermissions DeniedPermissions { get; set; }

        /// <summary>
        /// Denied wins over allowed. For example, Allowed = All and Denied = Download leaves every
        /// flag except Download.
        /// </summary>
        internal DocumentViewerPermissions EffectivePermissions =>
            (AllowedPermissions & ~DeniedPermissions);

        internal bool HasPermission(DocumentViewerPermissions permissions)
        {
            // Every requested flag must be present, while HasAnyPermission needs only one of them.
            return (EffectivePermissions & permissions) == permissions;
        }

        internal bool HasAnyPermission(DocumentViewerPermissions permissions)
        {
            return (EffectivePermissions & permissions) != 0;
        }

        internal void SetPermission(DocumentViewerPermissions permissions, bool state)
        {
            // Both sets are updated so the other set cannot contradict the new setting.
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

        internal bool TryGetConfiguration(out DocumentUltimateWebConfiguration webConfiguration)
        {
            webConfiguration = null;

            // Any exception from GetInstance yields false with a null configuration, and the cause
            // is discarded.
            try
            {
                webConfiguration = DocumentUltimateWebConfiguration.GetInstance(WebConfigurationId);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
