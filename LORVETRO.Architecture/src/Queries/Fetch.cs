/*
 * Records one member path to fetch along with a query's results, keeping both the lambda and its
 * computed property name.
 */
using System;
using System.Linq.Expressions;
using LORVETRO.Architecture.Utils.Reflection;

namespace LORVETRO.Architecture.Queries
{
    public class Fetch<T>
    {
        #region Instantiation

        private Fetch(Expression<Func<T, object>> expression)
        {
            PropertyPath = expression;
            PropertyName = Reflection.GetCombinedProperty(expression);
        }

        #endregion

        #region Accessor properties

        public string PropertyName { get; private set; }
        public Expression<Func<T, object>> PropertyPath { get; private set; }

        #endregion

        #region Static instantiation methods

        /// <summary>
        /// Internal, so instances are built inside this assembly, as Query.Fetch does.
        /// </summary>
        internal static Fetch<T> Create(Expression<Func<T, object>> expression)
        {
            return new Fetch<T>(expression);
        }

        #endregion
    }
}
