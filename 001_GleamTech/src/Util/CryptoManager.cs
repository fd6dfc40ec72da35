/*
 * Turns strings into reversible ciphertext text and back, hashes strings, creates random hex keys
 * and converts bytes to hex or to a dash-separated base-36 text. Encrypt derives a Rijndael key
 * and IV from the secret and the fixed salt, encrypts the UTF-8 bytes and base-36 encodes the
 * result, and Decrypt undoes those steps in reverse order. The base-36 form packs bytes eight at a
 * time into 64-bit numbers, so decoding yields a length rounded up to a multiple of eight.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GleamTech.Util
{
    public static class CryptoManager
    {
        private const string SALT = "23@2#?e8*3c";
        private const string ALLOWED_CHARACTERS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        #region Rijndael

        /// <summary>
        /// Key and IV come from successive GetBytes calls on one derivation, so the 32 key bytes
        /// are taken before the 16 IV bytes; Decrypt must repeat the same order with the same
        /// secret to reproduce both.
        /// </summary>
        public static string Encrypt(string stringToBeEncrypted, string secretKey)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            byte[] stringToBeEncryptedAsBytes = Encoding.UTF8.GetBytes(stringToBeEncrypted);

            PasswordDeriveBytes key = new PasswordDeriveBytes(secretKey, Encoding.UTF8.GetBytes(SALT));
            rijndaelManaged.Key = key.GetBytes(32);
            rijndaelManaged.IV = key.GetBytes(16);

            ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor();
            // With the default padding the ciphertext is a whole number of 16-byte blocks, which
            // is also a multiple of 8, so its base-36 form decodes back to exactly these bytes
            // with no extra zeros.
            byte[] encoded = encryptor.TransformFinalBlock(stringToBeEncryptedAsBytes, 0, stringToBeEncryptedAsBytes.Length);
            rijndaelManaged.Clear();

            return Base36Encode(encoded);
        }

        public static string Decrypt(string stringToBeDecrypted, string secretKey)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            byte[] stringToBeDecryptedBytes;
            // Uses the byte-array overload rather than the string one, so no trailing zero bytes
            // are trimmed before decryption.
            Base36Decode(stringToBeDecrypted, out stringToBeDecryptedBytes);

            PasswordDeriveBytes key = new PasswordDeriveBytes(secretKey, Encoding.UTF8.GetBytes(SALT));
            rijndaelManaged.Key = key.GetBytes(32);
            rijndaelManaged.IV = key.GetBytes(16);

            ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor();
            byte[] decrypted = decryptor.TransformFinalBlock(stringToBeDecryptedBytes, 0, stringToBeDecryptedBytes.Length);
            rijndaelManaged.Clear();

            return Encoding.UTF8.GetString(decrypted);
        } 

        #endregion
        
        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes as 32 uppercase hex characters.
        /// </summary>
        public static string Hash(string stringToBeHashed)
        {
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
            byte[] hashed = md5CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(stringToBeHashed));
            md5CryptoServiceProvider.Clear();

            return ToHex(hashed);
        }

        /// <summary>
        /// length counts hex characters, so half as many random bytes are drawn: CreateKey(32)
        /// reads 16 bytes and returns 32 characters, while an odd length such as 5 reads 2 bytes
        /// and returns 4 characters.
        /// </summary>
        public static string CreateKey(int length)
        {
            var randomNumberGenerator = new RNGCryptoServiceProvider();
            byte[] data = new byte[length/2];
            randomNumberGenerator.GetBytes(data);

            return ToHex(data);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF"; null or
        /// empty input gives an empty string.
        /// </summary>
        public static string ToHex(byte[] bytes)
        {
            if ((bytes == null) || (bytes.Length == 0))
                return string.Empty;

            var builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                builder.AppendFormat("{0:X2}", b);

            return builder.ToString();
        }

        #region Base36

        public static string Base36Encode(string stringToBeEncoded)
        {
            return Base36Encode(Encoding.UTF8.GetBytes(stringToBeEncoded));
        }

        /// <summary>
        /// Each 8-byte chunk becomes one base-36 number, with the numbers joined by '-'. A 10-byte
        /// input gives two numbers, the second built from 2 real bytes and 6 zero bytes; empty
        /// input gives an empty string.
        /// </summary>
        public static string Base36Encode(byte[] bytesToBeEncoded)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < bytesToBeEncoded.Length; i += 8)
            {
                ulong uintOfCurrent; 
                int lengthOfCurrent = bytesToBeEncoded.Length - i;
                if (lengthOfCurrent < 8)
                {
                    var lastBytes = new byte[8];
                    for (int b = 0; b < lengthOfCurrent; b++)
                        lastBytes[b] = bytesToBeEncoded[i + b];

                    // BitConverter uses the machine's byte order, so encoding and decoding agree
                    // when both run with the same endianness.
                    uintOfCurrent = BitConverter.ToUInt64(lastBytes, 0);
                }
                else
                    uintOfCurrent = BitConverter.ToUInt64(bytesToBeEncoded, i);

                stringBuilder.Append(ToBase36(uintOfCurrent));
                stringBuilder.Append('-');
            }

            // Removes the separator appended after the last chunk.
            return stringBuilder.ToString().TrimEnd('-');
        }

        public static string Base36Decode(string stringToBeDecoded)
        {
            byte[] decodedBytes;
            Base36Decode(stringToBeDecoded, out decodedBytes);

            // Zero bytes added as padding by Base36Encode become NUL characters here; all trailing
            // NUL characters are stripped.
            return Encoding.UTF8.GetString(decodedBytes).TrimEnd((char)0);
        }

        public static void Base36Decode(string stringToBeDecoded, out byte[] decodedBytes)
        {
            var parts = stringToBeDecoded.Split(new[] {'-'});
            
            // Every dash-separated part yields exactly 8 bytes, so the output is 8 × parts long,
            // including any padding from the final chunk.
            decodedBytes = new byte[8 * parts.Length];

            int offset = 0;
            foreach (string part in parts)
            {
                ulong decodedNumber = FromBase36(part);
                byte[] uintBytes = BitConverter.GetBytes(decodedNumber);
                uintBytes.CopyTo(decodedBytes, offset);
                offset += 8;
            }
        }
        
        /// <summary>
        /// Reads digits from the most significant end, multiplying the total by 36 at each step:
        /// "11" gives 1×36+1 = 37. Input is uppercased and trimmed first, so lowercase digits
        /// decode the same.
        /// </summary>
        private static ulong FromBase36(string base36String)
        {
            int charIndex = 0;
            int num = 0;
            ulong result = 0;
            base36String = base36String.ToUpperInvariant().Trim();

            do
            {
                num = ALLOWED_CHARACTERS.IndexOf(base36String[charIndex]);
                result = (result * 36) + (uint)num;
                charIndex++;
            }
            while (charIndex < base36String.Length);

            return result;
        }

        /// <summary>
        /// Fills a 13-slot array from the right, one base-36 digit per step. For 37 the first step
        /// puts '1' in slot 12, the second puts '1' in slot 11, and trimming the unused NUL slots
        /// leaves "11"; zero gives "0".
        /// </summary>
        private static string ToBase36(ulong baseTenNumber)
        {
            uint charPos = 12;
            ulong num = 0;
            var chArray = new char[charPos + 1];
            do
            {
                num = baseTenNumber % 36;
                chArray[charPos] = ALLOWED_CHARACTERS[(int)num];
                baseTenNumber = (baseTenNumber - num) / 36;
                charPos--;
            }
            while (0 < (long)baseTenNumber);
            char[] trimChars = {'\0' };
            return new string(chArray).Trim(trimChars);
        }

        #endregion
    }
}
