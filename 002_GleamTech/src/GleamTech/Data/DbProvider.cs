using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;

namespace GleamTech.Data
{
    /// <summary>
    /// A database reached through the ADO.NET provider registered under an invariant name, with
    /// helpers that build their SQL from a model's <see cref="FieldAttribute"/> properties and
    /// from lambdas: a lambda whose body is a member names a column (s => s.Name, or several with
    /// s => new { s.Id, s.Name }); a lambda whose body is a comparison (w => w.Id == id) is a
    /// condition. Every value goes to the database as a parameter.
    /// </summary>
    public class DbProvider
    {
        private const string VistaDbInvariantName = "System.Data.VistaDB";
        private const string SqlServerInvariantName = "System.Data.SqlClient";

        private readonly string providerInvariantName;
        private readonly string connectionString;

        public DbProvider(string providerInvariantName, string connectionString)
        {
            if (string.Equals(providerInvariantName, VistaDbInvariantName, StringComparison.OrdinalIgnoreCase))
                ProviderType = DbProviderType.VistaDB;
            else if (string.Equals(providerInvariantName, SqlServerInvariantName, StringComparison.OrdinalIgnoreCase))
                ProviderType = DbProviderType.SqlServer;
            else
                throw new NotSupportedException("Database provider is not supported: " + providerInvariantName);

            this.providerInvariantName = providerInvariantName;
            this.connectionString = connectionString;
        }

        public DbProviderType ProviderType { get; }

        /// <summary>
        /// A connection with the connection string set, not yet opened.
        /// </summary>
        public DbConnection CreateConnection()
        {
            var connection = GetFactory().CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        /// <summary>
        /// The factory that the application's configuration registers under the invariant name,
        /// else the framework's. .NET Framework puts its own System.Data.SqlClient before the
        /// configured factories and drops a configured one of the same name, so without this a
        /// site could not put another provider behind that name.
        /// </summary>
        private DbProviderFactory GetFactory()
        {
            var configured = (ConfigurationManager.GetSection("system.data") as DataSet)?.Tables["DbProviderFactories"];
            var row = configured?.Rows.Find(providerInvariantName);
            return row != null ? DbProviderFactories.GetFactory(row) : DbProviderFactories.GetFactory(providerInvariantName);
        }

        public DbConnection OpenConnection()
        {
            var connection = CreateConnection();
            try
            {
                connection.OpenSafe();
            }
            catch
            {
                connection.Dispose();
                throw;
            }

            return connection;
        }

        /// <summary>
        /// Inserts the given columns of the item and returns the identity value the database gave
        /// the new row (0 when the table has none).
        /// </summary>
        public int Insert<T>(DbConnection connection, T item, params Expression<Func<T, object>>[] columns)
        {
            using (var command = connection.CreateCommand())
            {
                var names = AddValueParameters(command, item, columns);
                command.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT {3}",
                    Quote(ModelInfoCache<T>.Value.TableName),
                    string.Join(", ", names.Select(Quote)),
                    string.Join(", ", names.Select(n => "@" + n)),
                    ProviderType == DbProviderType.SqlServer ? "SCOPE_IDENTITY()" : "@@IDENTITY");

                var identity = command.ExecuteScalar();
                return identity == null || identity is DBNull ? 0 : Convert.ToInt32(identity);
            }
        }

        public void InsertMultiple<T>(DbConnection connection, IEnumerable<T> items, params Expression<Func<T, object>>[] columns)
        {
            using (var command = connection.CreateCommand())
                foreach (var item in items)
                {
                    command.Parameters.Clear();
                    var names = AddValueParameters(command, item, columns);
                    command.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})",
                        Quote(ModelInfoCache<T>.Value.TableName),
                        string.Join(", ", names.Select(Quote)),
                        string.Join(", ", names.Select(n => "@" + n)));
                    command.ExecuteNonQuery();
                }
        }

        /// <summary>
        /// Sets the given columns to the item's values in the rows that match the conditions. With
        /// no condition, the last lambda names a key column and the rows whose key equals the
        /// item's key are updated (u => u.Value, w => w.Name).
        /// </summary>
        public void Update<T>(DbConnection connection, T item, params Expression<Func<T, object>>[] columnsThenWhere)
        {
            var columns = columnsThenWhere.Where(e => !IsCondition(e)).ToList();
            var conditions = columnsThenWhere.Where(IsCondition).ToList();
            if (conditions.Count == 0)
            {
                conditions.Add(columns[columns.Count - 1]);
                columns.RemoveAt(columns.Count - 1);
            }

            using (var command = connection.CreateCommand())
            {
                var names = AddValueParameters(command, item, columns);
                command.CommandText = string.Format("UPDATE {0} SET {1}{2}",
                    Quote(ModelInfoCache<T>.Value.TableName),
                    string.Join(", ", names.Select(n => Quote(n) + " = @" + n)),
                    Where(command, item, conditions));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates each item as <see cref="Update{T}"/> does.
        /// </summary>
        public void UpdateMultiple<T>(DbConnection connection, IEnumerable<T> items, params Expression<Func<T, object>>[] columnsThenWhere)
        {
            foreach (var item in items)
                Update(connection, item, columnsThenWhere);
        }

        /// <summary>
        /// Selects the given columns of the rows that match the conditions and maps each row with
        /// the reader, whose getters read the columns in the order given. Rows are read as the
        /// result is enumerated.
        /// </summary>
        public IEnumerable<T> Select<T>(DbConnection connection, Func<OrdinalDataReader, T> map, params Expression<Func<T, object>>[] columnsThenWhere)
        {
            using (var command = connection.CreateCommand())
            {
                var names = columnsThenWhere.Where(e => !IsCondition(e)).SelectMany(GetMemberNames).ToList();
                command.CommandText = string.Format("SELECT {0} FROM {1}{2}",
                    string.Join(", ", names.Select(Quote)),
                    Quote(ModelInfoCache<T>.Value.TableName),
                    Where(command, default(T), columnsThenWhere.Where(IsCondition)));

                using (var reader = command.ExecuteOrdinalReader())
                    while (reader.Read())
                        yield return map(reader);
            }
        }

        /// <summary>
        /// Selects the given columns into new items, setting the properties of those columns.
        /// </summary>
        public IEnumerable<T> Select<T>(DbConnection connection, params Expression<Func<T, object>>[] columnsThenWhere)
            where T : new()
        {
            var properties = columnsThenWhere.Where(e => !IsCondition(e)).SelectMany(GetMemberNames)
                .Select(n => ModelInfoCache<T>.Value.Properties[n]).ToList();

            return Select(connection, reader =>
            {
                var item = new T();
                foreach (var property in properties)
                {
                    var value = reader.GetValue();
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(item, value == null ? null : type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
                }
                return item;
            }, columnsThenWhere);
        }

        /// <summary>
        /// Counts the non-null values of the first column in the rows that match the conditions.
        /// </summary>
        public int SelectCount<T>(DbConnection connection, params Expression<Func<T, object>>[] columnThenWhere)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = string.Format("SELECT COUNT({0}) FROM {1}{2}",
                    Quote(GetMemberNames(columnThenWhere.First(e => !IsCondition(e))).First()),
                    Quote(ModelInfoCache<T>.Value.TableName),
                    Where(command, default(T), columnThenWhere.Where(IsCondition)));
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Deletes the rows that match the conditions; with none, every row.
        /// </summary>
        public void Delete<T>(DbConnection connection, params Expression<Func<T, object>>[] where)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM " + Quote(ModelInfoCache<T>.Value.TableName) + Where(command, default(T), where);
                command.ExecuteNonQuery();
            }
        }

        private static List<string> AddValueParameters<T>(DbCommand command, T item, IEnumerable<Expression<Func<T, object>>> columns)
        {
            var names = columns.SelectMany(GetMemberNames).ToList();
            foreach (var name in names)
                AddParameter<T>(command, "@" + name, name, ModelInfoCache<T>.Value.Properties[name].GetValue(item));
            return names;
        }

        /// <summary>
        /// Builds " WHERE ..." from the conditions, adding their values as parameters @w0, @w1, ...
        /// A condition that is a bare member compares that column with the item's value.
        /// </summary>
        private static string Where<T>(DbCommand command, T item, IEnumerable<Expression<Func<T, object>>> conditions)
        {
            var parts = new List<string>();
            foreach (var condition in conditions)
            {
                var parameterName = "@w" + parts.Count;
                var body = Unwrap(condition.Body);
                var comparison = body as BinaryExpression;
                var name = ((MemberExpression)Unwrap(comparison != null ? comparison.Left : body)).Member.Name;
                var value = comparison != null
                    ? Expression.Lambda<Func<object>>(Expression.Convert(comparison.Right, typeof(object))).Compile()()
                    : ModelInfoCache<T>.Value.Properties[name].GetValue(item);

                AddParameter<T>(command, parameterName, name, value);
                parts.Add(Quote(name) + " " + Operator(body.NodeType) + " " + parameterName);
            }

            return parts.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", parts);
        }

        private static void AddParameter<T>(DbCommand command, string parameterName, string memberName, object value)
        {
            var field = ModelInfoCache<T>.Value.FieldAttributes[memberName];
            // Enum values are stored as their underlying numbers.
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            command.AddParameter(parameterName, value, field.Type, field.Size);
        }

        private static bool IsCondition<T>(Expression<Func<T, object>> expression)
        {
            return Unwrap(expression.Body) is BinaryExpression;
        }

        private static IEnumerable<string> GetMemberNames<T>(Expression<Func<T, object>> expression)
        {
            var body = Unwrap(expression.Body);
            var newExpression = body as NewExpression;
            return newExpression != null
                ? newExpression.Arguments.Select(a => ((MemberExpression)Unwrap(a)).Member.Name)
                : new[] { ((MemberExpression)body).Member.Name };
        }

        private static Expression Unwrap(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked)
                expression = ((UnaryExpression)expression).Operand;
            return expression;
        }

        private static string Operator(ExpressionType nodeType)
        {
            switch (nodeType)
            {
                case ExpressionType.Equal:
                case ExpressionType.MemberAccess: return "=";
                case ExpressionType.NotEqual: return "<>";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                default: throw new NotSupportedException("Condition is not supported: " + nodeType);
            }
        }

        private static string Quote(string name)
        {
            return "[" + name + "]";
        }
    }
}
