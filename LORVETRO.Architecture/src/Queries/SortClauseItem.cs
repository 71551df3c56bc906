using System;
using System.Linq.Expressions;

namespace LORVETRO.Architecture.Queries
{
    /// <summary>
    /// A sorting operator
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Lowest to highest
        /// </summary>
        Ascending,
        /// <summary>
        /// Highest to lowest
        /// </summary>
        Descending
    }

    /// <summary>
    /// Represents an item in <see cref="SortClause{T}"/> and can constitute part of a query-based sql ORDER BY clause
    /// </summary>
    /// <typeparam name="T">The object type to which the sort will be applied</typeparam>
    public class SortClauseItem<T>
    {
        #region Fields

        /// <summary>
        /// Not readonly, because Ascending() and Descending() change it after the item has been
        /// built.
        /// </summary>
        SortOrder sortOrder;
        readonly Expression<Func<T, object>> sortMember;
        /// <summary>
        /// The parent clause. It is returned by Ascending() and Descending() so the fluent chain
        /// goes back to the clause rather than staying on the item.
        /// </summary>
        readonly SortClause<T> clause;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor which defaults to <see cref="SortOrder.Ascending"/>
        /// </summary>
        /// <param name="sortMember">The member to sort by</param>
        internal SortClauseItem
            (Expression<Func<T, object>> sortMember, SortClause<T> clause)
        {
            this.sortOrder = SortOrder.Ascending;
            this.sortMember = sortMember;
            this.clause = clause;
        }

        /// <summary>
        /// Constructor with an explicit <see cref="SortOrder"/>
        /// </summary>
        /// <param name="sortMember">The member to sort by</param>
        /// <param name="order">The sort order to use</param>
        internal SortClauseItem
            (Expression<Func<T, object>> sortMember, SortOrder order, SortClause<T> clause)
        {
            sortOrder = order;
            this.sortMember = sortMember;
            this.clause = clause;
        }

        #endregion

        #region Accessor properties

        /// <summary>
        /// The <see cref="SortOrder"/> that will be applied to this order
        /// </summary>
        public SortOrder SortOrder
        {
            get { return sortOrder; }
        }

        /// <summary>
        /// The expression of the member by which results will be ordered
        /// </summary>
        public Expression<Func<T, object>> SortMember
        {
            get { return sortMember; }
        }

        #endregion

        #region Interface methods

        /// <summary>
        /// Sets the <see cref="SortOrder"/> to <see cref="SortOrder.Ascending"/>
        /// </summary>
        public SortClause<T> Ascending()
        {
            sortOrder = SortOrder.Ascending;

            return clause;
        }

        /// <summary>
        /// Sets the <see cref="SortOrder"/> to <see cref="SortOrder.Descending"/>
        /// </summary>
        public SortClause<T> Descending()
        {
            sortOrder = SortOrder.Descending;

            return clause;
        }

        #endregion
    }
}
