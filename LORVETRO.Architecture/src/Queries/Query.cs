/*
 * Fluent query builder that collects criteria, nested sub-queries, fetch paths, sort items and
 * paging on one object. Each method returns the same instance so calls chain, and nothing is
 * executed here; an executor reads the collections back. QueryOperator starts as And, the enum's
 * first value, until SetOperator changes it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace LORVETRO.Architecture.Queries
{
    public enum QueryOperator
    {
        And,
        Or
    }

    public class Query<T>
    {
        readonly List<Criterion<T>> criteria;
        readonly List<Query<T>> subQueries;
        readonly List<Fetch<T>> fetches;

        public Query() : this(new List<Criterion<T>>()) { }

        public Query(IEnumerable<Criterion<T>> criteria)
        {
            // Copies the given criteria, so later Where calls don't change the caller's sequence.
            this.criteria = new List<Criterion<T>>(criteria);
            subQueries = new List<Query<T>>();
            fetches = new List<Fetch<T>>();
            // The sort clause keeps a reference to this query, so Sort.By(...).Done() leads back
            // here.
            Sort = new SortClause<T>(this);
        }

        public IEnumerable<Fetch<T>> Fetches 
        { 
            // Read-only wrappers over the live lists: callers can't add items, but they do see
            // later additions.
            get { return fetches.AsReadOnly(); } 
        }

        public IEnumerable<Query<T>> SubQueries 
        { 
            get { return subQueries.AsReadOnly(); } 
        }

        public IEnumerable<Criterion<T>> Criteria 
        { 
            get { return criteria.AsReadOnly(); } 
        }

        public QueryOperator QueryOperator { get; private set; }

        public SortClause<T> Sort { get; private set; }

        public int? FirstResult { get; private set; }
        public int? MaxResults { get; private set; }

        /// <summary>
        /// Appends rather than replaces, so two Where calls on the same member keep both criteria.
        /// </summary>
        public Query<T> Where(Expression<Func<T, object>> expression, CriteriaOperator criteriaOperator, object value)
        {
            Criterion<T> c = Criterion<T>.Create(expression, value, criteriaOperator);

            criteria.Add(c);

            return this;
        }

        public Query<T> Where(Expression<Func<T, object>> expression, CriteriaOperator criteriaOperator)
        {
            Criterion<T> c = Criterion<T>.Create(expression, criteriaOperator);

            criteria.Add(c);

            return this;
        }

        public Query<T> AddSubQuery(Query<T> subQuery)
        {
            subQueries.Add(subQuery);

            return this;
        }

        public Query<T> Fetch(Expression<Func<T, object>> expression)
        {
            fetches.Add(Queries.Fetch<T>.Create(expression));

            return this;
        }

        public Query<T> SetOperator(QueryOperator queryOperator)
        {
            QueryOperator = queryOperator;

            return this;
        }

        /// <summary>
        /// Stored as given without range checks; RemovePagination sets both back to null.
        /// </summary>
        public Query<T> Paginate(int firstResult, int maxResult)
        {
            FirstResult = firstResult;
            MaxResults = maxResult;

            return this;
        }

        public Query<T> RemovePagination()
        {
            FirstResult = null;
            MaxResults = null;

            return this;
        }
    }
}
