/*
 * Binds DocumentUltimate to the generic ProductConfiguration base. The attribute sets a 30-day
 * trial and a known companion assembly, and CreateLicense wraps each key in a
 * DocumentUltimateLicense. The remaining members expose protected base state to the assembly: the
 * license check, the instance id, the current instance and indexed instances.
 */
using GleamTech.Configuration;
using GleamTech.Reflection;

namespace GleamTech.DocumentUltimate
{
    [ProductConfiguration(TrialDays = 30, 
        TrialGuid = "{d20b7498-3426-4b6f-aa19-7cec0f7943e5}",
        KnownAssemblies = "GleamTech.FileUltimate")]
    public sealed class DocumentUltimateConfiguration : ProductConfiguration<DocumentUltimateConfiguration>
    {
        protected override LicenseBase CreateLicense(string licenseKey)
        {
            return new DocumentUltimateLicense(licenseKey, AssemblyInfo);
        }

        internal bool HasValidLicense()
        {
            return CheckLicense();
        }

        internal int InstanceId
        {
            get { return base.InstanceId; }
        }

        protected override void InitCurrent()
        {
            // Initializing the current instance only runs Load.
            Load();
        }

        public static DocumentUltimateConfiguration Current
        {
            get { return CurrentInternal; }
        }

        public static AssemblyInfo AssemblyInfo
        {
            get { return AssemblyInfoInternal; }
        }

        internal static DocumentUltimateConfiguration GetInstance(int index)
        {
            // The index is not checked here, so an out-of-range value fails in the Instances
            // lookup.
            return Instances[index];
        }
    }
}
