// Stand-in (stubs/VistaDB) part: T-SQL's + operator in SQLite, as the function tsql_add(a, b) that
// SqlTranslator writes for it: two strings are joined, other values are added as numbers (a string
// beside a number is read as a number, as T-SQL converts it), and NULL gives NULL.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    [SqliteFunction(Name = "tsql_add", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class TSqlAdd : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
                return DBNull.Value;
            if (args[0] is string && args[1] is string)
                return (string)args[0] + (string)args[1];
            if (args[0] is long && args[1] is long)
                return (long)args[0] + (long)args[1];
            return Convert.ToDouble(args[0], CultureInfo.InvariantCulture) + Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
        }
    }
}
