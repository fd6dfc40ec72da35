/*
 * Describes one embedded assembly as listed in the configuration and converts its resource bytes.
 * Serialize compresses with GZip and then encrypts, and Deserialize decrypts and then
 * decompresses, so each undoes the other.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using GleamTech.Cryptography;

namespace GleamTech.AssemblyResolver
{
    /// <summary>
    /// Member Order fixes the element order that DataContractSerializer writes and expects.
    /// </summary>
    [DataContract(Namespace = "")]
    public class MergedAssembly
    {
        [DataMember(Order = 1)]
        public string FileName { get; set; }

        [DataMember(Order = 2)]
        public string ResourceName { get; set; }

        [DataMember(Order = 3)]
        public string AssemblyName { get; set; }

        [DataMember(Order = 4)]
        public AssemblyType Type { get; set; }

        [DataMember(Order = 5)]
        public AssemblyPlatform Platform { get; set; }

        [DataMember(Order = 6)]
        public AssemblyArchitecture Architecture { get; set; }

        [DataMember(Order = 7)]
        public DateTime DateModified { get; set; }

        [DataMember(Order = 8)]
        public long Size { get; set; }

        /// <summary>
        /// Not a data member; Register sets it on the entries it keeps, and extraction reads the
        /// resource from that container.
        /// </summary>
        internal ContainerAssembly ContainerAssembly { get; set; }

        public static void Serialize(Stream inputStream, Stream outputStream)
        {
            // The GZip stream is disposed first, which flushes its last block into the encryptor.
            // It leaves the encryptor open so the outer using can finish the encryption.
            using (var encryptorStream = CryptoManager.GetEncryptorStream(outputStream))
            {
                using (var gZipStream = new GZipStream(encryptorStream, CompressionMode.Compress, true))
                    inputStream.CopyTo(gZipStream);
            }
        }

        public static void Deserialize(Stream inputStream, Stream outputStream)
        {
            using (var decryptStream = CryptoManager.GetDecryptorStream(inputStream))
            {
                using (var gZipStream = new GZipStream(decryptStream, CompressionMode.Decompress, true))
                    gZipStream.CopyTo(outputStream);
            }
        }
    }
}
