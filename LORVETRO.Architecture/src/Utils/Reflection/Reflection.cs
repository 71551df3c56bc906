using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LORVETRO.Architecture.Utils.Reflection
{
    public static class Reflection
    {
        /// <summary>
        /// The dotted property path of the expression: "A.B" for x => x.A.B.
        /// </summary>
        public static string GetCombinedProperty<T>(this Expression<Func<T, object>> expression)
        {
            return string.Join(".", GetProperties(expression).Reverse().Select(p => p.Name));
        }

        /// <summary>
        /// The properties of the expression's path, the leaf first and the root's last.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetProperties<T>(Expression<Func<T, object>> expression)
        {
            var properties = new List<PropertyInfo>();
            var body = expression.Body;

            // Boxing a value type wraps the member access in a Convert node.
            if (body.NodeType == ExpressionType.Convert)
                body = ((UnaryExpression)body).Operand;

            var member = body as MemberExpression;
            while (member != null)
            {
                properties.Add((PropertyInfo)member.Member);
                member = member.Expression as MemberExpression;
            }

            return properties;
        }

        /// <summary>
        /// The leaf property of the expression's path.
        /// </summary>
        public static PropertyInfo GetProperty<T>(this Expression<Func<T, object>> expression)
        {
            return GetProperties(expression).First();
        }
    }
}
