// Stand-in (stubs/VistaDB) part: rewrites the VistaDB SQL and T-SQL that FileVista sends into SQLite.
// - A batch is split into statements at ";" and, as T-SQL allows, where DECLARE, INSERT or a SELECT
//   that is not part of the statement before it (INSERT ... SELECT, UNION [ALL] SELECT) starts one.
// - CREATE TABLE: an "Int IDENTITY(1, 1)" column becomes "INTEGER PRIMARY KEY AUTOINCREMENT" (an
//   identity that is never reused), and a PRIMARY KEY constraint on it is dropped as already there;
//   [type] brackets go; SmallDateTime becomes DateTime (read back as DateTime); text columns get
//   COLLATE NOCASE in a case-insensitive database, so comparisons and unique indexes on them
//   ignore case (SQLite folds ASCII letters only).
// - ALTER TABLE [T] ADD CONSTRAINT ... [, CONSTRAINT ...]: folded into the CREATE TABLE of [T] when
//   the same batch creates it (SQLite cannot add constraints later); otherwise a PRIMARY KEY or
//   UNIQUE constraint becomes a unique index, and a FOREIGN KEY is refused.
// - @@IDENTITY and SCOPE_IDENTITY() become last_insert_rowid().
// - DECLARE @T TABLE (...) becomes a temporary table [@T] (dropped first, so it lives for the
//   batch as a table variable does), and later references to @T name it.
// - DELETE [T] FROM [T] JOIN ... WHERE ... becomes DELETE FROM [T] WHERE rowid IN (SELECT ...).
// Everything else is valid SQLite as written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VistaDB.Provider
{
    internal static class SqlTranslator
    {
        private static readonly Regex TokenRegex = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|@@?\w+|<>|<=|>=|!=|\w+|\s+|.",
            RegexOptions.Singleline);
        private static readonly Regex ColumnRegex = new Regex(
            @"^(?<name>\[[^\]]+\]|\w+)\s+\[?(?<type>\w+)\]?\s*(?<size>\(\s*\d+(?:\s*,\s*\d+)?\s*\))?(?<rest>.*)$",
            RegexOptions.Singleline);
        private static readonly Regex ConstraintRegex = new Regex(@"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK)\b", RegexOptions.IgnoreCase);
        private static readonly Regex KeyRegex = new Regex(@"^CONSTRAINT\s+(?<name>\S+)\s+(?<kind>PRIMARY\s+KEY|UNIQUE)\s*\((?<columns>[^)]*)\)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex IdentityRegex = new Regex(@"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex TextTypeRegex = new Regex(@"^N?(VAR)?CHAR$|^N?TEXT$", RegexOptions.IgnoreCase);

        public static string Translate(string sql, bool caseInsensitive)
        {
            var createdTables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var tableVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var output = new List<Func<string>>();

            foreach (var tokens in Split(sql))
            {
                for (var i = 0; i < tokens.Count; i++)
                    if (tokens[i].Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                        tokens[i] = "last_insert_rowid()";
                    else if (tokens[i].Equals("SCOPE_IDENTITY", StringComparison.OrdinalIgnoreCase))
                        tokens[i] = "last_insert_rowid";
                    else if (tableVariables.Contains(tokens[i]))
                        tokens[i] = "[" + tokens[i] + "]";

                var positions = Enumerable.Range(0, tokens.Count).Where(i => !IsSpace(tokens[i])).ToList();
                var words = positions.Select(i => tokens[i].ToUpperInvariant()).ToList();
                var text = string.Concat(tokens);

                if (words.Count > 3 && words[0] == "CREATE" && words[1] == "TABLE")
                {
                    var name = tokens[positions[2]];
                    var open = tokens.IndexOf("(");
                    var items = SplitList(tokens.GetRange(open + 1, tokens.LastIndexOf(")") - open - 1));
                    createdTables[Unquote(name)] = items;
                    output.Add(() => CreateTable(name, items, caseInsensitive));
                }
                else if (words.Count > 4 && words[0] == "ALTER" && words[1] == "TABLE" && words[3] == "ADD" && words[4] == "CONSTRAINT")
                {
                    var name = tokens[positions[2]];
                    var constraints = SplitList(tokens.GetRange(positions[3] + 1, tokens.Count - positions[3] - 1));
                    List<string> items;
                    if (createdTables.TryGetValue(Unquote(name), out items))
                        items.AddRange(constraints);
                    else
                        foreach (var constraint in constraints)
                        {
                            var key = KeyRegex.Match(constraint.Trim());
                            if (!key.Success)
                                throw new NotSupportedException("SQLite cannot add this constraint to an existing table: " + constraint.Trim());
                            var index = string.Format("CREATE UNIQUE INDEX {0} ON {1} ({2})", key.Groups["name"].Value, name, key.Groups["columns"].Value);
                            output.Add(() => index);
                        }
                }
                else if (words.Count > 2 && words[0] == "DECLARE" && words[2] == "TABLE")
                {
                    var name = tokens[positions[1]];
                    tableVariables.Add(name);
                    var columns = string.Concat(tokens.Skip(tokens.IndexOf("(")));
                    output.Add(() => "DROP TABLE IF EXISTS temp.[" + name + "]; CREATE TEMP TABLE [" + name + "] " + columns);
                }
                else if (words.Count > 2 && words[0] == "DELETE" && words[1] != "FROM" && words[2] == "FROM")
                {
                    var name = tokens[positions[1]];
                    var from = string.Concat(tokens.Skip(positions[2] + 1));
                    output.Add(() => "DELETE FROM " + name + " WHERE rowid IN (SELECT " + name + ".rowid FROM" + from + ")");
                }
                else
                    output.Add(() => text);
            }

            return string.Join(";\n", output.Select(statement => statement()));
        }

        private static List<List<string>> Split(string sql)
        {
            var statements = new List<List<string>>();
            var current = new List<string>();
            string first = null, previous = null;
            var depth = 0;
            var hasSelect = false;

            foreach (Match match in TokenRegex.Matches(sql))
            {
                var token = match.Value;
                if (IsSpace(token))
                {
                    current.Add(token);
                    continue;
                }

                var word = token.ToUpperInvariant();
                if (depth == 0 && (token == ";" || first != null && StartsStatement(word, first, previous, hasSelect)))
                {
                    statements.Add(current);
                    current = new List<string>();
                    first = previous = null;
                    hasSelect = false;
                    if (token == ";")
                        continue;
                }

                if (first == null)
                    first = word;
                if (token == "(")
                    depth++;
                else if (token == ")")
                    depth--;
                else if (depth == 0 && (word == "SELECT" || word == "VALUES"))
                    hasSelect = true;
                current.Add(token);
                previous = word;
            }

            statements.Add(current);
            return statements.Where(s => s.Any(t => !IsSpace(t))).ToList();
        }

        private static bool StartsStatement(string word, string first, string previous, bool hasSelect)
        {
            if (word == "DECLARE" || word == "INSERT")
                return true;
            return word == "SELECT"
                   && !(first == "INSERT" && !hasSelect)
                   && previous != "UNION" && previous != "ALL" && previous != "EXCEPT" && previous != "INTERSECT";
        }

        /// <summary>
        /// Splits tokens at the commas outside parentheses.
        /// </summary>
        private static List<string> SplitList(List<string> tokens)
        {
            var items = new List<string> { string.Empty };
            var depth = 0;
            foreach (var token in tokens)
            {
                if (token == "(")
                    depth++;
                else if (token == ")")
                    depth--;
                if (token == "," && depth == 0)
                    items.Add(string.Empty);
                else
                    items[items.Count - 1] += token;
            }

            return items;
        }

        private static string CreateTable(string name, List<string> items, bool caseInsensitive)
        {
            string identity = null;
            var definitions = new List<string>();
            foreach (var item in items.Select(i => i.Trim()))
            {
                if (ConstraintRegex.IsMatch(item))
                {
                    var key = KeyRegex.Match(item);
                    var isIdentityKey = key.Success && key.Groups["kind"].Value.StartsWith("PRIMARY", StringComparison.OrdinalIgnoreCase)
                                        && Unquote(key.Groups["columns"].Value).Equals(identity, StringComparison.OrdinalIgnoreCase);
                    if (!isIdentityKey)
                        definitions.Add(item);
                    continue;
                }

                var column = ColumnRegex.Match(item);
                var type = column.Groups["type"].Value;
                var rest = column.Groups["rest"].Value.Trim();
                if (IdentityRegex.IsMatch(rest))
                {
                    identity = Unquote(column.Groups["name"].Value);
                    type = "INTEGER PRIMARY KEY AUTOINCREMENT";
                    rest = IdentityRegex.Replace(rest, string.Empty).Trim();
                }
                else
                {
                    var isText = TextTypeRegex.IsMatch(type);
                    if (type.Equals("SmallDateTime", StringComparison.OrdinalIgnoreCase))
                        type = "DateTime";
                    type += Regex.Replace(column.Groups["size"].Value, @"\s", string.Empty);
                    if (isText && caseInsensitive)
                        type += " COLLATE NOCASE";
                }

                definitions.Add(column.Groups["name"].Value + " " + type + " " + rest);
            }

            return "CREATE TABLE " + name + " (" + string.Join(", ", definitions) + ")";
        }

        private static string Unquote(string name)
        {
            return name.Trim().TrimStart('[').TrimEnd(']');
        }

        private static bool IsSpace(string token)
        {
            return token.Trim().Length == 0;
        }
    }
}
