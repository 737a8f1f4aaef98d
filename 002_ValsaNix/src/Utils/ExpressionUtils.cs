using System;
using System.Linq.Expressions;

namespace ValsaNix.Utils
{
    public static class ExpressionUtils
    {
        /// <summary>
        /// Returns the name of the property the expression reads, e.g. "SelectedIndex" for
        /// x => x.SelectedIndex.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T, object>> expression)
        {
            // A value-type property is boxed, which wraps the member access in a conversion.
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression does not read a property.", nameof(expression));
        }
    }
}
