/*
 * Holds a query's list of sort items and drives the fluent sort syntax. By and And add items in
 * call order. The overload without a SortOrder returns the new item, whose Ascending or Descending
 * returns this clause, and Done hands back the owning query.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace LORVETRO.Architecture.Queries
{
    public class SortClause<T>
    {
        readonly Query<T> query;
        readonly IList<SortClauseItem<T>> items;

        public SortClause
            (Query<T> query)
        {
            this.query = query;

            items = new List<SortClauseItem<T>>();
            Clear();
        }

        /// <summary>
        /// The live list, so callers can also add or remove items directly.
        /// </summary>
        public IList<SortClauseItem<T>> Items
        {
            get { return items; }
        }

        /// <summary>
        /// New items default to ascending, e.g. By(x =&gt; x.Name).Descending().Done() adds one
        /// descending item and returns the query.
        /// </summary>
        public SortClauseItem<T> By(Expression<Func<T, object>> sortMember)
        {
            SortClauseItem<T> si = new SortClauseItem<T>(sortMember, this);
            Items.Add(si);
            return si;
        }

        public SortClause<T> By(Expression<Func<T, object>> sortMember, SortOrder sortOrder)
        {
            SortClauseItem<T> si = new SortClauseItem<T>(sortMember, sortOrder, this);
            Items.Add(si);
            return this;
        }

        public SortClauseItem<T> And(Expression<Func<T, object>> sortMember)
        {
            return By(sortMember);
        }

        public SortClause<T> And(Expression<Func<T, object>> sortMember, SortOrder sortOrder)
        {
            return By(sortMember, sortOrder);
        }

        public SortClause<T> Clear()
        {
            Items.Clear();
            return this;
        }

        public Query<T> Done()
        {
            return query;
        }
    }
}
