/*
 * Encrypts and decrypts data with AES, whole byte arrays or streams, using a key and IV that
 * GetSymmetricAlgorithm derives from a secret string. Each call builds its own algorithm, so no
 * state is shared between calls. The same secret always yields the same key and IV, which is what
 * lets Decrypt reverse Encrypt. Stream variants wrap the caller's stream in
 * NotClosingCryptoStream, which writes the final padded block and frees its crypto objects when
 * disposed but leaves the wrapped stream for the caller. It also makes random hex keys.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GleamTech.AssemblyResolver
{
    public class CryptoManager
    {
        #region Constants and Fields

        /// <summary>
        /// Fixed salt for key derivation; changing it makes every earlier ciphertext undecryptable.
        /// </summary>
        static readonly byte[] Salt = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        const int KeySize = 256;
        const int BlockSize = 128;

        #endregion

        #region Encryption Methods

        public static byte[] Encrypt(byte[] bytes, string secretKey)
        {
            // TransformFinalBlock handles the whole array in one call, padding included, so the
            // input must fit in memory.
            using (var symmetricAlgorithm = GetSymmetricAlgorithm(secretKey))
            using (var cryptoTransform = symmetricAlgorithm.CreateEncryptor())
                return cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
        }

        public static void Encrypt(Stream inputStream, Stream outputStream, string secretKey)
        {
            // Disposing the wrapper flushes the final block after the copy, while outputStream
            // stays open for the caller.
            using (var w = new NotClosingCryptoStream(outputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Write))
                inputStream.CopyTo(w);
        }

        /// <summary>
        /// The caller must dispose the returned stream, or the last padded block is never written.
        /// </summary>
        public static CryptoStream GetEncryptorStream(Stream outputStream, string secretKey)
        {
            return new NotClosingCryptoStream(outputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Write);
        }

        #endregion

        #region Decryption Methods

        public static byte[] Decrypt(byte[] bytes, string secretKey)
        {
            using (var symmetricAlgorithm = GetSymmetricAlgorithm(secretKey))
            using (var cryptoTransform = symmetricAlgorithm.CreateDecryptor())
                return cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
        }

        public static void Decrypt(Stream inputStream, Stream outputStream, string secretKey)
        {
            // A wrong secret or truncated input usually fails when the padding is checked at the
            // end of the read.
            using (var r = new NotClosingCryptoStream(inputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Read))
                r.CopyTo(outputStream);
        }

        public static CryptoStream GetDecryptorStream(Stream inputStream, string secretKey)
        {
            return new NotClosingCryptoStream(inputStream, GetSymmetricAlgorithm(secretKey), CryptoStreamMode.Read);
        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// CryptoStream that owns the algorithm and transform it was built from and disposes them
        /// with itself, but not the stream it wraps.
        /// </summary>
        private class NotClosingCryptoStream : CryptoStream
        {
            private readonly SymmetricAlgorithm algorithm;
            private readonly ICryptoTransform transform;

            /// <summary>
            /// Picks an encryptor for Write and a decryptor for Read, then keeps the algorithm so
            /// Dispose can release it.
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
                // Writes any pending padded block before teardown; skipped if the caller already
                // flushed it.
                if (!HasFlushedFinalBlock)
                    FlushFinalBlock();

                transform.Dispose();
                algorithm.Dispose();

                // Passing false skips the disposing-only cleanup in CryptoStream, which is where
                // it would close the wrapped stream.
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Both key and IV come from the same PBKDF2 byte sequence, so they are fixed for a given
        /// secret.
        /// </summary>
        private static SymmetricAlgorithm GetSymmetricAlgorithm(string secretKey)
        {
            var symmetricAlgorithm = new AesCryptoServiceProvider();
            var derivedPassword = new Rfc2898DeriveBytes(secretKey, Salt);

            // 256 / 8 = 32 key bytes, then the next 128 / 8 = 16 bytes become the IV.
            symmetricAlgorithm.Key = derivedPassword.GetBytes(KeySize / 8);
            symmetricAlgorithm.IV = derivedPassword.GetBytes(BlockSize / 8);

            return symmetricAlgorithm;
        }

        #endregion

        /// <summary>
        /// Creates a cryptographically strong random string (0-9 a-f)
        /// </summary>
        /// <param name="length">Number of characters to generate (128-512 bits is recommended)</param>
        /// <param name="upperCase">Whether to lowercase or uppercase the resulting hex</param>
        public static string CreateRandomKey(int length, bool upperCase = false)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                // Each byte gives two hex characters, so an odd length rounds down: 7 gives 3
                // bytes and 6 characters; 0 or 1 gives an empty string.
                var bytes = new byte[length / 2];
                rng.GetBytes(bytes);
                return ToHex(bytes, upperCase);
            }
        }

        public static string ToHex(byte[] bytes, bool upperCase = false)
        {
            // Null and empty input both give an empty string rather than an exception.
            if (bytes == null || bytes.Length == 0)
                return string.Empty;

            // x2 pads each byte to two digits, so 10 becomes 0a and the output length is always
            // twice the byte count.
            var format = upperCase ? "{0:X2}" : "{0:x2}";
            var sb = new StringBuilder(bytes.Length * 2);

            foreach (var b in bytes)
                sb.AppendFormat(format, b);

            return sb.ToString();
        }
    }
}
