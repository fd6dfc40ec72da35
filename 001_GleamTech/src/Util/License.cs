using System;
using System.Text;
using System.Security.Cryptography;

namespace GleamTech.Util
{
    /// <summary>
    /// Represents a product license.
    /// </summary>
    public class License
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        public License()
        {
            productID = 0;
            productVersion = 0;
            level = 0;
            licensedTo = string.Empty;
            purchaseDate = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        /// <param name="productID">The product ID.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="level">The license level.</param>
        /// <param name="licensedTo">The licensed to.</param>
        /// <param name="purchaseDate">The purchase date.</param>
        public License(int productID, int productVersion, int level, string licensedTo, string purchaseDate)
        {
            // Values are stored as given without validation.
            this.productID = productID;
            this.productVersion = productVersion;
            this.level = level;
            this.licensedTo = licensedTo;
            this.purchaseDate = purchaseDate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="secretKey">The product secret key.</param>
        public License(string licenseKey, string secretKey)
            : this(licenseKey, secretKey, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="secretKey">The product secret key.</param>
        /// <param name="oldLicense">Set to True if <paramref name="licenseKey"/> is an old style license key (if it contains slashes), otherwise set to False.</param>
        public License(string licenseKey, string secretKey, bool oldLicense)
        {
            byte[] binLicense;

            // Both encodings carry the same encrypted bytes; ConvertToNewLicenseKey and
            // ConvertToOldLicenseKey translate between them.
            if (oldLicense)
                binLicense = Convert.FromBase64String(licenseKey);
            else
                CryptoManager.Base36Decode(licenseKey, out binLicense);

            // A wrong secretKey or a damaged key can surface as a CryptographicException during
            // padding removal, or as a parse error below.
            string decryptedLicense = Decrypt(binLicense, secretKey, true);
            // The plaintext is expected as five '|'-separated fields:
            // productID|productVersion|level|licensedTo|purchaseDate. Fewer fields throw
            // IndexOutOfRangeException, non-integer numbers throw FormatException, and extra
            // fields are ignored. A '|' inside licensedTo shifts purchaseDate.
            string[] licenseTokens = decryptedLicense.Split('|');

            productID = int.Parse(licenseTokens[0]);
            productVersion = int.Parse(licenseTokens[1]);
            level = int.Parse(licenseTokens[2]);
            licensedTo = licenseTokens[3];
            purchaseDate = licenseTokens[4];
        }

        #endregion

        #region Local Variables - Properties

        private int productID;
        /// <summary>
        /// Gets the product ID.
        /// </summary>
        /// <value>The product ID.</value>
        public int ProductID
        {
            get { return productID; }
        }

        private int productVersion;
        /// <summary>
        /// Gets the product version.
        /// </summary>
        /// <value>The product version.</value>
        public int ProductVersion
        {
            get { return productVersion; }
        }

        private int level;
        /// <summary>
        /// Gets the license level.
        /// </summary>
        /// <value>The license level.</value>
        public int Level
        {
            get { return level; }
        }

        private string licensedTo;
        /// <summary>
        /// Gets the license owner.
        /// </summary>
        /// <value>The license owner.</value>
        public string LicensedTo
        {
            get { return licensedTo; }
        }

        private string purchaseDate;
        /// <summary>
        /// Gets the license purchase date.
        /// </summary>
        /// <value>The license purchase date.</value>
        public string PurchaseDate
        {
            get { return purchaseDate; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Decrypts the specified data.
        /// </summary>
        /// <param name="data">The data to decrypt.</param>
        /// <param name="secretKey">The secret key.</param>
        /// <param name="useHashing">Set to <c>true</c> to use hashing.</param>
        /// <returns>The decrypted string.</returns>
        private string Decrypt(byte[] data, string secretKey, bool useHashing)
        {
            byte[] keyArray;

            // MD5 yields 16 bytes, a valid TripleDES key length. Without hashing, the UTF-8 bytes
            // of secretKey must themselves be 16 or 24 bytes, or the Key setter throws.
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(secretKey));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(secretKey);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            // Mode and padding must match the settings used when the license was encrypted, or
            // decryption fails or yields garbage.
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // data.Length must be a multiple of the 8-byte block size.
            byte[] resultArray = cTransform.TransformFinalBlock(data, 0, data.Length);
            tdes.Clear();

            return UTF8Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Converts old style license keys to new style license keys.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>The new style license key.</returns>
        public static string ConvertToNewLicenseKey(string licenseKey)
        {
            // Only re-encodes the bytes. Nothing is decrypted, so no secret key is needed.
            return CryptoManager.Base36Encode(Convert.FromBase64String(licenseKey));
        }

        /// <summary>
        /// Converts new style license keys to old style license keys.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>The old style license key.</returns>
        public static string ConvertToOldLicenseKey(string licenseKey)
        {
            byte[] decodedKey;

            CryptoManager.Base36Decode(licenseKey, out decodedKey);

            return Convert.ToBase64String(decodedKey);
        }

        #endregion
    }
}
