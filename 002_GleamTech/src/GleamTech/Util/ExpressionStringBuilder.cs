/*
 * Renders a LINQ expression tree as compact C#-like text, e.g. x => (x.Age > 18). The static
 * ToString creates a fresh visitor for each call and walks the tree once. Each overridden Visit
 * method appends its node's text to one StringBuilder in visiting order. A flag shared by
 * VisitConstant, VisitMember and VisitMethodCall lets a closure, or a constant with no readable
 * ToString, print nothing, so the member that follows appears without an object prefix or dot. On
 * request, long method-call argument lists are shortened.
 */
using System;
using System.Text;
using System.Linq;
using System.Linq.Expressions;

namespace GleamTech.Util
{
    public class ExpressionStringBuilder : ExpressionVisitor
    {
        private readonly StringBuilder _stringBuilder = new StringBuilder();
        private readonly bool _trimLongArgumentList;
        /// <summary>
        /// Set when a constant was visited but printed nothing. The next member access or method
        /// call reads and clears it to decide whether a dot is needed.
        /// </summary>
        private bool _addedStringRepresentation;

        private ExpressionStringBuilder(bool trimLongArgumentList)
        {
            _trimLongArgumentList = trimLongArgumentList;
        }
        
        /// <summary>
        /// Each call builds its own visitor, so neither the flag nor the buffer carries over
        /// between calls.
        /// </summary>
        public static string ToString(Expression expression, bool trimLongArgumentList = false)
        {
            var stringBuilder = new ExpressionStringBuilder(trimLongArgumentList);
            stringBuilder.Visit(expression);
            return stringBuilder._stringBuilder.ToString();
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            // One parameter prints bare, and several are comma-joined in parentheses without
            // spaces, e.g. "(a,b) => ". A lambda with no parameters prints only its body.
            if (node.Parameters.Any())
            {
                if (node.Parameters.Count == 1)
                {
                    Append(node.Parameters[0].Name);
                    Append(" => ");
                }
                else
                {
                    Append("(");
                    Append(string.Join(",", node.Parameters.Select(n => n.Name)));
                    Append(") => ");
                }
            }

            Visit(node.Body);
            return node;
        }

        protected override Expression VisitInvocation(InvocationExpression node)
        {
            Visit(node.Expression);

            // Parentheses appear only when there are arguments, so an argumentless invocation
            // prints just the invoked expression.
            if (node.Arguments.Any())
            {
                Append("(");
                VisitArguments(node.Arguments.ToArray());
                Append(")");
            }

            return node;
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            // Every binary node is wrapped in parentheses, so nesting shows regardless of
            // precedence: a && b || c prints ((a && b) || c).
            Append("(");
            Visit(node.Left);
            Append(" ");
            Append(GetOperator(node.NodeType));
            Append(" ");
            Visit(node.Right);
            Append(")");

            return node;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            Append(node.Name);
            return node;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (node.Expression == null)
            {
                // Static member: prefixed with the declaring type's simple name, e.g. DateTime.Now
                // or string.Empty.
                Append(node.Member.DeclaringType == null ? node.Member.Name : $"{GetPreferredTypeName(node.Member.DeclaringType)}.{node.Member.Name}");
            }
            else if (node.Expression.NodeType == ExpressionType.Constant)
            {
                Visit(node.Expression);

                // A closure or unprintable constant came just before, so the member name stands
                // alone: a captured local limit prints as limit rather than as a
                // compiler-generated class name.
                if (_addedStringRepresentation)
                {
                    _addedStringRepresentation = false;
                    Append(node.Member.Name);
                }
                else
                {
                    Append("." + node.Member.Name);
                }
            }
            else
            {
                Visit(node.Expression);
                Append("." + node.Member.Name);
            }

            return node;
        }
        
        private static string GetPreferredTypeName(Type type)
        {
            // Only System.String maps to its C# keyword. Other types keep their CLR simple name,
            // so int prints as Int32.
            if (type.FullName == "System.String")
            {
                return "string";
            }

            return type.Name;
        }

        private static bool IsClosure(Type type)
        {
            // Detects compiler-generated closure classes and anonymous types by attribute and name
            // pattern, covering both the "<>" and "VB$" naming styles.
            if (type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                if (type.IsGenericType && type.Name.Contains("AnonymousType") || type.Name.Contains("DisplayClass"))
                    return type.Name.StartsWith("<>") || type.Name.StartsWith("VB$");

            return false;
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            // Closure instances print nothing; their captured fields follow as member accesses.
            if (IsClosure(node.Type))
            {
                _addedStringRepresentation = true;
                return node;
            }

            // Null prints as null and strings in double quotes. Bools print lower-case as true or
            // false, and enums as Type.Member, e.g. DayOfWeek.Monday.
            if (node.Value == null)
            {
                Append("null");
            }
            else if (node.Value is string)
            {
                Append("\"" + node.Value + "\"");
            }
            else if (node.Value is bool)
            {
                Append(node.Value.ToString().ToLower());
            }
            else if (node.Value is Enum)
            {
                Append(node.Type.Name + "." + node.Value.ToString());
            }
            else
            {
                // Other values print through ToString, unless it returns just the type's full
                // name, as the default object.ToString does. Such values print nothing and set the
                // flag, like a closure.
                var nodeTypeName = node.Value.ToString();
                if (node.Value.GetType().FullName != nodeTypeName)
                {
                    Append(nodeTypeName);
                }
                else
                {
                    _addedStringRepresentation = true;
                }
            }

            return node;
        }
        
        protected override Expression VisitUnary(UnaryExpression node)
        {
            // Conversions are dropped, so a boxed or widened value prints as its operand alone.
            if (node.NodeType == ExpressionType.Convert)
            {
                Visit(node.Operand);
                return node;
            }
            
            if (node.NodeType == ExpressionType.Not)
            {
                Append("!");
                Visit(node.Operand);
                return node;
            }
            
            if (node.NodeType == ExpressionType.TypeAs)
            {
                Append("(");
                Visit(node.Operand);
                // Prints e.g. (x As Customer).
                Append(" As " + node.Type.Name + ")");
                return node;
            }

            if (node.NodeType == ExpressionType.Negate)
            {
                Append("-");
                Visit(node.Operand);
                return node;
            }

            // Other unary kinds print no operator; the base visitor still walks the operand, so
            // only the operand appears.
            return base.VisitUnary(node);
        }

        protected override Expression VisitNew(NewExpression node)
        {
            Append("new " + node.Type.Name + "(");

            VisitArguments(node.Arguments.ToArray());

            Append(")");
            return node;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Static calls have no object, so Visit(null) prints nothing and no dot is added:
            // Enumerable.Contains(list, s) prints Contains(list, s). The flag is then cleared so
            // it cannot affect a later member.
            Visit(node.Object);

            if (!_addedStringRepresentation && !node.Method.IsStatic)
            {
                Append(".");
            }
            _addedStringRepresentation = false;

            Append(node.Method.Name + "(");

            var argExpressions = node.Arguments.ToArray();
            // With trimming on, calls with more than three arguments print as Name(...).
            // Invocations and constructors are never shortened.
            if (argExpressions.Length > 3 && _trimLongArgumentList)
            {
                Append("...");
            }
            else
            {
                VisitArguments(argExpressions);
            }

            Append(")");
            return node;
        }

        private void VisitArguments(Expression[] arguments)
        {
            for (int i = 0; i < arguments.Length; i++)
            {
                Visit(arguments[i]);

                // The separator goes only between arguments, never after the last one.
                if (i < arguments.Length - 1)
                {
                    Append(", ");
                }
            }
        }

        protected override Expression VisitConditional(ConditionalExpression node)
        {
            // Conditionals print as IIF(test, ifTrue, ifFalse) rather than with the ?: operator.
            Append("IIF(");
            Visit(node.Test);
            Append(", ");
            Visit(node.IfTrue);
            Append(", ");
            Visit(node.IfFalse);
            Append(")");

            return node;
        }

        private static string GetOperator(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.Add: return "+";
                case ExpressionType.And: return "&";
                case ExpressionType.AndAlso: return "&&";
                case ExpressionType.Coalesce: return "??";
                case ExpressionType.Divide: return "/";
                case ExpressionType.Equal: return "==";
                case ExpressionType.ExclusiveOr: return "^";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.Modulo: return "%";
                case ExpressionType.Multiply: return "*";
                case ExpressionType.Negate: return "-";
                case ExpressionType.Not: return "!";
                case ExpressionType.NotEqual: return "!=";
                case ExpressionType.Or: return "|";
                case ExpressionType.OrElse: return "||";
                case ExpressionType.Subtract: return "-";
            }

            // Binary kinds not listed, such as Power or ArrayIndex, throw, which aborts the whole
            // ToString call.
            throw new NotImplementedException();
        }

        private void Append(string s)
        {
            _stringBuilder.Append(s);
        }
    }
}
