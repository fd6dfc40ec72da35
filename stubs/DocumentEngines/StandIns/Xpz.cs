// Part of the stand-ins of the commercial document engines (see README: Stand-ins): the XPZ format
// of the viewer in its plainest form, a zip of the page images 1.png, 2.png, ... in page order.
// With a password the zip is encrypted: the file is then "XPZE", a 16-byte IV and the zip encrypted
// with AES-256-CBC (PKCS7 padding) under the SHA-256 hash of the password's UTF-8 bytes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StandIns
{
    internal static class Xpz
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("XPZE");

        public static void Write(IList<Page> pages, Stream output, double dpi, string password)
        {
            var zipData = new MemoryStream();
            using (var zip = new ZipArchive(zipData, ZipArchiveMode.Create, true))
                for (var i = 0; i < pages.Count; i++)
                    using (var bitmap = Raster.Render(pages[i], dpi))
                    using (var entry = zip.CreateEntry((i + 1) + ".png", CompressionLevel.NoCompression).Open())
                        bitmap.Save(entry, System.Drawing.Imaging.ImageFormat.Png);

            if (password == null)
            {
                zipData.Position = 0;
                zipData.CopyTo(output);
                return;
            }

            using (var aes = CreateAes(password))
            {
                aes.GenerateIV();
                output.Write(Magic, 0, Magic.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                var encrypted = aes.CreateEncryptor().TransformFinalBlock(zipData.ToArray(), 0, (int)zipData.Length);
                output.Write(encrypted, 0, encrypted.Length);
            }
        }

        public static List<Page> Read(ZipArchive zip)
        {
            return zip.Entries.Where(e => e.Name.EndsWith(".png")).OrderBy(e => int.Parse(Path.GetFileNameWithoutExtension(e.Name))).Select(e =>
            {
                using (var stream = e.Open())
                using (var image = Image.FromStream(Reader.ToSeekable(stream)))
                    return Reader.ImagePage(image);
            }).ToList();
        }

        /// <summary>
        /// An encrypted XPZ is decrypted first; a plain one is returned as it is.
        /// </summary>
        public static Stream Decrypt(Stream data, string password)
        {
            var bytes = ((MemoryStream)Reader.ToSeekable(data)).ToArray();
            if (bytes.Length < 20 || !bytes.Take(4).SequenceEqual(Magic))
                return new MemoryStream(bytes);

            using (var aes = CreateAes(password ?? throw new InvalidOperationException("The XPZ document is encrypted and no password is given.")))
            {
                aes.IV = bytes.Skip(4).Take(16).ToArray();
                return new MemoryStream(aes.CreateDecryptor().TransformFinalBlock(bytes, 20, bytes.Length - 20));
            }
        }

        private static Aes CreateAes(string password)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            return aes;
        }
    }
}
