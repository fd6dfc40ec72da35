using System.Security.Cryptography;

namespace GleamTech.Cryptography
{
    /// <summary>
    /// The MD5 hash algorithm, usable where the platform's default MD5 provider is not (it computes
    /// through <see cref="MD5.Create()"/>).
    /// </summary>
    public sealed class MD5Managed : MD5
    {
        private readonly MD5 _md5 = MD5.Create();

        public override void Initialize()
        {
            _md5.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _md5.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        protected override byte[] HashFinal()
        {
            _md5.TransformFinalBlock(new byte[0], 0, 0);
            return _md5.Hash;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _md5.Dispose();
            base.Dispose(disposing);
        }
    }
}
