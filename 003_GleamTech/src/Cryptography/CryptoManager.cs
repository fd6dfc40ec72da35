/*
 * Offers password-keyed AES encryption of strings, byte arrays and streams, plus helpers for MD5
 * hex hashing, salted password hashes, random hex keys, base-36 and base-64 text encodings and a
 * repeating-key XOR. Every symmetric entry point calls GetSymmetricAlgorithm, which derives a key
 * and IV from the secret alone, so the same secret always gives the same key and IV and any
 * Encrypt overload pairs with the matching Decrypt. String encryption sends ciphertext through
 * Base36Encode, and string decryption reverses it with Base36Decode. The stream variants wrap the
 * caller's stream in NotClosingCryptoStream, which owns and disposes the algorithm and transform
 * but leaves the wrapped stream open.
 */
namespace GleamTech.Cryptography
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Provides cryptography methods.
    /// </summary>
    public static class CryptoManager
    {
        /// <summary>
        /// Digit table shared by both ulong conversions; a character's index is its digit value, so
        /// both directions must use this same order.
        /// </summary>
        private const string Base36Characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        #region Symmetric Encryption

        /// <summary>
        /// Encrypts the given string using Password-Based Encryption (.NET-Only).
        /// </summary>
        public static string Encrypt(string stringToBeEncrypted, string secretKey)
        {
            using (var algorithm = GetSymmetricAlgorithm(secretKey))
            {
                byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(stringToBeEncrypted);
                using (var encryptor = algorithm.CreateEncryptor())
                {
                    // AES ciphertext here is a whole number of 16-byte blocks, so it splits evenly
                    // into 8-byte base-36 groups and decodes back without extra zero bytes (for
                    // example, 16 bytes become two groups and decode to 16 bytes).
                    return Base36Encode(encryptor.TransformFinalBlock(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length));
                }
            }
        }

        /// <summary>
        /// Decrypts the given string using Password-Based Decryption (.NET-Only).
        /// </summary>
        public static string Decrypt(string stringToBeDecrypted, string secretKey)
        {
            using (var algorithm = GetSymmetricAlgorithm(secretKey))
            {
                byte[] bytesToBeDecrypted;
                // The decoded length is 8 bytes per dash-separated group, which matches the
                // ciphertext length only because Encrypt produced a multiple of 16 bytes.
                Base36Decode(stringToBeDecrypted, out bytesToBeDecrypted);

                using (var decryptor = algorithm.CreateDecryptor())
                {
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                    return Encoding.UTF8.GetString(decryptedBytes);
                }
            }
        }

        private static SymmetricAlgorithm GetSymmetricAlgorithm(string secretKey)
        {
            var algorithm = new AesCryptoServiceProvider();

            //placeholder salt
            var rfc2898DeriveBytes = new Rfc2898DeriveBytes(secretKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

            // Key then IV are taken from one derived byte sequence: 32 bytes for the key
            // (AES-256), then the next 16 bytes for the IV. Swapping or resizing these calls
            // changes both values and makes existing ciphertext undecryptable.
            algorithm.Key = rfc2898DeriveBytes.GetBytes(32);
            algorithm.IV = rfc2898DeriveBytes.GetBytes(16);

            return algorithm;
        }

        /// <summary>
        /// Encrypts the given bytes using Password-Based Encryption (.NET-Only).
        /// </summary>
        public static byte[] Encrypt(byte[] bytes, string secretKey)
        {
            using (var algorithm = GetSymmetricAlgorithm(secretKey))
            {
                using (var encryptor = algorithm.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Encrypts the given input stream using Password-Based Encryption (.NET-Only).
        /// </summary>
        public static void Encrypt(Stream inputStream, Stream outputStream, string secretKey)
        {
            // Disposing the wrapper writes the final padded block before the output stream is used
            // further.
            using (var cryptoStream = new NotClosingCryptoStream(outputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Write))
            {
                inputStream.CopyTo(cryptoStream);
            }
        }

        /// <summary>
        /// Creates a new encryptor stream that will wrap the output stream using Password-Based Encryption (.NET-Only).
        /// </summary>
        public static CryptoStream GetEncryptorStream(Stream outputStream, string secretKey)
        {
            // The caller must dispose the returned stream; otherwise the final padded block is
            // never written and the output cannot be decrypted.
            return new NotClosingCryptoStream(outputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Write);
        }

        /// <summary>
        /// Decrypts the given bytes using Password-Based Decryption (.NET-Only).
        /// </summary>
        public static byte[] Decrypt(byte[] bytes, string secretKey)
        {
            using (var algorithm = GetSymmetricAlgorithm(secretKey))
            {
                using (var decryptor = algorithm.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Decrypts the given input stream using Password-Based Decryption (.NET-Only).
        /// </summary>
        public static void Decrypt(Stream inputStream, Stream outputStream, string secretKey)
        {
            using (var cryptoStream = new NotClosingCryptoStream(inputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Read))
            {
                cryptoStream.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Creates a new decryptor stream that will wrap the input stream using Password-Based Decryption (.NET-Only).
        /// </summary>
        public static CryptoStream GetDecryptorStream(Stream inputStream, string secretKey)
        {
            return new NotClosingCryptoStream(inputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Read);
        }

        /// <summary>
        /// CryptoStream that owns its algorithm and transform and, on dispose, releases them
        /// without closing the stream it wraps.
        /// </summary>
        private class NotClosingCryptoStream : CryptoStream
        {
            private readonly SymmetricAlgorithm algorithm;
            private readonly ICryptoTransform transform;

            /// <summary>
            /// The mode picks the transform: Write gets an encryptor, Read gets a decryptor. The
            /// private constructor keeps the transform so Dispose can release it.
            /// </summary>
            public NotClosingCryptoStream(Stream stream, SymmetricAlgorithm algorithm, CryptoStreamMode mode)
                : this(stream, mode == CryptoStreamMode.Write ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor(), mode)
            {
                this.algorithm = algorithm;
            }

            private NotClosingCryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
                : base(stream, transform, mode)
            {
                this.transform = transform;
            }

            protected override void Dispose(bool disposing)
            {
                // Writes the final block if nobody flushed it, so disposing alone completes the
                // encrypted output.
                if (!HasFlushedFinalBlock)
                    FlushFinalBlock();

                transform.Dispose();
                algorithm.Dispose();

                // Passing false skips the base's disposing branch, which is where the wrapped
                // stream would be closed, so the caller's stream stays open.
                base.Dispose(false);
            }
        }
        #endregion


        /// <summary>
        /// Hashes the given string.
        /// </summary>
        public static string Hash(string stringToBeHashed, bool upperCase = false) { using (var hashAlgorithm = MD5.Create()) return ToHex(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(stringToBeHashed)), upperCase); }

        /// <summary>
        /// Generates a random key with specified string length using cryptographically random bytes.
        /// </summary>
        public static string CreateRandomKey(int stringLength, bool upperCase = false) { using (var randomNumberGenerator = new RNGCryptoServiceProvider()) { var randomBytes = new byte[stringLength / 2]; randomNumberGenerator.GetBytes(randomBytes); return ToHex(randomBytes, upperCase); } }

        /// <summary>
        /// Converts the given bytes to hexadecimal string.
        /// </summary>
        public static string ToHex(byte[] bytes, bool upperCase = false)
        {
            // Null or empty input gives an empty string.
            if (bytes == null || bytes.Length == 0)
                return string.Empty;

            // Two digits per byte keep the output at twice the byte count, for example 0x0A gives
            // "0a" or "0A".
            string format = (upperCase ? "{0:X2}" : "{0:x2}");
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                builder.AppendFormat(format, b);

            return builder.ToString();
        }

        /// <summary>
        /// Converts the given string to a 36 radix base string.
        /// </summary>
        public static string Base36Encode(string stringToBeEncoded) { return Base36Encode(Encoding.UTF8.GetBytes(stringToBeEncoded)); }

        /// <summary>
        /// Converts the given bytes to a 36 radix base string.
        /// </summary>
        public static string Base36Encode(byte[] bytesToBeEncoded)
        {
            UInt64 unsignedLong;
            var stringBuilder = new StringBuilder();

            // Reads the input in 8-byte groups; each group becomes one base-36 number followed by
            // a dash.
            for (int i = 0; i < bytesToBeEncoded.Length; i += 8)
            {
                int numBytes = bytesToBeEncoded.Length - i;
                if (numBytes < 8)
                {
                    // A short final group is zero-padded to 8 bytes, so decoding returns those
                    // zeros; for example "Hi" (2 bytes) decodes to 8 bytes.
                    var temporaryBuffer = new byte[8];
                    for (int j = 0; j < numBytes; j++)
                        temporaryBuffer[j] = bytesToBeEncoded[i + j];

                    unsignedLong = BitConverter.ToUInt64(temporaryBuffer, 0);
                }
                else
                {
                    // BitConverter uses the machine's byte order, and the decoder uses the same
                    // order to reverse it.
                    unsignedLong = BitConverter.ToUInt64(bytesToBeEncoded, i);
                }

                stringBuilder.Append(ULongToBase36(unsignedLong));
                stringBuilder.Append('-');
            }

            // Removes only the dash after the last group.
            return stringBuilder.ToString().TrimEnd('-');
        }

        /// <summary>
        /// Converts the given 36 radix string to corresponding bytes.
        /// </summary>
        public static string Base36Decode(string stringToBeDecoded)
        {
            byte[] decodedBytes;
            Base36Decode(stringToBeDecoded, out decodedBytes);

            // Strips the zero characters that come from padding the final 8-byte group, so "Hi"
            // comes back as "Hi".
            return Encoding.UTF8.GetString(decodedBytes).TrimEnd(new char());
        }

        /// <summary>
        /// Converts the given 36 radix string to bytes.
        /// </summary>
        public static void Base36Decode(string stringToBeDecoded, out byte[] decodedBytes)
        {
            string[] stringBlocks = stringToBeDecoded.Split('-');

            // Every group yields exactly 8 bytes, so the result length is always 8 times the group
            // count.
            decodedBytes = new byte[8 * stringBlocks.Length];

            int bytePosition = 0;
            foreach (string stringBlock in stringBlocks)
            {
                ulong unsignedLong = Base36ToULong(stringBlock);
                BitConverter.GetBytes(unsignedLong).CopyTo(decodedBytes, bytePosition);
                bytePosition += 8;
            }
        }

        private static ulong Base36ToULong(string base36String)
        {
            int index = 0;
            ulong result = 0;
            // Upper-casing lets lower-case input match the upper-case digit table.
            base36String = base36String.ToUpperInvariant().Trim();

            do
            {
                int num = Base36Characters.IndexOf(base36String[index]);
                // Builds the value one digit at a time, most significant first: for "2S", 2*36 +
                // 28 = 100.
                result = result * 36 + (uint)num;
                index++;
            }
            while (index < base36String.Length);

            return result;
        }

        private static string ULongToBase36(UInt64 unsignedLong)
        {
            // Thirteen positions suffice because 36^13 is larger than the largest ulong, while
            // 36^12 is not.
            uint index = 12; // Array 13 Chars Length - 1
            var result = new char[index + 1];

            do
            {
                UInt64 remainder = unsignedLong % 36;
                // Digits fill the buffer from the right; unused left positions stay as zero
                // characters.
                result[index] = Base36Characters[(int)remainder];
                unsignedLong = (unsignedLong - remainder) / 36;
                index -= 1;
            }
            while (unsignedLong > 0);

            // Trimming the zero characters leaves only the written digits; 0 still gives "0"
            // because the loop runs once.
            return new string(result).Trim(new char());
        }


        /// <summary>
        /// Converts the given string to a base64 string.
        /// </summary>
        public static string Base64Encode(string stringToBeEncoded) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringToBeEncoded)); }

        /// <summary>
        /// Converts the given base64 string to a non-base64 string.
        /// </summary>
        public static string Base64Decode(string stringToBeDecoded) { return Encoding.UTF8.GetString(Convert.FromBase64String(stringToBeDecoded)); }

        
        /// <summary>
        /// Creates a password hash with salt.
        /// </summary>
        public static string CreatePassword(string password)
        {
            if (password == null)
                return null;

            // Sixteen random bytes become a 32-character upper-case hex salt.
            string salt = CreateRandomKey(32, true);

            // Stored form is the 32-character upper-case MD5 hex of password plus salt, followed
            // by the salt, 64 characters in all.
            return Hash(password + salt, true) + salt;
        }

        /// <summary>
        /// Returns true if the plain text password equals the hash.
        /// </summary>
        public static bool PasswordEquals(string password, string passwordHashWithSalt)
        {
            // Splits the stored value at 32 characters, the hash length, matching the layout
            // CreatePassword writes.
            string salt = passwordHashWithSalt.Substring(32);
            string hash = passwordHashWithSalt.Substring(0, 32);

            // Both sides are upper-case hex, so an ordinal comparison suffices.
            return Hash(password + salt, true).Equals(hash, StringComparison.Ordinal);
        }

        /// <summary>
        /// Converts a Uri-safe Base64 string to a regular string.
        /// </summary>
        /// <param name="s">Uri-safe Base64 string to decode.</param>
        public static string DecodeUriSafeBase64(string s)
        {
            // Maps the URI-safe characters back to standard base-64: '-' becomes '+' and '_'
            // becomes '/'.
            s = Regex.Replace(s, @"[-_]", m => { return (m.Value == "-" ? "+" : "/"); });

            // Restores the stripped padding so the length is a multiple of 4, for example "YQ"
            // becomes "YQ==" and decodes to "a".
            switch (s.Length % 4)
            {
                case 1: s += "==="; break;
                case 2: s += "=="; break;
                case 3: s += "="; break;
            }

            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        /// <summary>
        /// Encrypts/Decrypts using XOR algorithm.
        /// </summary>
        public static string XorEncryptOrDecrypt(string text, string key)
        {
            // Empty text is returned before the key is read.
            if (text.Length == 0)
                return text;

            var resultBuilder = new StringBuilder();
            for (int textIndex = 0; textIndex < text.Length; textIndex++)
            {
                char character = text[textIndex];
                // The key repeats over the text; running the result through again with the same
                // key restores the original, since XOR-ing twice cancels out.
                int keyIndex = textIndex % key.Length;
                uint keyCharacter = key[keyIndex];
                char encryptedCharacter = (char)(character ^ keyCharacter);
                resultBuilder.Append(encryptedCharacter);
            }

            return resultBuilder.ToString();
        }

        /// <summary>
        /// Returns a 36-base string for the given integer.
        /// </summary>
        public static string Base36Encode(long number)
        {
            if (number == 0)
                return "0";

            // Sixty-four characters is ample, since a long needs at most 13 base-36 digits.
            const int length = 64; //num bytes
            int index = length - 1;
            // The sign is dropped, so a number and its negation encode the same.
            long value = Math.Abs(number);

            var result = new char[length];

            while (value != 0)
            {
                int code = (int)(value % 36);
                // Uses lower-case digits, unlike the upper-case table used for byte encoding; for
                // example 100 gives "2s" (2*36 + 28).
                result[index--] = "0123456789abcdefghijklmnopqrstuvwxyz"[code];

                value /= 36;
            }

            return new string(result, index + 1, length - index - 1);
        }
    }
}
