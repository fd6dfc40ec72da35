// Stand-in (stubs/VistaDB) part: the schema changes of FileVista's Updates that SQLite's ALTER TABLE
// cannot make (see SqlTranslator), made on the schema as it stands when their turn comes.
// - A table is rebuilt as SQLite documents it: with foreign keys off and in a transaction, a table of
//   the changed definition takes the rows of the columns both have, the old table is dropped, the new
//   one takes its name, its indexes are made again and the identity's sequence is kept. Its foreign
//   keys are checked before the commit, as SQL Server checks a constraint it adds. Adding a NOT NULL
//   column to rows, or making a column NOT NULL that holds NULLs, fails as on SQL Server.
// - A PRIMARY KEY or UNIQUE constraint added to an existing table becomes a unique index; the primary
//   key of the identity column is already there (SQLite's row id is the key). A FOREIGN KEY is added
//   by a rebuild.
// - DROP INDEX and DROP CONSTRAINT drop the index of that name, else the table's constraint of that
//   name by a rebuild; the identity column's primary key stays, since SQLite's row id is the key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    internal static class SchemaChange
    {
        public static string AddConstraints(SqliteConnection connection, string table, List<string> constraints)
        {
            var identity = Definitions(connection, table).Where(IsIdentity).Select(SqlTranslator.ColumnName).FirstOrDefault();
            var indexes = new List<string>();
            var foreignKeys = new List<string>();
            foreach (var constraint in constraints.Select(c => c.Trim()))
            {
                var key = SqlTranslator.KeyRegex.Match(constraint);
                if (!key.Success)
                    foreignKeys.Add(constraint);
                else if (!key.Groups["kind"].Value.StartsWith("PRIMARY", StringComparison.OrdinalIgnoreCase)
                         || !SqlTranslator.Unquote(key.Groups["columns"].Value).Equals(identity, StringComparison.OrdinalIgnoreCase))
                    indexes.Add(string.Format("CREATE UNIQUE INDEX {0} ON {1} ({2})", key.Groups["name"].Value, table, key.Groups["columns"].Value));
            }

            if (foreignKeys.Count > 0)
                Rebuild(connection, table, definitions => definitions.AddRange(foreignKeys));
            return string.Join(";\n", indexes);
        }

        public static string DropConstraintOrIndex(SqliteConnection connection, string table, string name)
        {
            name = SqlTranslator.Unquote(name);
            if (Query(connection, "SELECT name FROM sqlite_master WHERE type = 'index' AND name = @p0 COLLATE NOCASE", name).Any())
                return "DROP INDEX [" + name + "]";

            var named = new Regex(@"\bCONSTRAINT\s+[\[""]?" + Regex.Escape(name) + @"[\]""]?\s", RegexOptions.IgnoreCase);
            var definitions = Definitions(connection, table);
            if (definitions.Any(d => SqlTranslator.IsColumn(d) && named.IsMatch(d)))
                return string.Empty;
            if (!definitions.Any(d => named.IsMatch(d + " ")))
                throw new SqliteException(string.Format("{0} is neither an index nor a constraint of {1}.", name, table));

            Rebuild(connection, table, d => d.RemoveAll(definition => named.IsMatch(definition + " ")));
            return string.Empty;
        }

        public static string Rebuild(SqliteConnection connection, string table, Action<List<string>> change)
        {
            var name = SqlTranslator.Unquote(table);
            var definitions = Definitions(connection, name);
            var columns = definitions.Where(SqlTranslator.IsColumn).Select(SqlTranslator.ColumnName).ToList();
            change(definitions);
            var copied = definitions.Where(SqlTranslator.IsColumn).Select(SqlTranslator.ColumnName)
                .Where(column => columns.Contains(column, StringComparer.OrdinalIgnoreCase)).Select(column => "[" + column + "]");
            var indexes = Query(connection, "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @p0 COLLATE NOCASE AND sql IS NOT NULL", name);
            var sequence = definitions.Any(IsIdentity) ? Query(connection, "SELECT seq FROM sqlite_sequence WHERE name = @p0 COLLATE NOCASE", name) : new List<object>();

            Execute(connection, "PRAGMA foreign_keys = OFF");
            try
            {
                Execute(connection, "BEGIN");
                try
                {
                    Execute(connection, "CREATE TABLE [" + name + "_rebuilt] (" + string.Join(", ", definitions) + ")");
                    Execute(connection, string.Format("INSERT INTO [{0}_rebuilt] ({1}) SELECT {1} FROM [{0}]", name, string.Join(", ", copied)));
                    Execute(connection, "DROP TABLE [" + name + "]");
                    Execute(connection, "ALTER TABLE [" + name + "_rebuilt] RENAME TO [" + name + "]");
                    foreach (string index in indexes)
                        Execute(connection, index);
                    foreach (var seq in sequence)
                    {
                        Execute(connection, "DELETE FROM sqlite_sequence WHERE name = @p0", name);
                        Execute(connection, "INSERT INTO sqlite_sequence (name, seq) VALUES (@p0, @p1)", name, seq);
                    }

                    if (Query(connection, "PRAGMA foreign_key_check([" + name + "])").Any())
                        throw new SqliteException(string.Format("The rows of {0} do not satisfy its foreign keys.", table));
                    Execute(connection, "COMMIT");
                }
                catch
                {
                    Execute(connection, "ROLLBACK");
                    throw;
                }
            }
            finally
            {
                Execute(connection, "PRAGMA foreign_keys = ON");
            }

            return string.Empty;
        }

        private static bool IsIdentity(string definition)
        {
            return SqlTranslator.IsColumn(definition) && Regex.IsMatch(definition, @"\bAUTOINCREMENT\b", RegexOptions.IgnoreCase);
        }

        private static List<string> Definitions(SqliteConnection connection, string table)
        {
            var createTable = Query(connection, "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE",
                SqlTranslator.Unquote(table)).SingleOrDefault() as string;
            if (createTable == null)
                throw new SqliteException("There is no table " + table + ".");
            return SqlTranslator.DefinitionsOf(createTable);
        }

        private static List<object> Query(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                var rows = new List<object>();
                while (reader.Read())
                    rows.Add(reader.GetValue(0));
                return rows;
            }
        }

        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
                command.ExecuteNonQuery();
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++)
                command.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
            return command;
        }
    }
}
