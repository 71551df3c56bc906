/*
 * Pairs a member lambda with the value to look for, as one member-value condition; neither part is
 * checked when built.
 */
using System;
using System.Linq.Expressions;

namespace LORVETRO.Architecture.Repositories
{
    public struct SearchExpression<T>
    {
        readonly Expression<Func<T, object>> member;
        readonly object value;

        public SearchExpression(Expression<Func<T, object>> member, object value)
        {
            this.member = member;
            this.value = value;
        }

        public Expression<Func<T, object>> Member
        {
            get { return member; }
        }

        public object Value
        {
            get { return value; }
        }
    }
}
