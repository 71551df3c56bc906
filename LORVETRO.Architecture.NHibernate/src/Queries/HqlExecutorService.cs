/*
 * Turns a Query<T> object into an HQL string, runs it on the session registered with the session
 * provider, and binds its values as named parameters. CreateQuery assembles the clauses in order:
 * select or from, fetch joins, where, order by, and then the paging limits. The where clause is
 * built recursively over the query and its subqueries, and one counter numbers the parameters
 * across the whole tree so their names never repeat; the parameters are collected alongside and
 * bound once the query is created. Execute returns the entity list and Count returns a single row
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using LORVETRO.Architecture.Queries;
using LORVETRO.Architecture.Utils.Reflection;
using NHibernate;

namespace LORVETRO.Architecture.NHibernate.Queries
{
    public class HqlExecutorService : IQueryExecutorService
    {
        private readonly ISessionProviderService sessionProvider;

        public HqlExecutorService(ISessionProviderService sessionProvider)
        {
            this.sessionProvider = sessionProvider;
        }

        public IEnumerable<T> Execute<T>(Query<T> query) where T : class
        {
            var session = sessionProvider.GetSession();
            // The entity is aliased e, and every criterion, sort and fetch refers to its
            // properties through that alias.
            var hqlQuery = CreateQuery("from {0} e", query, typeof(T), session, false);

            return hqlQuery.List<T>();
        }

        public long Count<T>(Query<T> query)
        {
            var session = sessionProvider.GetSession();
            // Fetch joins are left out because the select list holds only the count, not the
            // entity that owns a fetched association.
            var hqlQuery = CreateQuery("select count(*) from {0} e", query, typeof(T), session, true);
            // The page's offset would skip the single count row, so the count starts at row 0.
            hqlQuery.SetFirstResult(0);

            return hqlQuery.UniqueResult<Int64>();
        }

        private static IQuery CreateQuery<T>(string initialQuery, Query<T> query, Type type,
                                             ISession session, bool ignoreFetches)
        {
            var queryBuilder = new StringBuilder(string.Format(initialQuery, type.Name));

            if (!ignoreFetches)
            {
                queryBuilder.Append(GetFetchClause(query));
            }

            var allCriteria = GetAllCriteria(query);

            // The where keyword is written only when the query or one of its subqueries has a
            // criterion.
            if (allCriteria.Count > 0)
            {
                queryBuilder.Append(" where");
            }

            var parameterIndex = 0;
            var parameters = new List<HqlParameter>();
            queryBuilder.Append(" " + GetWhereClause(query, ref parameterIndex, parameters));

            if (query.Sort.Items.Count > 0)
            {
                queryBuilder.Append(" order by ");
                var sortFields = from q in query.Sort.Items
                                 select
                                     string.Format("e.{0} {1}", Reflection.GetCombinedProperty(q.SortMember),
                                                   (q.SortOrder == SortOrder.Ascending ? "asc" : "desc"));
                // Joins the sort terms with commas, for example "e.Name asc, e.Age desc"; the
                // count check above keeps Aggregate from running on an empty sequence.
                var sortClause = sortFields.Aggregate((previous, next) => previous + ", " + next);
                queryBuilder.Append(sortClause);
            }

            var hqlQuery = session.CreateQuery(queryBuilder.ToString());

            // Parameters are bound by name (clause1, clause2 and so on), matching the placeholders
            // written into the where clause.
            foreach (var parameter in parameters)
            {
                hqlQuery.SetParameter(parameter.Name, parameter.Value);
            }

            if (query.MaxResults != null)
                hqlQuery.SetMaxResults(query.MaxResults.Value);

            if (query.FirstResult != null)
                hqlQuery.SetFirstResult(query.FirstResult.Value);

            return hqlQuery;
        }

        /// <summary>
        /// Writes each criterion of this query followed by the query's own and/or keyword, then
        /// each non-empty subquery clause in parentheses, and finally strips the one trailing
        /// keyword. For an And query with Name EqualTo and Age GreaterThan, the loop yields "
        /// e.Name = :clause1 and e.Age &gt; :clause2 and"; removing the last four characters leaves
        /// " e.Name = :clause1 and e.Age &gt; :clause2".
        /// </summary>
        private static string GetWhereClause<T>(Query<T> query, ref int parameterIndex, IList<HqlParameter> parameters)
        {
            var whereClause = string.Empty;
            var queryOperator = GetQueryOperator(query);

            foreach (var criterion in query.Criteria)
            {
                // Incremented before use, so names start at clause1; the null checks also use up a
                // number without adding a parameter, which leaves gaps that no placeholder refers
                // to.
                ++parameterIndex;

                switch (criterion.CriteriaOperator)
                {
                    case CriteriaOperator.None:
                    case CriteriaOperator.EqualTo:
                    case CriteriaOperator.LessOrEqualTo:
                    case CriteriaOperator.GreaterOrEqualTo:
                    case CriteriaOperator.LessThan:
                    case CriteriaOperator.GreaterThan:
                    case CriteriaOperator.NotEqualTo:
                    case CriteriaOperator.Like:
                        whereClause += string.Format(" e.{0} {1} :clause{2}", criterion.PropertyName,
                                                     GetCriterionOperator(criterion), parameterIndex);
                        parameters.Add(new HqlParameter(parameterIndex, criterion.Value));

                        break;
                    // Matches by sound: both the property and the value pass through the
                    // database's soundex function before they are compared.
                    case CriteriaOperator.IsLike:
                        whereClause += string.Format(" soundex(e.{0}) = soundex(:clause{1})", criterion.PropertyName,
                                                     parameterIndex);
                        parameters.Add(new HqlParameter(parameterIndex, criterion.Value));

                        break;
                    case CriteriaOperator.IsNull:
                        whereClause += string.Format(" e.{0} is null", criterion.PropertyName);

                        break;
                    case CriteriaOperator.IsNotNull:
                        whereClause += string.Format(" e.{0} is not null", criterion.PropertyName);

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                whereClause += string.Format(" {0}", queryOperator);
            }

            foreach (var q in query.SubQueries)
            {
                // The subquery is built with its own keyword inside the parentheses, and the
                // parent's keyword joins it to the rest; the counter is passed by reference so
                // numbering carries on from here.
                var subClause = GetWhereClause(q, ref parameterIndex, parameters);

                if (subClause != string.Empty)
                {
                    whereClause += string.Format(" ({0}) {1}", subClause, queryOperator);
                }
            }

            // Removes the keyword plus its leading space, queryOperator.Length + 1 characters; an
            // empty clause has no trailing keyword and is returned unchanged.
            if (whereClause.EndsWith(string.Format(" {0}", queryOperator)))
            {
                whereClause = whereClause.Remove(whereClause.Length - queryOperator.Length - 1,
                                                 queryOperator.Length + 1);
            }

            return whereClause;
        }

        /// <summary>
        /// Collects the fetches of the query and all of its subqueries, and appends each one as a
        /// left join fetch off the root alias e.
        /// </summary>
        private static string GetFetchClause<T>(Query<T> query)
        {
            var fetchClause = "";

            foreach (var q in GetAllQueries(query))
            {
                foreach (var fetch in q.Fetches)
                {
                    fetchClause += string.Format(" left join fetch e.{0}", fetch.PropertyName);
                }
            }

            return fetchClause;
        }

        private static string GetQueryOperator<T>(Query<T> query)
        {
            switch (query.QueryOperator)
            {
                case QueryOperator.And:
                    return "and";
                case QueryOperator.Or:
                    return "or";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps comparison operators to HQL symbols; IsLike, IsNull and IsNotNull are written
        /// directly in GetWhereClause and would reach the default branch and throw here.
        /// </summary>
        private static string GetCriterionOperator<T>(Criterion<T> criterion)
        {
            switch (criterion.CriteriaOperator)
            {
                case CriteriaOperator.None:
                    return string.Empty;
                case CriteriaOperator.EqualTo:
                    return "=";
                case CriteriaOperator.LessOrEqualTo:
                    return "<=";
                case CriteriaOperator.GreaterOrEqualTo:
                    return ">=";
                case CriteriaOperator.LessThan:
                    return "<";
                case CriteriaOperator.GreaterThan:
                    return ">";
                case CriteriaOperator.NotEqualTo:
                    return "<>";
                case CriteriaOperator.Like:
                    return "like";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Flattens the criteria of the whole subquery tree, depth first; only the count is used,
        /// to decide whether a where keyword is needed.
        /// </summary>
        private static IList<Criterion<T>> GetAllCriteria<T>(Query<T> query)
        {
            var results = new List<Criterion<T>>();

            results.AddRange(query.Criteria);

            foreach (var subQuery in query.SubQueries)
            {
                results.AddRange(GetAllCriteria(subQuery));
            }

            return results;
        }

        private static IEnumerable<Query<T>> GetAllQueries<T>(Query<T> query)
        {
            var results = new List<Query<T>> { query };

            foreach (var subQuery in query.SubQueries)
            {
                results.AddRange(GetAllQueries(subQuery));
            }

            return results;
        }

        /// <summary>
        /// Pairs a placeholder name with its value: index 3 gives the name clause3, which matches
        /// ":clause3" in the where text.
        /// </summary>
        private struct HqlParameter
        {
            public HqlParameter(int index, object value) : this()
            {
                Name = string.Format("clause{0}", index);
                Value = value;
            }

            public string Name { get; private set; }
            public object Value { get; private set; }
        }
    }
}
