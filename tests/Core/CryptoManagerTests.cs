/*
 * Tests CryptoManager's round trips. Text and streams encrypted with a key must decrypt with that
 * key, and a different key must not give back the plain text. Equal passwords are salted into
 * different stored values that both still compare equal. Hash and Base36 give a fixed digest and a
 * reversible encoding.
 */
using System;
using System.IO;
using System.Text;
using GleamTech.Cryptography;
using Xunit;

namespace Tests.Core
{
    public class CryptoManagerTests
    {
        [Fact]
        public void EncryptedText_DecryptsOnlyWithTheSameKey()
        {
            var encrypted = CryptoManager.Encrypt("secret text", "key1");

            Assert.NotEqual("secret text", encrypted);
            Assert.Equal("secret text", CryptoManager.Decrypt(encrypted, "key1"));
            // Decrypting with the wrong key may throw or may return other text. Either way the
            // test passes, since a null result also differs from the plain text.
            string wrong;
            try { wrong = CryptoManager.Decrypt(encrypted, "key2"); }
            catch (Exception) { wrong = null; }
            Assert.NotEqual("secret text", wrong);
        }

        [Fact]
        public void EncryptedStream_RoundTrips()
        {
            var input = new MemoryStream(Encoding.UTF8.GetBytes("stream content"));
            var encrypted = new MemoryStream();
            CryptoManager.Encrypt(input, encrypted, "key");

            var decrypted = new MemoryStream();
            // The encrypted bytes are copied into a new stream so that reading starts at position
            // 0. The stream written by Encrypt is left positioned at its end.
            CryptoManager.Decrypt(new MemoryStream(encrypted.ToArray()), decrypted, "key");

            Assert.Equal("stream content", Encoding.UTF8.GetString(decrypted.ToArray()));
        }

        [Fact]
        public void Password_IsSaltedAndCompared()
        {
            var first = CryptoManager.CreatePassword("p@ss");
            var second = CryptoManager.CreatePassword("p@ss");

            // Two calls for the same password give different results, so a random salt goes into
            // each. PasswordEquals must read that salt back to match both.
            Assert.NotEqual(first, second);
            Assert.True(CryptoManager.PasswordEquals("p@ss", first));
            Assert.True(CryptoManager.PasswordEquals("p@ss", second));
            // Changing the case of one letter fails, so the comparison is case-sensitive.
            Assert.False(CryptoManager.PasswordEquals("P@ss", first));
        }

        [Fact]
        public void Hash_IsTheMd5Digest()
        {
            // The expected value is 32 lowercase hex characters, that is, a 16-byte digest written
            // as hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CryptoManager.Hash("abc"));
            Assert.Equal("hello", CryptoManager.Base36Decode(CryptoManager.Base36Encode("hello")));
        }
    }
}
