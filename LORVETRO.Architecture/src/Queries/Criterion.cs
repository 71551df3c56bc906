/*
 * One filter condition of a query: a member path given as a lambda, an operator and an optional
 * value. Instances come only from the internal Create methods, which Query's Where overloads call,
 * and their properties are set once, in the constructor.
 */
using System;
using System.Linq.Expressions;
using LORVETRO.Architecture.Utils.Reflection;

namespace LORVETRO.Architecture.Queries
{
    public enum CriteriaOperator
    {
        None,
        EqualTo,
        LessOrEqualTo,
        GreaterOrEqualTo,
        LessThan,
        GreaterThan,
        NotEqualTo,
        Like,
        IsLike,
        IsNull,
        IsNotNull
    }

    public class Criterion<T>
    {
        #region Instantiation

        private Criterion
            (Expression<Func<T, object>> property,
            object value,
            CriteriaOperator criteriaOperator)
        {
            // The name is computed once from the expression, and the expression itself is kept
            // too, so consumers can use either form.
            PropertyName = Reflection.GetCombinedProperty(property);
            PropertyPath = property;
            Value = value;
            CriteriaOperator = criteriaOperator;
        }

        #endregion

        #region Accessor properties

        public string PropertyName { get; private set; }
        public Expression<Func<T, object>> PropertyPath { get; private set; }

        public object Value { get; private set; }

        public CriteriaOperator CriteriaOperator { get; private set; }

        #endregion

        #region Static instantiation methods

        internal static Criterion<T> Create
            (Expression<Func<T, object>> expression, object value, CriteriaOperator criteriaOperator)
        {
            return new Criterion<T>(expression, value, criteriaOperator);
        }

        internal static Criterion<T> Create
            (Expression<Func<T, object>> expression, CriteriaOperator criteriaOperator)
        {
            // A criterion without a value must be a null check: Create(x => x.Name,
            // CriteriaOperator.EqualTo) throws, while IsNull passes and stores a null Value.
            if (criteriaOperator != CriteriaOperator.IsNull && criteriaOperator != CriteriaOperator.IsNotNull)
                throw new Exception("A criteria without a value can only have an operator of IsNull or IsNotNull");

            return new Criterion<T>(expression, null, criteriaOperator);
        }
        #endregion
    }
}
