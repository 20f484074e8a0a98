using System.Linq.Expressions;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions
{
    /// <summary>
    /// Factory for the predicates that GetList and Count take.
    /// </summary>
    public static class Predicates
    {
        /// <summary>
        /// Compares the property named by the expression (e.g. x =&gt; x.Id) with a value.
        /// </summary>
        public static IFieldPredicate Field<T>(Expression<Func<T, object>> expression, Operator op, object value, bool not = false) where T : class
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return new FieldPredicate<T> { PropertyName = ((MemberExpression)body).Member.Name, Operator = op, Value = value, Not = not };
        }
    }

    /// <summary>
    /// Renders "([Table].[Column] op @Column_n)" and adds the value to the parameters; a null value
    /// renders IS NULL / IS NOT NULL.
    /// </summary>
    public class FieldPredicate<T> : IFieldPredicate where T : class
    {
        public string PropertyName { get; set; }
        public Operator Operator { get; set; }
        public bool Not { get; set; }
        public object Value { get; set; }

        public string GetSql(ISqlGenerator sqlGenerator, IDictionary<string, object> parameters)
        {
            var column = sqlGenerator.GetColumnName(sqlGenerator.Configuration.GetMap<T>(), PropertyName, true);
            if (Value == null)
            {
                return $"({column} IS {(Not ? "NOT " : "")}NULL)";
            }
            var name = $"{PropertyName}_{parameters.Count}";
            parameters.Add(name, Value);
            var op = Operator switch
            {
                Operator.Gt => Not ? "<=" : ">",
                Operator.Ge => Not ? "<" : ">=",
                Operator.Lt => Not ? ">=" : "<",
                Operator.Le => Not ? ">" : "<=",
                Operator.Like => Not ? "NOT LIKE" : "LIKE",
                _ => Not ? "<>" : "="
            };
            return $"({column} {op} {sqlGenerator.Configuration.Dialect.ParameterPrefix}{name})";
        }
    }
}
