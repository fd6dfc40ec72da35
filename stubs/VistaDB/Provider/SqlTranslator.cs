// Stand-in (stubs/VistaDB) part: rewrites the VistaDB SQL and T-SQL that FileVista sends into SQLite.
// - A batch is split into statements at ";" and, as T-SQL allows, where DECLARE, INSERT or a SELECT
//   that is not part of the statement before it (INSERT ... SELECT, UNION [ALL] SELECT) starts one.
// - CREATE TABLE: an "Int IDENTITY(1, 1)" column becomes "INTEGER PRIMARY KEY AUTOINCREMENT" (an
//   identity that is never reused), and a PRIMARY KEY constraint on it names that key;
//   [type] brackets go; SmallDateTime becomes DateTime (read back as DateTime); text columns get
//   COLLATE NOCASE in a case-insensitive database, so comparisons and unique indexes on them
//   ignore case (SQLite folds ASCII letters only).
// - ALTER TABLE [T] ADD CONSTRAINT ... [, CONSTRAINT ...]: folded into the CREATE TABLE of [T] when
//   the same batch creates it (SQLite cannot add constraints later); otherwise see SchemaChange.
// - The schema changes of the Updates, each made from the schema that the statements before it leave
//   (SchemaChange): ALTER TABLE [T] ADD <columns>, DROP COLUMN, ALTER COLUMN, DROP CONSTRAINT, ADD
//   CONSTRAINT to an existing table, DROP INDEX [I] ON [T]. sp_rename of a table or a column becomes
//   ALTER TABLE ... RENAME.
// - a + b becomes tsql_add(a, b) (TSqlAdd: T-SQL adds numbers and joins strings), a ^ b (exclusive or)
//   becomes ((a | b) - (a & b)).
// - @@IDENTITY and SCOPE_IDENTITY() become last_insert_rowid().
// - DECLARE @T TABLE (...) becomes a temporary table [@T] (dropped first, so it lives for the
//   batch as a table variable does), and later references to @T name it.
// - DELETE [T] FROM [T] JOIN ... WHERE ... becomes DELETE FROM [T] WHERE rowid IN (SELECT ...).
// Everything else is valid SQLite as written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    internal static class SqlTranslator
    {
        private static readonly Regex TokenRegex = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|@@?\w+|<>|<=|>=|!=|\w+|\s+|.",
            RegexOptions.Singleline);
        private static readonly Regex ColumnRegex = new Regex(
            @"^(?<name>\[[^\]]+\]|\w+)\s+\[?(?<type>\w+)\]?\s*(?<size>\(\s*\d+(?:\s*,\s*\d+)?\s*\))?(?<rest>.*)$",
            RegexOptions.Singleline);
        private static readonly Regex ConstraintRegex = new Regex(@"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK)\b", RegexOptions.IgnoreCase);
        public static readonly Regex KeyRegex = new Regex(@"^CONSTRAINT\s+(?<name>\S+)\s+(?<kind>PRIMARY\s+KEY|UNIQUE)\s*\((?<columns>[^)]*)\)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex IdentityRegex = new Regex(@"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex TextTypeRegex = new Regex(@"^N?(VAR)?CHAR$|^N?TEXT$", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> FirstOperators = new HashSet<string> { "*", "/", "%", "-", "~", "&", "|" };
        private static readonly HashSet<string> TighterOperators = new HashSet<string> { "*", "/", "%" };

        /// <summary>
        /// The statements of the batch in SQLite, each made when it is about to run. Stepwise is set when
        /// the batch changes a table's schema: such a change is made from the schema that the statements
        /// before it leave, so the statements must run one by one.
        /// </summary>
        public static List<Func<SqliteConnection, string>> Translate(string sql, bool caseInsensitive, out bool stepwise)
        {
            var createdTables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var tableVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var output = new List<Func<SqliteConnection, string>>();
            stepwise = false;

            foreach (var tokens in Split(sql))
            {
                for (var i = 0; i < tokens.Count; i++)
                    if (tokens[i].Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                        tokens[i] = "last_insert_rowid()";
                    else if (tokens[i].Equals("SCOPE_IDENTITY", StringComparison.OrdinalIgnoreCase))
                        tokens[i] = "last_insert_rowid";
                    else if (tableVariables.Contains(tokens[i]))
                        tokens[i] = "[" + tokens[i] + "]";
                RewriteOperators(tokens);

                var positions = Enumerable.Range(0, tokens.Count).Where(i => !IsSpace(tokens[i])).ToList();
                var words = positions.Select(i => tokens[i].ToUpperInvariant()).ToList();
                var text = string.Concat(tokens);
                var alterTable = words.Count > 4 && words[0] == "ALTER" && words[1] == "TABLE";
                var table = alterTable ? tokens[positions[2]] : null;

                if (words.Count > 3 && words[0] == "CREATE" && words[1] == "TABLE")
                {
                    var name = tokens[positions[2]];
                    var open = tokens.IndexOf("(");
                    var items = SplitList(tokens.GetRange(open + 1, tokens.LastIndexOf(")") - open - 1));
                    createdTables[Unquote(name)] = items;
                    output.Add(c => CreateTable(name, items, caseInsensitive));
                }
                else if (alterTable && words[3] == "ADD" && words[4] == "CONSTRAINT")
                {
                    var constraints = SplitList(tokens.GetRange(positions[3] + 1, tokens.Count - positions[3] - 1));
                    List<string> items;
                    if (createdTables.TryGetValue(Unquote(table), out items))
                        items.AddRange(constraints);
                    else
                    {
                        output.Add(c => SchemaChange.AddConstraints(c, table, constraints));
                        stepwise = true;
                    }
                }
                else if (alterTable && words[3] == "ADD")
                {
                    var columns = SplitList(tokens.GetRange(positions[3] + 1, tokens.Count - positions[3] - 1))
                        .Select(column => TranslateColumn(column.Trim(), caseInsensitive, null)).ToList();
                    output.Add(c => SchemaChange.Rebuild(c, table, definitions => definitions.InsertRange(definitions.Count(IsColumn), columns)));
                    stepwise = true;
                }
                else if (alterTable && words[3] == "DROP" && words[4] == "COLUMN")
                {
                    var columns = SplitList(tokens.GetRange(positions[4] + 1, tokens.Count - positions[4] - 1)).Select(Unquote).ToList();
                    output.Add(c => SchemaChange.Rebuild(c, table,
                        definitions => definitions.RemoveAll(d => IsColumn(d) && columns.Contains(ColumnName(d), StringComparer.OrdinalIgnoreCase))));
                    stepwise = true;
                }
                else if (alterTable && words[3] == "ALTER" && words[4] == "COLUMN")
                {
                    var column = TranslateColumn(string.Concat(tokens.Skip(positions[4] + 1)).Trim(), caseInsensitive, null);
                    output.Add(c => SchemaChange.Rebuild(c, table, definitions =>
                        definitions[definitions.FindIndex(d => IsColumn(d) && ColumnName(d).Equals(ColumnName(column), StringComparison.OrdinalIgnoreCase))] = column));
                    stepwise = true;
                }
                else if (alterTable && words[3] == "DROP" && words[4] == "CONSTRAINT")
                {
                    output.Add(c => SchemaChange.DropConstraintOrIndex(c, table, tokens[positions[5]]));
                    stepwise = true;
                }
                else if (words.Count == 5 && words[0] == "DROP" && words[1] == "INDEX" && words[3] == "ON")
                {
                    output.Add(c => SchemaChange.DropConstraintOrIndex(c, tokens[positions[4]], tokens[positions[2]]));
                    stepwise = true;
                }
                else if (words.Count > 1 && (words[0] == "SP_RENAME" || words[0] == "EXEC" && words[1] == "SP_RENAME"))
                {
                    var rename = Rename(tokens.Where(t => t.StartsWith("'")).Select(t => t.Substring(1, t.Length - 2).Replace("''", "'")).ToList());
                    output.Add(c => rename);
                }
                else if (words.Count > 2 && words[0] == "DECLARE" && words[2] == "TABLE")
                {
                    var name = tokens[positions[1]];
                    tableVariables.Add(name);
                    var columns = string.Concat(tokens.Skip(tokens.IndexOf("(")));
                    output.Add(c => "DROP TABLE IF EXISTS temp.[" + name + "]; CREATE TEMP TABLE [" + name + "] " + columns);
                }
                else if (words.Count > 2 && words[0] == "DELETE" && words[1] != "FROM" && words[2] == "FROM")
                {
                    var name = tokens[positions[1]];
                    var from = string.Concat(tokens.Skip(positions[2] + 1));
                    output.Add(c => "DELETE FROM " + name + " WHERE rowid IN (SELECT " + name + ".rowid FROM" + from + ")");
                }
                else
                    output.Add(c => text);
            }

            return output;
        }

        /// <summary>
        /// The column and constraint definitions of a CREATE TABLE statement, in order.
        /// </summary>
        public static List<string> DefinitionsOf(string createTable)
        {
            var tokens = TokenRegex.Matches(createTable).Cast<Match>().Select(m => m.Value).ToList();
            var open = tokens.IndexOf("(");
            return SplitList(tokens.GetRange(open + 1, tokens.LastIndexOf(")") - open - 1)).Select(d => d.Trim()).ToList();
        }

        public static bool IsColumn(string definition)
        {
            return !ConstraintRegex.IsMatch(definition.Trim());
        }

        public static string ColumnName(string definition)
        {
            return Unquote(TokenRegex.Match(definition.Trim()).Value);
        }

        /// <summary>
        /// sp_rename 'Table.Column', 'New', 'COLUMN' and sp_rename 'Table', 'New'.
        /// </summary>
        private static string Rename(List<string> arguments)
        {
            var names = Regex.Matches(arguments[0], @"\[[^\]]*\]|[^.]+").Cast<Match>().Select(m => Unquote(m.Value)).ToList();
            if (arguments.Count > 2 && arguments[2].Equals("COLUMN", StringComparison.OrdinalIgnoreCase))
                return string.Format("ALTER TABLE [{0}] RENAME COLUMN [{1}] TO [{2}]", names[0], names[1], arguments[1]);
            if (arguments.Count == 2)
                return string.Format("ALTER TABLE [{0}] RENAME TO [{1}]", names[0], arguments[1]);
            throw new NotSupportedException("SQLite cannot rename this object: " + arguments[0]);
        }

        /// <summary>
        /// a + b becomes tsql_add(a, b) and a ^ b ((a | b) - (a &amp; b)), where the operands are plain
        /// and no operator that binds first stands beside them (T-SQL evaluates + - &amp; ^ | from left to
        /// right; unary + is not among the constructs FileVista sends).
        /// </summary>
        private static void RewriteOperators(List<string> tokens)
        {
            for (var i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] != "+" && tokens[i] != "^")
                    continue;
                var start = OperandStart(tokens, Previous(tokens, i));
                var end = OperandEnd(tokens, Next(tokens, i));
                if (start < 0 || end < 0 || Previous(tokens, start) >= 0 && FirstOperators.Contains(tokens[Previous(tokens, start)])
                    || Next(tokens, end) >= 0 && TighterOperators.Contains(tokens[Next(tokens, end)]))
                    continue;

                var left = string.Concat(tokens.GetRange(start, Previous(tokens, i) - start + 1));
                var right = string.Concat(tokens.GetRange(Next(tokens, i), end - Next(tokens, i) + 1));
                var expression = tokens[i] == "+"
                    ? "tsql_add(" + left + ", " + right + ")"
                    : "((" + left + " | " + right + ") - (" + left + " & " + right + "))";
                tokens.RemoveRange(start, end - start + 1);
                tokens.Insert(start, expression);
                i = start;
            }
        }

        /// <summary>
        /// The first token of the operand that ends at last: a name (qualified or not), literal or
        /// parameter, a parenthesized expression or a call; -1 when there is none.
        /// </summary>
        private static int OperandStart(List<string> tokens, int last)
        {
            if (last < 0 || tokens[last] != ")" && !IsOperand(tokens[last]))
                return -1;
            var start = last;
            if (tokens[last] == ")")
            {
                for (var depth = 0; depth != 1 || tokens[start] != "("; start--)
                    depth += tokens[start] == ")" ? 1 : tokens[start] == "(" ? -1 : 0;
                return Previous(tokens, start) >= 0 && IsOperand(tokens[Previous(tokens, start)]) ? Previous(tokens, start) : start;
            }

            while (Previous(tokens, start) > 0 && tokens[Previous(tokens, start)] == ".")
                start = Previous(tokens, Previous(tokens, start));
            return start;
        }

        /// <summary>
        /// The last token of the operand that starts at first (as in OperandStart).
        /// </summary>
        private static int OperandEnd(List<string> tokens, int first)
        {
            if (first < 0 || tokens[first] != "(" && !IsOperand(tokens[first]))
                return -1;
            var end = first;
            while (Next(tokens, end) >= 0 && tokens[Next(tokens, end)] == "." && Next(tokens, Next(tokens, end)) >= 0)
                end = Next(tokens, Next(tokens, end));
            if (tokens[end] != "(" && Next(tokens, end) >= 0 && tokens[Next(tokens, end)] == "(")
                end = Next(tokens, end);
            if (tokens[end] == "(")
                for (var depth = 0; depth != 1 || tokens[end] != ")"; end++)
                    depth += tokens[end] == "(" ? 1 : tokens[end] == ")" ? -1 : 0;
            return end;
        }

        private static bool IsOperand(string token)
        {
            return char.IsLetterOrDigit(token[0]) || "[\"'@_".IndexOf(token[0]) >= 0;
        }

        private static int Previous(List<string> tokens, int index)
        {
            do index--; while (index >= 0 && IsSpace(tokens[index]));
            return index;
        }

        private static int Next(List<string> tokens, int index)
        {
            do index++; while (index < tokens.Count && IsSpace(tokens[index]));
            return index < tokens.Count ? index : -1;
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
            var identity = items.Select(item => ColumnRegex.Match(item.Trim()))
                .Where(column => column.Success && IdentityRegex.IsMatch(column.Groups["rest"].Value))
                .Select(column => Unquote(column.Groups["name"].Value)).FirstOrDefault();
            var identityKey = items.Select(item => KeyRegex.Match(item.Trim()))
                .FirstOrDefault(key => key.Success && key.Groups["kind"].Value.StartsWith("PRIMARY", StringComparison.OrdinalIgnoreCase)
                                       && Unquote(key.Groups["columns"].Value).Equals(identity, StringComparison.OrdinalIgnoreCase));

            var definitions = items.Select(item => item.Trim()).Where(item => identityKey == null || KeyRegex.Match(item).Value != identityKey.Value)
                .Select(item => ConstraintRegex.IsMatch(item) ? item : TranslateColumn(item, caseInsensitive, identityKey?.Groups["name"].Value));
            return "CREATE TABLE " + name + " (" + string.Join(", ", definitions) + ")";
        }

        /// <summary>
        /// A column definition in SQLite: an identity becomes the row id (its primary key named when a
        /// name is given), [type] brackets go, SmallDateTime becomes DateTime and text is case-insensitive
        /// in a case-insensitive database.
        /// </summary>
        public static string TranslateColumn(string item, bool caseInsensitive, string identityKeyName)
        {
            var column = ColumnRegex.Match(item);
            var type = column.Groups["type"].Value;
            var rest = column.Groups["rest"].Value.Trim();
            if (IdentityRegex.IsMatch(rest))
            {
                type = "INTEGER " + (identityKeyName != null ? "CONSTRAINT " + identityKeyName + " " : string.Empty) + "PRIMARY KEY AUTOINCREMENT";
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

            return column.Groups["name"].Value + " " + type + " " + rest;
        }

        public static string Unquote(string name)
        {
            return name.Trim().TrimStart('[', '"').TrimEnd(']', '"');
        }

        private static bool IsSpace(string token)
        {
            return token.Trim().Length == 0;
        }
    }
}
