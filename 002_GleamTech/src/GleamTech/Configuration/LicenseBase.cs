using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GleamTech.Cryptography;
using GleamTech.Reflection;

namespace GleamTech.Configuration
{
    /// <summary>
    /// A product licence read from its key. A key is the Base36 form of a 2-byte length, the UTF-8
    /// text <c>product|type|owner|yyyyMMdd|majorVersion</c> and an RSA SHA-256 signature of that
    /// text made with the key pair that strong-named the product's assembly. Only a key signed for
    /// the assembly's public key, for the same product and (unless ignoreVersion) a version not
    /// older than the assembly's, is valid; the product's hooks then decide what the licence allows.
    /// </summary>
    public abstract class LicenseBase
    {
        protected LicenseBase(string licenseKey, AssemblyInfo assemblyInfo, bool ignoreVersion)
        {
            byte[] data;
            try
            {
                CryptoManager.Base36Decode(licenseKey.Trim(), out data);
            }
            catch (Exception ex)
            {
                throw new FormatException("The license key is not valid.", ex);
            }

            var textLength = data.Length < 2 ? -1 : (data[0] << 8) | data[1];
            if (textLength < 0 || data.Length < 2 + textLength)
                throw new FormatException("The license key is not valid.");

            var textBytes = data.Skip(2).Take(textLength).ToArray();
            var signature = data.Skip(2 + textLength).ToArray();
            if (!VerifySignature(textBytes, signature, assemblyInfo.Assembly.GetName().GetPublicKey()))
                throw new FormatException("The license key is not valid.");

            var fields = Encoding.UTF8.GetString(textBytes).Split('|');
            if (fields.Length != 5 || !fields[0].Equals(assemblyInfo.Product, StringComparison.OrdinalIgnoreCase))
                throw new FormatException("The license key is not for " + assemblyInfo.Product + ".");

            Type = int.Parse(fields[1], CultureInfo.InvariantCulture);
            Owner = fields[2];
            PurchaseDate = DateTime.ParseExact(fields[3], "yyyyMMdd", CultureInfo.InvariantCulture);
            Version = new Version(int.Parse(fields[4], CultureInfo.InvariantCulture), 0);

            if (!ignoreVersion && Version.Major < assemblyInfo.Version.Major)
                throw new FormatException("The license key is for an older version of " + assemblyInfo.Product + ".");
        }

        protected int Type { get; }

        public string Owner { get; }

        public DateTime PurchaseDate { get; }

        public Version Version { get; }

        /// <summary>
        /// The licence key encrypted for passing in a URL (e.g. to an upgrade page).
        /// </summary>
        public static string ToEncryptedKey(string licenseKey)
        {
            return Uri.EscapeDataString(CryptoManager.Encrypt(licenseKey ?? string.Empty, typeof(LicenseBase).FullName));
        }

        /// <summary>
        /// Whether this licence lets the product run without trial limits.
        /// </summary>
        internal bool AllowsUse => IsFullyLicensed();

        protected virtual bool IsFullyLicensed()
        {
            return false;
        }

        protected virtual bool IsWatermarkFree()
        {
            return false;
        }

        protected virtual bool HasEnterpriseFeaturesInternal()
        {
            return false;
        }

        protected virtual bool HasFlexibleUpgradeFeaturesInternal()
        {
            return false;
        }

        private static bool VerifySignature(byte[] text, byte[] signature, byte[] strongNamePublicKey)
        {
            // A strong-name public key is a 12-byte header followed by a CryptoAPI public key blob;
            // an assembly without a strong name has none, so no key can be valid for it.
            if (strongNamePublicKey == null || strongNamePublicKey.Length <= 12 || signature.Length == 0)
                return false;

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(strongNamePublicKey.Skip(12).ToArray());
                return rsa.VerifyData(text, CryptoConfig.MapNameToOID("SHA256"), signature);
            }
        }
    }
}
