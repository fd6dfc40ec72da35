using System;
using System.Data.Common;
using System.Globalization;
using GleamTech.Cryptography;

namespace GleamTech.Data
{
    /// <summary>
    /// Reads a row column after column: each getter without an ordinal reads the column after the
    /// one read last, starting again at the first column on each <see cref="Read"/>. A getter with
    /// an ordinal reads that column and the next getter goes on after it. The non-nullable getters
    /// give the type's default for a NULL column (a null string for GetString).
    /// </summary>
    public sealed class OrdinalDataReader : IDisposable
    {
        private readonly DbDataReader reader;
        private int ordinal;

        public OrdinalDataReader(DbDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            ordinal = 0;
            return reader.Read();
        }

        public int GetInt32()
        {
            return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public string GetString()
        {
            return GetString(ordinal);
        }

        public string GetString(int i)
        {
            var value = GetValue(i);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool GetBoolean()
        {
            return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTime()
        {
            return Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public int? GetNullableInt32()
        {
            return GetNullableInt32(ordinal);
        }

        public int? GetNullableInt32(int i)
        {
            var value = GetValue(i);
            return value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public long? GetNullableInt64()
        {
            var value = GetValue(ordinal);
            return value == null ? (long?)null : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public bool? GetNullableBoolean()
        {
            var value = GetValue(ordinal);
            return value == null ? (bool?)null : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public DateTime? GetNullableDateTime()
        {
            var value = GetValue(ordinal);
            return value == null ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public string GetNullableString()
        {
            return GetString(ordinal);
        }

        /// <summary>
        /// Reads a column stored encrypted with <see cref="CryptoManager.Encrypt(string, string)"/>
        /// and returns it decrypted with the same key.
        /// </summary>
        public string GetSecuredString(string key)
        {
            var value = GetString(ordinal);
            return value == null ? null : CryptoManager.Decrypt(value, key);
        }

        /// <summary>
        /// The value of column i, with NULL as null; the next getter reads column i + 1.
        /// </summary>
        internal object GetValue(int i)
        {
            ordinal = i + 1;
            var value = reader.GetValue(i);
            return value is DBNull ? null : value;
        }

        internal object GetValue()
        {
            return GetValue(ordinal);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
