using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using GleamTech.Reflection;

namespace GleamTech.Configuration
{
    /// <summary>
    /// Configuration of a licensed product. Without a licence that allows use, the product runs in a
    /// trial of ProductConfigurationAttribute.TrialDays days, which starts at its first use and is
    /// remembered per TrialGuid on this machine (a file named by the GUID under the common
    /// application data folder, GleamTech/Trials, holding the start date).
    /// </summary>
    public abstract class ProductConfiguration<T> : ConfigurationBase<T> where T : ProductConfiguration<T>, new()
    {
        protected static AssemblyInfo AssemblyInfoInternal { get; } = new AssemblyInfo(typeof(T).Assembly);

        public string LicenseKey { get; set; }

        /// <summary>
        /// Reads the key; throws when it is not a valid licence of this product.
        /// </summary>
        protected abstract LicenseBase CreateLicense(string licenseKey);

        /// <summary>
        /// True when no licence allows use and the trial has expired.
        /// </summary>
        protected bool CheckLicense()
        {
            if (!string.IsNullOrWhiteSpace(LicenseKey))
            {
                try
                {
                    if (CreateLicense(LicenseKey).AllowsUse)
                        return false;
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(AssemblyInfoInternal.Product + " license key is not valid: " + ex.Message);
                }
            }

            var attribute = typeof(T).GetCustomAttribute<ProductConfigurationAttribute>();
            return attribute == null || DateTime.UtcNow - GetTrialStartDate(attribute.TrialGuid) > TimeSpan.FromDays(attribute.TrialDays);
        }

        private static DateTime GetTrialStartDate(string trialGuid)
        {
            var file = GetTrialFile(Environment.SpecialFolder.CommonApplicationData, trialGuid);
            try
            {
                return ReadOrStartTrial(file);
            }
            catch (UnauthorizedAccessException)
            {
                // Where the machine-wide folder cannot be written, the trial is kept per user.
                return ReadOrStartTrial(GetTrialFile(Environment.SpecialFolder.LocalApplicationData, trialGuid));
            }
        }

        private static string GetTrialFile(Environment.SpecialFolder folder, string trialGuid)
        {
            return Path.Combine(Environment.GetFolderPath(folder), "GleamTech", "Trials", trialGuid.Trim('{', '}').ToLowerInvariant());
        }

        private static DateTime ReadOrStartTrial(string file)
        {
            lock (typeof(ProductConfiguration<T>))
            {
                if (File.Exists(file))
                    return DateTime.Parse(File.ReadAllText(file).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();

                var startDate = DateTime.UtcNow;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, startDate.ToString("o", CultureInfo.InvariantCulture));
                return startDate;
            }
        }
    }
}
