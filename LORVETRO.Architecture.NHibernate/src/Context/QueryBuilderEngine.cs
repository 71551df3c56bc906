/*
 * Builds an HQL string that loads entities of type T together with the property chains named by
 * the given expressions, fetching each property through a left join.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Utils.Reflection;

namespace LORVETRO.Architecture.NHibernate.Context
{
    internal class QueryBuilderEngine<T, TId>
        where T : IGenericEntity<TId>
    {
        readonly Expression<Func<T, object>>[] _expressions;

        public QueryBuilderEngine(params Expression<Func<T, object>>[] expressions)
        {
            _expressions = expressions;
        }

        public string BuildQuery()
        {
            var builder = new StringBuilder();
            
            var type = typeof(T);
            builder.Append("from " + type.Name + " _entity");

            // The alias counter runs across all expressions, so aliases stay unique: with two
            // single-property expressions, the second join is named _item1.
            var i = 0;
            foreach (var expression in _expressions)
            {
                BuildSubExpression(expression, builder, ref i);                
            }

            return builder.ToString();
        }

        private static void BuildSubExpression(Expression<Func<T, object>> expression, StringBuilder builder, ref int i)
        {
            var properties = Reflection.GetProperties(expression);
            properties = properties.Reverse();
            var lastAlias = "_entity";

            foreach (var propertyInfo in properties)
            {
                // Each property joins from the alias of the one before it, starting at _entity; if
                // the reversed sequence is Order then Customer, this appends "left join fetch
                // _entity.Order _item0 left join fetch _item0.Customer _item1".
                builder.Append(" left join fetch " + lastAlias + "." + propertyInfo.Name + " _item" + i);
                lastAlias = "_item" + i;
                i++;
            }
        }
    }
}
