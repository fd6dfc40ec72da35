// Stand-in (stubs/VistaDB) for VistaDB's data reader, over a SQLite reader. SQLite gives every
// whole number of an expression (COUNT, @@IDENTITY, ...) and of an identity column as Int64; VistaDB
// and SQL Server give Int32, so those values come back as Int32 when they fit. Int, Bit and
// DateTime columns already come back as Int32, Boolean and DateTime from Mono.Data.Sqlite.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public sealed class VistaDBDataReader : DbDataReader
    {
        private readonly SqliteDataReader reader;

        internal VistaDBDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override int Depth => reader.Depth;

        public override int FieldCount => reader.FieldCount;

        public override bool HasRows => reader.HasRows;

        public override bool IsClosed => reader.IsClosed;

        public override int RecordsAffected => reader.RecordsAffected;

        public override object GetValue(int ordinal)
        {
            var value = reader.GetValue(ordinal);
            return value is long number && IsInt32(ordinal) && number >= int.MinValue && number <= int.MaxValue
                ? (object)(int)number
                : value;
        }

        public override Type GetFieldType(int ordinal)
        {
            var type = reader.GetFieldType(ordinal);
            return type == typeof(long) && IsInt32(ordinal) ? typeof(int) : type;
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));

        public override long GetInt64(int ordinal) => reader.GetInt64(ordinal);

        public override bool GetBoolean(int ordinal) => reader.GetBoolean(ordinal);

        public override byte GetByte(int ordinal) => reader.GetByte(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override char GetChar(int ordinal) => reader.GetChar(ordinal);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);

        public override DateTime GetDateTime(int ordinal) => reader.GetDateTime(ordinal);

        public override decimal GetDecimal(int ordinal) => reader.GetDecimal(ordinal);

        public override double GetDouble(int ordinal) => reader.GetDouble(ordinal);

        public override float GetFloat(int ordinal) => reader.GetFloat(ordinal);

        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);

        public override short GetInt16(int ordinal) => reader.GetInt16(ordinal);

        public override string GetName(int ordinal) => reader.GetName(ordinal);

        public override int GetOrdinal(string name) => reader.GetOrdinal(name);

        public override string GetString(int ordinal) => reader.GetString(ordinal);

        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);

        public override DataTable GetSchemaTable() => reader.GetSchemaTable();

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override bool NextResult() => reader.NextResult();

        public override bool Read() => reader.Read();

        public override void Close() => reader.Close();

        /// <summary>
        /// An expression (no declared type) or an identity column (declared INTEGER by SqlTranslator).
        /// </summary>
        private bool IsInt32(int ordinal)
        {
            var declaredType = reader.GetDataTypeName(ordinal);
            return string.IsNullOrEmpty(declaredType) || declaredType.Equals("INTEGER", StringComparison.OrdinalIgnoreCase);
        }
    }
}
