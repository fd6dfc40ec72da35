/*
 * Holds the five fields carried by a license key: product id, product version, level, licensee and
 * purchase date. A key is turned into bytes from Base64 or Base36, decrypted with TripleDES using
 * an MD5 hash of the secret key, and the resulting UTF-8 text is split on '|'. The static helpers
 * convert a key between the Base64 and Base36 text forms without decrypting it.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using GleamTech.Cryptography;

namespace GleamTech.FileVista
{
    public sealed class License2010
    {
        #region Properties

        public int ProductId { get; private set;}
        public int ProductVersion { get; private set;}
        public int Level { get; private set; }
        public string LicensedTo { get; private set; }
        public string PurchaseDate { get; private set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Numbers are zero and strings are empty rather than null.
        /// </summary>
        public License2010()
        {
            ProductId = 0;
            ProductVersion = 0;
            Level = 0;
            LicensedTo = string.Empty;
            PurchaseDate = string.Empty;
        }

        public License2010(int productId, int productVersion, int level, string licensedTo, string purchaseDate)
        {
            ProductId = productId;
            ProductVersion = productVersion;
            Level = level;
            LicensedTo = licensedTo;
            PurchaseDate = purchaseDate;
        }

        public License2010(string licenseKey, string secretKey)
            : this(licenseKey, secretKey, false)
        {
        }

        /// <summary>
        /// oldLicense true reads the key as Base64; false reads it as Base36.
        /// </summary>
        public License2010(string licenseKey, string secretKey, bool oldLicense)
        {
            byte[] bytesToBeDecrypted;

            if (oldLicense)
            {
                bytesToBeDecrypted = Convert.FromBase64String(licenseKey);
            }
            else
            {
                CryptoManager.Base36Decode(licenseKey, out bytesToBeDecrypted);
            }

            var decryptedData = Decrypt(bytesToBeDecrypted, secretKey, true);
            // Expects at least five fields, e.g. "1|2|3|X|Y" gives ProductId 1, ProductVersion 2,
            // Level 3, LicensedTo "X" and PurchaseDate "Y"; fewer fields throw
            // IndexOutOfRangeException, non-numeric numbers throw FormatException, and extra
            // fields are ignored.
            var data = decryptedData.Split('|');

            ProductId = int.Parse(data[0]);
            ProductVersion = int.Parse(data[1]);
            Level = int.Parse(data[2]);
            LicensedTo = data[3];
            PurchaseDate = data[4];
        }

        #endregion

        #region Methods

        /// <summary>
        /// With hashing, MD5 yields 16 bytes, a valid TripleDES key length; without it, the UTF-8
        /// secret must itself be 16 or 24 bytes or setting Key throws. Wrong key or corrupted input
        /// usually fails the PKCS7 padding check with a CryptographicException.
        /// </summary>
        private string Decrypt(byte[] bytesToBeDecrypted, string secretKey, bool hashSecretKey)
        {
            byte[] secretKeyBytes;
            if (hashSecretKey)
            {
                using (var md5 = new MD5Managed())
                {
                    secretKeyBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(secretKey));
                }
            }
            else
            {
                secretKeyBytes = Encoding.UTF8.GetBytes(secretKey);
            }

            byte[] result;

            using (var cryptographicServiceProvider = new TripleDESCryptoServiceProvider())
            {
                cryptographicServiceProvider.Key = secretKeyBytes;
                // ECB mode uses no IV, so only the key is needed to decrypt.
                cryptographicServiceProvider.Mode = CipherMode.ECB;
                cryptographicServiceProvider.Padding = PaddingMode.PKCS7;

                result = cryptographicServiceProvider.CreateDecryptor().TransformFinalBlock(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
            }

            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Re-encodes the same bytes from Base64 to Base36, so the result decodes with oldLicense
        /// false to the same decrypted fields; ConvertToOldLicenseKey does the reverse.
        /// </summary>
        public static string ConvertToNewLicenseKey(string licenseKey)
        {
            var oldLicenseKey = Convert.FromBase64String(licenseKey);
            return CryptoManager.Base36Encode(oldLicenseKey);
        }

        public static string ConvertToOldLicenseKey(string licenseKey)
        {
            byte[] newLicenseKey;
            CryptoManager.Base36Decode(licenseKey, out newLicenseKey);
            return Convert.ToBase64String(newLicenseKey);
        }

        #endregion
    }
}
