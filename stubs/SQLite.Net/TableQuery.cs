// Stand-in for the SQLite.Net library (see SQLite.Net.csproj): a query on one table, translated to SQL.
namespace SQLite.Net
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// A query on the table of <typeparamref name="T"/>. It runs as one SQL statement each time it
    /// is enumerated, and every row is read into a new object.
    /// </summary>
    public class TableQuery<T> : IEnumerable<T>
    {
        private readonly SQLiteConnection _connection;
        private Expression _where;
        private Expression _orderBy;
        private bool _descending;
        private int? _limit;

        internal TableQuery(SQLiteConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Keeps the rows that satisfy <paramref name="predicate"/>, built of <c>==</c>, <c>&amp;&amp;</c> and
        /// <see cref="string.StartsWith(string)"/> on columns and values.
        /// </summary>
        public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            TableQuery<T> query = Copy();
            query._where = _where == null ? predicate.Body : Expression.AndAlso(_where, predicate.Body);
            return query;
        }

        public TableQuery<T> OrderBy<TValue>(Expression<Func<T, TValue>> orderExpression)
        {
            TableQuery<T> query = Copy();
            query._orderBy = orderExpression.Body;
            query._descending = false;
            return query;
        }

        public TableQuery<T> OrderByDescending<TValue>(Expression<Func<T, TValue>> orderExpression)
        {
            TableQuery<T> query = OrderBy(orderExpression);
            query._descending = true;
            return query;
        }

        public TableQuery<T> Take(int n)
        {
            TableQuery<T> query = Copy();
            query._limit = n;
            return query;
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<object> args = new List<object>();
            string sql = string.Empty;
            if (_where != null)
            {
                sql += " where " + Translate(_where, args);
            }

            if (_orderBy != null)
            {
                sql += " order by " + Translate(_orderBy, args) + (_descending ? " desc" : string.Empty);
            }

            if (_limit.HasValue)
            {
                args.Add(_limit.Value);
                sql += " limit ?" + args.Count;
            }

            return _connection.Query<T>(sql, args).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private TableQuery<T> Copy()
        {
            return (TableQuery<T>)MemberwiseClone();
        }

        /// <summary>
        /// Turns an expression into SQL; values that do not depend on the row become parameters.
        /// </summary>
        private static string Translate(Expression expression, List<object> args)
        {
            switch (expression)
            {
                case BinaryExpression binary when binary.NodeType == ExpressionType.AndAlso:
                    return "(" + Translate(binary.Left, args) + " and " + Translate(binary.Right, args) + ")";
                case BinaryExpression binary when binary.NodeType == ExpressionType.Equal:
                    // "is" compares like C#'s ==, null included.
                    return "(" + Translate(binary.Left, args) + " is " + Translate(binary.Right, args) + ")";
                case MethodCallExpression call when call.Method.DeclaringType == typeof(string) && call.Method.Name == "StartsWith" && call.Arguments.Count == 1:
                    string column = Translate(call.Object, args);
                    string value = Translate(call.Arguments[0], args);
                    return "(substr(" + column + ", 1, length(" + value + ")) = " + value + ")";
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert:
                    return Translate(unary.Operand, args);
                case MemberExpression member when member.Expression is ParameterExpression:
                    return "\"" + member.Member.Name + "\"";
                default:
                    args.Add(Evaluate(expression));
                    return "?" + args.Count;
            }
        }

        /// <summary>
        /// Reads a value from a constant, a closure or a chain of members.
        /// </summary>
        private static object Evaluate(Expression expression)
        {
            switch (expression)
            {
                case null:
                    return null;
                case ConstantExpression constant:
                    return constant.Value;
                case UnaryExpression unary when unary.NodeType == ExpressionType.Convert:
                    return Evaluate(unary.Operand);
                case MemberExpression member when member.Member is FieldInfo field:
                    return field.GetValue(Evaluate(member.Expression));
                case MemberExpression member when member.Member is PropertyInfo property:
                    return property.GetValue(Evaluate(member.Expression));
                default:
                    throw new NotSupportedException("Cannot translate to SQL: " + expression);
            }
        }
    }
}
