// Stand-in (stubs/VistaDB) for a VistaDB table of the DDA API, for appending rows: Insert starts a
// row, the Put methods set its columns, Post inserts it and reads the stored row back, so Get gives
// the values the database assigned (such as the identity).
using System;
using System.Collections.Generic;
using System.Linq;
using VistaDB.Provider;

namespace VistaDB.DDA
{
    /// <summary>
    /// Values live in one name-keyed map that ignores case, so putting a column twice keeps the
    /// last value. Post replaces the map with every column of the stored row, and Get of a name not
    /// in the map throws KeyNotFoundException. The connection belongs to the database and stays
    /// open when a table is disposed.
    /// </summary>
    public sealed class VistaDBTable : IDisposable
    {
        private readonly VistaDBConnection connection;
        private readonly string tableName;
        private readonly Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal VistaDBTable(VistaDBConnection connection, string tableName)
        {
            this.connection = connection;
            this.tableName = tableName;
        }

        public void Insert()
        {
            row.Clear();
        }

        public void PutInt32(string columnName, int value) => row[columnName] = value;

        public void PutString(string columnName, string value) => row[columnName] = value;

        public void PutBoolean(string columnName, bool value) => row[columnName] = value;

        public void PutDateTime(string columnName, DateTime value) => row[columnName] = value;

        public void PutBinary(string columnName, byte[] value) => row[columnName] = value;

        public void PutNull(string columnName) => row[columnName] = DBNull.Value;

        public void Post()
        {
            using (var command = connection.CreateCommand())
            {
                var columns = row.Keys.ToList();
                command.CommandText = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2}); SELECT * FROM [{0}] WHERE rowid = last_insert_rowid()",
                    tableName,
                    string.Join(", ", columns.Select(c => "[" + c + "]")),
                    string.Join(", ", columns.Select((c, i) => "@p" + i)));
                for (var i = 0; i < columns.Count; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = row[columns[i]];
                    command.Parameters.Add(parameter);
                }

                using (var reader = command.ExecuteReader())
                {
                    reader.Read();
                    row.Clear();
                    for (var i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.GetValue(i);
                }
            }
        }

        public VistaDBValue Get(string columnName)
        {
            return new VistaDBValue(row[columnName]);
        }

        public void Dispose()
        {
        }
    }
}
