using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace C1.WPF.Core
{
    internal static class ExpressionEx
    {
        /// <summary>
        /// Gives the member path of a lambda such as x => x.A.B as "A.B"; the boxing conversion
        /// that an object-typed lambda adds is skipped. Any other body throws ArgumentException.
        /// </summary>
        public static string GetPropertyPath<T, P>(Expression<Func<T, P>> expr)
        {
            var body = expr.Body;
            if (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;

            var names = new List<string>();
            while (body is MemberExpression member)
            {
                names.Insert(0, member.Member.Name);
                body = member.Expression;
            }
            if (names.Count == 0 || !(body is ParameterExpression))
                throw new ArgumentException("The expression must be a property path.", nameof(expr));
            return string.Join(".", names);
        }
    }
}
