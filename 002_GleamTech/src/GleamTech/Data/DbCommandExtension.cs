/*
 * Extension methods that attach parameters to a DbCommand and wrap its reader in an
 * OrdinalDataReader. The typed overload resolves a model property to its field attribute through
 * ModelInfoCache<T>, then hands that attribute's DbType and size to the explicit overload. This
 * keeps column metadata in one place.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;

namespace GleamTech.Data
{
    /// <summary>
    /// command extension
    /// </summary>
    public static class DbCommandExtension
    {
        /// <summary>
        /// add parameter
        /// </summary>
        public static void AddParameter(this DbCommand command, string name, object value,
            DbType dbType, int size = 0)
        {
            DbParameter parameter = command.CreateParameter();

            parameter.ParameterName = name;
            // ADO.NET treats a null Value as unset, so DBNull.Value is stored to send SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            parameter.DbType = dbType;
            // A size of 0 or below keeps the provider's default size, so callers may omit it.
            if (size > 0)
                parameter.Size = size;

            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// add parameter
        /// </summary>
        public static void AddParameter<T>(this DbCommand command, string name,
            Expression<Func<T, object>> propertyExpression, object value)
        {
            var modelInfo = ModelInfoCache<T>.Value;
            // A lambda such as x => x.Id on a value-type property gets a Convert node to reach
            // object, so the member is taken from the unary operand. The body must be a member
            // access, possibly converted, or propertyExp stays null.
            var propertyExp = propertyExpression.Body as MemberExpression;
            if (propertyExp == null)
            {
                var unaryExp = propertyExpression.Body as UnaryExpression;
                if (unaryExp != null)
                    propertyExp = unaryExp.Operand as MemberExpression;
            }
            // The lookup key is the bare member name, e.g. x => x.Price looks up "Price".
            var fieldAttribute = modelInfo.FieldAttributes[propertyExp.Member.Name];

            AddParameter(command, name, value, fieldAttribute.Type, fieldAttribute.Size);
        }

        /// <summary>
        /// add parameter
        /// </summary>
        public static void AddParameter(this DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();

            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;

            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// execute reader
        /// </summary>
        public static OrdinalDataReader ExecuteOrdinalReader(this DbCommand command)
        {
            return new OrdinalDataReader(command.ExecuteReader());
        }

        /// <summary>
        /// execute reader
        /// </summary>
        public static OrdinalDataReader ExecuteOrdinalReader(this DbCommand command, CommandBehavior commandBehavior)
        {
            return new OrdinalDataReader(command.ExecuteReader(commandBehavior));
        }
    }
}
