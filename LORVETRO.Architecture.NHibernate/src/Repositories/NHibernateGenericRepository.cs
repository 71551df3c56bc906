/*
 * Implements repository access over NHibernate in three classes: a typed repository for entities
 * with any id type, a long-keyed subclass of it, and an untyped repository that takes the entity
 * type on each call. Every operation asks the session provider for the current session, or for a
 * stateless session for bulk inserts, so the repositories keep no session state of their own.
 * Typed reads start from a fetch-aware base query built by QueryBuilderEngine, append where or
 * order by clauses against the alias _entity, and bind values as named parameters. The untyped
 * search helpers build HQL from caller-supplied property paths and check each name against an
 * identifier pattern before putting it into the query text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Logging;
using LORVETRO.Architecture.NHibernate.Context;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using LORVETRO.Architecture.Queries;
using LORVETRO.Architecture.Repositories;
using LORVETRO.Architecture.Utils.ExtensionMethods;
using LORVETRO.Architecture.Utils.Reflection;
using NHibernate;
using NHibernate.Metadata;
using NHibernate.Persister.Entity;
using NHibernate.Proxy;

namespace LORVETRO.Architecture.NHibernate.Repositories
{
    /// <summary>
    /// Typed repository for T keyed by TId; queries name the entity by its unqualified CLR type
    /// name, so T must be known to NHibernate under that name.
    /// </summary>
    public class NHibernateGenericRepository<T, TId> : IGenericRepository<T, TId> where T : class, IGenericEntity<TId>
    {
        /// <summary>
        /// Supplies the session for every call; it is exposed through SessionProvider, which is how
        /// NHibernateUnderlyingStorage reaches the session factory.
        /// </summary>
        readonly ISessionProviderService sessionProvider;
        private readonly IQueryExecutorService queryExecutor;
        private readonly ILogService logService;

        public NHibernateGenericRepository(ISessionProviderService sessionProvider, IQueryExecutorService queryExecutor, ILogService logService)
        {
            this.sessionProvider = sessionProvider;
            this.queryExecutor = queryExecutor;
            this.logService = logService;
        }

        #region Reading 

        /// <summary>
        /// Uses the session's Get, which returns null when no row has this id and may return an
        /// instance already held by the session.
        /// </summary>
        public T GetById(TId id)
        {
            logService.Repository.Info(string.Concat("Get Entity by Id ", GetTypeName<T>(), " ", id));
            return SessionProvider.GetSession().Get<T>(id);
        }

        public T GetById(TId id, params Expression<Func<T, object>>[] fetchExpressions)
        {
            logService.Repository.Info(string.Format("Get Entity by Id with {2} fetch expressions {0} {1}", GetTypeName<T>(), id, fetchExpressions.Length));

            var qbe = new QueryBuilderEngine<T, TId>(fetchExpressions);
            var query = qbe.BuildQuery();

            // The base query must use the alias _entity, since this filter refers to it; in HQL
            // the lowercase id addresses the identifier property whatever its mapped name.
            query += " where _entity.id = :id";

            return SessionProvider.GetSession().
                CreateQuery(query).
                SetParameter("id", id).
                UniqueResult<T>();

        }

        public T GetRandom()
        {
            logService.Repository.Info("Get Random Entity " + GetTypeName<T>());
            // The generator is seeded from the clock ticks narrowed to int, so two calls within
            // the same tick draw the same offset.
            var rng = new Random((int)DateTime.Now.Ticks);
            // With 5 rows the offset is drawn from 0 to 4; with 0 rows Next(0, 0) returns 0, the
            // paged query finds nothing and null is returned.
            long total = GetCount();
            return SessionProvider.GetSession().CreateQuery("from " + GetTypeName<T>()).SetFirstResult(rng.Next(0, (int)total)).SetMaxResults(1).UniqueResult<T>();
        }

        public TId GetNextId()
        {
            // Returns the highest stored id plus one; the single value is read as long and then
            // cast to TId.
            return SessionProvider.GetSession().CreateQuery("select max(e.Id)+1 from " + GetTypeName<T>() + " e").List<long>()
                                                .Cast<TId>().Max();
        }

        public long GetCount()
        {
            logService.Repository.Info("Get Total count " + GetTypeName<T>());
           
            // count(*) yields a single row, so Sum only unwraps it into a long.
            return SessionProvider.GetSession().CreateQuery("select count(*) from " + GetTypeName<T>() + " e").List<long>()
                .Sum();
        }

        /// <summary>
        /// Each member is matched with HQL like (see BuildWhereClause), so % and _ inside a string
        /// value act as wildcards; UniqueResult returns null for no match and throws when more than
        /// one row matches.
        /// </summary>
        public T GetByMember(Expression<Func<T, object>> member, object value, params Expression<Func<T, object>>[] fetchExpressions)
        {
            logService.Repository.Info(string.Format("Get By Member {0} {1} {2}", GetTypeName<T>(), member, value));
            return GetByMemberGeneric(new List<SearchExpression<T>> { new SearchExpression<T>(member, value) }, fetchExpressions).UniqueResult<T>();
        }

        /// <summary>
        /// Same as the single-member overload, with the two conditions joined by and.
        /// </summary>
        public T GetByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, params Expression<Func<T, object>>[] fetchExpressions)
        {
            logService.Repository.Info(string.Format("Get By Member {0} {1} {2} {3} {4}", GetTypeName<T>(), member1, value1, member2, value2));
            return GetByMemberGeneric(new List<SearchExpression<T>> { new SearchExpression<T>(member1, value1), new SearchExpression<T>(member2, value2) }, fetchExpressions).UniqueResult<T>();

        }

        /// <summary>
        /// Same again with three conditions, all of which must hold.
        /// </summary>
        public T GetByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, Expression<Func<T, object>> member3, object value3, params Expression<Func<T, object>>[] fetchExpressions)
        {
            logService.Repository.Info(string.Format("Get By Member {0} {1} {2} {3} {4} {5} {6}", GetTypeName<T>(), member1, value1, member2, value2, member3, value3));
            return GetByMemberGeneric(new List<SearchExpression<T>> { new SearchExpression<T>(member1, value1), new SearchExpression<T>(member2, value2), new SearchExpression<T>(member3, value3) }, fetchExpressions).UniqueResult<T>();
        }

        public IList<T> GetAll()
        {
            logService.Repository.Info(string.Format("Get All Entities {0}", GetTypeName<T>()));
            return SessionProvider.GetSession().CreateQuery("from " + GetTypeName<T>()).List<T>();
        }

        public IList<T> GetAll(params Expression<Func<T, object>>[] expressions)
        {
            logService.Repository.Info(string.Format("Get All Entities With Fetch {0}", GetTypeName<T>()));

            var qbe = new QueryBuilderEngine<T, TId>(expressions);
            var query = qbe.BuildQuery();

            return SessionProvider.GetSession().CreateQuery(query).List<T>();
        }

        public IList<T> GetAll(Expression<Func<T, object>> orderBy, bool sortAscending, params Expression<Func<T, object>>[] fetchMembers)
        {
            logService.Repository.Info(string.Format("Get All Entities {0} ordered by {1} {2}", GetTypeName<T>(), orderBy, sortAscending ? "asc" : "desc"));

            var qbe = new QueryBuilderEngine<T, TId>(fetchMembers);
            var query = qbe.BuildQuery();

            // The order by expression becomes a property path after _entity; sortAscending false
            // gives desc.
            var property = orderBy.GetCombinedProperty<T>();
            var direction = sortAscending ? "asc" : "desc"; 

            query += " order by _entity." + property + " " + direction;

            return SessionProvider.GetSession().CreateQuery(query).List<T>();
        }

        public IList<T> GetAllByMember(Expression<Func<T, object>> member, object value, params Expression<Func<T, object>>[] fetchMembers)
        {
            logService.Repository.Info(string.Format("Get All By Member {0} {1} {2}", GetTypeName<T>(), member, value));
            return GetByMemberGeneric(new List<SearchExpression<T>> { new SearchExpression<T>(member, value) }, fetchMembers).List<T>();
        }

        public IList<T> GetAllByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, params Expression<Func<T, object>>[] fetchMembers)
        {
            logService.Repository.Info(string.Format("Get All By Member {0} {1} {2} {3} {4}", GetTypeName<T>(), member1, value1, member2, value2));
            return GetByMemberGeneric(new List<SearchExpression<T>> { new SearchExpression<T>(member1, value1), new SearchExpression<T>(member2, value2) }, fetchMembers).List<T>();
        }

        public IList<T> GetAllByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, Expression<Func<T, object>> member3, object value3, params Expression<Func<T, object>>[] fetchMembers)
        {
            logService.Repository.Info(string.Format("Get By Member {0} {1} {2} {3} {4} {5} {6}", GetTypeName<T>(), member1, value1, member2, value2, member3, value3));
            return GetByMemberGeneric(new List<SearchExpression<T>> { new SearchExpression<T>(member1, value1), new SearchExpression<T>(member2, value2), new SearchExpression<T>(member3, value3) }, fetchMembers).List<T>();
        }

        /// <summary>
        /// Query objects are run by the query executor; this repository's session is not used here.
        /// </summary>
        public IEnumerable<T> FindBy(Query<T> query)
        {
            return queryExecutor.Execute(query);
        }

        public long CountBy(Query<T> query)
        {
            return queryExecutor.Count(query);
        }

        /// <summary>
        /// Returns an empty Query to fill in and then pass to FindBy or CountBy.
        /// </summary>
        public Query<T> CreateQuery()
        {
            return new Query<T>();
        }

        #region Linq Query

        /// <summary>
        /// The returned IQueryable is tied to the session that is current at this call and runs
        /// only when enumerated.
        /// </summary>
        public IQueryable<T> GetLinq()
        {
            logService.Repository.Info(string.Format("Get Linq Provider {0}", GetTypeName<T>()));

            return SessionProvider.GetSession().Query<T>();
        }

        #endregion Linq Query

        #endregion Reading

        #region Writing

        public void Save(T entity)
        {
            logService.Repository.Info(string.Format("Save entity {0}, {1}", GetTypeName<T>(), entity));
            // NHibernate decides between insert and update from the entity's id; the SQL is issued
            // when the session flushes.
            SessionProvider.GetSession().SaveOrUpdate(entity);
        }


        /// <summary>
        /// Inserts through a stateless session, bypassing the regular session's cache; entities is
        /// enumerated twice, once by Count for the log and once by the loop.
        /// </summary>
        public void BulkSave(IEnumerable<T> entities)
        {
            logService.Repository.Info(string.Format("Batch saving {1} entities of type {0}", GetTypeName<T>(), entities.Count()));
            IStatelessSession session = SessionProvider.GetStatelessSession();
            foreach (T entity in entities)
            {
                session.Insert(entity);
            }
        }

        /// <summary>
        /// All Delete overloads funnel into Delete(IEnumerable&lt;T&gt;, bool); those without the
        /// flag reset ids.
        /// </summary>
        public void Delete(T entity)
        {
            Delete(entity, true);
        }

        public void Delete(T entity, bool resetId)
        {
            Delete(new List<T> { entity }, resetId);
        }

        public void Delete(params T[] entities)
        {
            Delete(true, entities);
        }

        public void Delete(IEnumerable<T> entities)
        {
            Delete(entities, true);
        }

        public void Delete(bool resetId, params T[] entities)
        {
            Delete(new List<T>(entities), resetId);
        }

        /// <summary>
        /// Marks each entity for deletion in the current session; without resetId nothing is
        /// flushed here and the deletes run at the session's next flush.
        /// </summary>
        public void Delete(IEnumerable<T> entities, bool resetId)
        {

            ISession session = SessionProvider.GetSession();

            foreach (T entity in entities)
            {
                logService.Repository.Info(string.Format("Delete entity {0}, {1}, {2}", GetTypeName<T>(), entity, entity.Id));
                session.Delete(entity);
            }

            if (resetId)
            {
                // Flushing executes the pending deletes before the ids are set to default(TId);
                // entities is enumerated a second time here, so it must yield the same instances
                // as on the first pass.
                session.Flush();
                foreach (T entity in entities)
                {
                    entity.Id = default(TId);
                }
            }
        }

        /// <summary>
        /// A plain entity is returned unchanged; for a proxy, GetImplementation initialises it,
        /// loading from the database if needed, and returns the real instance, which needs an open
        /// session when the proxy is still uninitialised.
        /// </summary>
        public T UnProxy(T proxiedEntity)
        {

            if (!(proxiedEntity is INHibernateProxy)) return proxiedEntity;

            var proxy = (INHibernateProxy)proxiedEntity;

            return (T)proxy.HibernateLazyInitializer.GetImplementation();
        }

        public Type GetConcreteType(T proxiedEntity)
        {
            // GuessClass gives the persistent class behind a proxy, or the object's own type when
            // it is not one.
            return NHibernateProxyHelper.GuessClass(proxiedEntity);
        }


        public T Detach(T entity)
        {
            // After eviction the session no longer tracks the instance, so later changes to it are
            // not flushed; the same instance is returned.
            SessionProvider.GetSession().Evict(entity);
            return entity;
        }

        public T Attach(T entity, AttachMode attachMode)
        {
            ISession session = SessionProvider.GetSession();

            switch (attachMode)
            {
                case AttachMode.UpdateDatabase:
                    // Merge copies the detached state onto the session's persistent instance,
                    // loading it if needed, and returns that instance; callers must use the
                    // returned object, not entity.
                    T merged = session.Merge(entity);
                    session.Lock(merged, LockMode.None);

                    return merged;
                case AttachMode.UpdateEntity:
                    // Reassociates the detached instance without a version check, then Refresh
                    // overwrites its fields with the current database state.
                    session.Lock(entity, LockMode.None);
                    session.Refresh(entity, LockMode.None);
                    break;
                case AttachMode.NoUpdate:
                    // Reassociates only: the entity's state is neither copied to the database nor
                    // reloaded.
                    session.Lock(entity, LockMode.None);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("attachMode");
            }

            return entity;
        }

        public IGenericUnderlyingStorage<TId, T> UnderlyingStorage
        {
            // A new storage wrapper around this repository is made on every access.
            get { return new NHibernateUnderlyingStorage<TId, T>(this); }
        }

        #endregion Writing


        #region properties

        public ISessionProviderService SessionProvider
        {
            get { return sessionProvider; }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Only the simple type name is returned, without namespace, and it is used directly as the
        /// HQL entity name.
        /// </summary>
        static string GetTypeName<TType>()
        {
            return typeof(TType).Name;
        }

        /// <summary>
        /// For members Name and City.Code this yields _entity.Name like :val0 and _entity.City.Code
        /// like :val1; an empty sequence yields an empty string.
        /// </summary>
        private static string BuildWhereClause(IEnumerable<SearchExpression<T>> members)
        {
            string where = string.Empty;
            var count = 0;
            foreach (var member in members)
            {
                string property = member.Member.GetCombinedProperty();
                where += string.Format("_entity.{0} like :{1} and ", property, "val" + count);
                count++;
            }

            if (count > 0)
            {
                where = where.Substring(0, where.Length - 5); // remove the last " and "
            }

            return where;
        }

        /// <summary>
        /// Binds val0, val1 and so on in sequence order, which must match the order
        /// BuildWhereClause saw, so members has to enumerate the same way both times.
        /// </summary>
        private static void SetParameters(IEnumerable<SearchExpression<T>> members, IQuery query)
        {
            var count = 0;
            foreach (var member in members)
            {
                query.SetParameter("val" + count, member.Value);
                count++;
            }
        }

        

        #endregion

        /// <summary>
        /// Returns the query without running it, so the callers choose UniqueResult or List.
        /// </summary>
        private IQuery GetByMemberGeneric(IEnumerable<SearchExpression<T>> expressions, params Expression<Func<T, object>>[] fetchMembers)
        {

            var qbe = new QueryBuilderEngine<T, TId>(fetchMembers);
            var query = qbe.BuildQuery();

            var where = BuildWhereClause(expressions);

            query += " where " + where;

            IQuery q = SessionProvider.GetSession().CreateQuery(query);

            SetParameters(expressions, q);

            return q;
        }
    }

    /// <summary>
    /// Fixes the id type to long to satisfy IRepository&lt;T&gt;; it adds no behaviour of its own.
    /// </summary>
    public class NHibernateRepository<T> : NHibernateGenericRepository<T, long>, IRepository<T> where T : class,IGenericEntity<long>
    {
        public NHibernateRepository(ISessionProviderService sessionProvider, IQueryExecutorService queryExecutor, ILogService logService)
            : base(sessionProvider,queryExecutor,logService)
        {
            
        }
    }


    /// <summary>
    /// Untyped repository: the entity type is passed on each call and its simple Name is used as
    /// the HQL entity name.
    /// </summary>
    public class NHibernateNonGenericRepository : INonGenericRepository
    {
        /// <summary>
        /// Accepts one or more identifier segments joined by dots, such as Customer.Address.City;
        /// text like Name desc or a..b does not match.
        /// </summary>
        private static readonly Regex IdentifierPattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$");

        private readonly ISessionProviderService sessionProviderService;
        private readonly ILogService logService;

        public NHibernateNonGenericRepository(ISessionProviderService sessionProviderService, ILogService logService)
        {
            this.sessionProviderService = sessionProviderService;
            this.logService = logService;
        }

        #region Reading

        public object GetById(object id, Type type)
        {
            // Looks up by identifier through HQL; UniqueResult gives the entity or null.
            return SessionProvider.GetSession().
                CreateQuery("from " + type.Name + " e where e.id = :id").
                    SetParameter("id", id).
                        UniqueResult();

        }

        public object GetByMember(object memberValue, string memberName, Type type)
        {
            // Unlike the typed GetByMember this compares with = rather than like; memberName is
            // checked before it is put into the query.
            return SessionProvider.GetSession().CreateQuery(string.Format("from {0} o where o.{1} = :value", type.Name, CheckIdentifier(memberName))).SetParameter("value", memberValue).UniqueResult();
        }

        public IList GetAll(Type type)
        {
            return SessionProvider.GetSession().CreateQuery("from " + type.Name).List();
        }

        public long GetCount(Type type)
        {
            logService.Repository.Info("Get Total count " + type.Name);

            return SessionProvider.GetSession().CreateQuery("select count(*) from " + type.Name + " e").List<long>()
                .Sum();
        }

        public object GetRandom(Type type)
        {
            logService.Repository.Info("Get Random Entity " + type.Name);
            // Same random-offset scheme as the typed GetRandom, including its behaviour on zero
            // rows.
            var rng = new Random((int)DateTime.Now.Ticks);
            long total = GetCount(type);
            return SessionProvider.GetSession().CreateQuery("from " + type.Name).SetFirstResult(rng.Next(0, (int)total)).SetMaxResults(1).UniqueResult();
        }

        #endregion Reading

        #region Writing

        public void Save(object entity)
        {
            logService.Repository.Info(string.Format("Save entity {0}, {1}", entity.GetType().Name, entity));
            SessionProvider.GetSession().SaveOrUpdate(entity);
        }

        public void Delete(object entity)
        {
            logService.Repository.Info(string.Format("Delete entity {0}, {1}", entity.GetType().Name, entity));
            // Unlike the typed Delete, this neither flushes nor resets the id.
            SessionProvider.GetSession().Delete(entity);
        }


        public object UnProxy(object proxiedEntity)
        {

            if (!(proxiedEntity is INHibernateProxy)) return proxiedEntity;

            var proxy = (INHibernateProxy)proxiedEntity;

            return proxy.HibernateLazyInitializer.GetImplementation();
        }

        public Type GetConcreteType(object proxiedEntity)
        {
            return NHibernateProxyHelper.GuessClass(proxiedEntity);
        }

        #endregion Writing


        #region properties

        public ISessionProviderService SessionProvider
        {
            get { return sessionProviderService; }
        }
    
        #endregion properties

        #region Helper methods

        /// <summary>
        /// propertiesToSearchOn and displayProperties are semicolon-separated property paths;
        /// nested ones get left joins, every search property is matched with like, and results are
        /// ordered and paged. In searchText an asterisk becomes %, and a % is appended, so ab*c is
        /// sent as ab%c%.
        /// </summary>
        public IList SearchInObject(string searchText, string propertiesToSearchOn, string displayProperties, string orderByProperty, string orderByDirection, string type, int firstResult, int maxResult)
        {
            var propertiesList = new List<string>(propertiesToSearchOn.Split(';'));

            string joins = GetJoins(propertiesToSearchOn, displayProperties);

            CheckIdentifier(type);
            CheckIdentifier(orderByProperty);
            // Only desc, in any letter case, gives descending order; any other value, including
            // null, becomes asc.
            string direction = "desc".Equals(orderByDirection, StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";

            // Empty or asterisk-only search text skips the filter and returns every row, still
            // ordered and paged.
            if (!string.IsNullOrEmpty(searchText.Replace("*", string.Empty)))
            {
                // GetJoins leaves a trailing space after each join, so {1}where stays separated;
                // with no joins {1} is empty.
                string query = string.Format("select o from {0} o {1}where (", type, joins);
                foreach (var property in propertiesList)
                {
                    query += GetPropertyClause(property);
                }
                // Drops the trailing or left by the last GetPropertyClause, so the clause ends
                // with :searchText before the closing bracket.
                query = query.Remove(query.Length - 3);
                query += ") ";
                query += string.Format("order by o.{0} {1}", orderByProperty, direction);
                return SessionProvider.GetSession().CreateQuery(query).SetParameter("searchText", searchText.Replace('*', '%') + "%").SetFirstResult(firstResult).SetMaxResults(maxResult).List();
            }
            else
            {
                string query = string.Format("select o from {0} o {1} ", type, joins);
                query += string.Format("order by o.{0} {1}", orderByProperty, direction);
                return SessionProvider.GetSession().CreateQuery(query).SetFirstResult(firstResult).SetMaxResults(maxResult).List();
            }
        }

        /// <summary>
        /// Counts with the same filter as SearchInObject but without display joins, ordering or
        /// paging; the long count is narrowed to int.
        /// </summary>
        public int CountInObject(string searchText, string propertiesToSearchOn, string type)
        {
            var propertiesList = new List<string>(propertiesToSearchOn.Split(';'));

            // Splitting string.Empty gives one empty entry, which AddJoins skips as a single
            // segment.
            string joins = GetJoins(propertiesToSearchOn, string.Empty);

            // There is no empty-text branch here, so asterisk-only text becomes a pattern made
            // only of % signs.
            string query = string.Format("select count(o.id) from {0} o {1}where (", CheckIdentifier(type), joins);
            foreach (var property in propertiesList)
            {
                query += GetPropertyClause(property);
            }
            query = query.Remove(query.Length - 3);
            query += ") ";

            return (int)SessionProvider.GetSession().CreateQuery(query).SetParameter("searchText", searchText.Replace('*', '%') + "%").UniqueResult<long>();
        }

        /// <summary>
        /// Each clause ends with or and a space; callers remove the last three characters after the
        /// loop.
        /// </summary>
        protected static string GetPropertyClause(string property)
        {
            return string.Format("o.{0} like :searchText or ", CheckIdentifier(property));
        }

        /// <summary>
        /// Returns its argument, so it can be used inline when building query text.
        /// </summary>
        private static string CheckIdentifier(string identifier)
        {
            if (identifier == null || !IdentifierPattern.IsMatch(identifier))
                throw new ArgumentException("Invalid identifier: " + identifier);
            return identifier;
        }

        /// <summary>
        /// Builds the first stopAt + 1 segments under the alias o; for A.B.C with stopAt 1 the
        /// result is o.A.B.
        /// </summary>
        private static string RecomposeProperty(string property, int stopAt)
        {
            var propertyTree = new List<string>(property.Split('.'));
            string recomposedProperty = "o.";
            for (int i = 0; i <= stopAt; i++)
            {
                recomposedProperty += propertyTree[i] + ".";
            }

            return recomposedProperty.Remove(recomposedProperty.Length - 1);
        }

        /// <summary>
        /// For search path Customer.Address.City this returns left join o.Customer left join
        /// o.Customer.Address; each join path appears once, and a parent comes before its child.
        /// </summary>
        protected static string GetJoins(string searchProperties, string displayProperties)
        {


            var list = new List<string>(searchProperties.Split(';'));
            list.AddRange(displayProperties.Split(';'));

            list = list.RemoveDuplicates().ToList();

            string joins = string.Empty;
            var joined = new List<string>();

            foreach (var property in list)
            {
                AddJoins(property, joined); // if this is a nested property --> add the intermediate properties to the joined so far
            }

            for (int i = 0; i < joined.Count; i++)
            {
                joins += string.Format("left join {0} ", joined[i]);
            }
            return joins;
        }

        /// <summary>
        /// A single-segment path needs no join and is not checked here; for nested paths every
        /// proper prefix is added once, shortest first.
        /// </summary>
        private static void AddJoins(string property, List<string> joins)
        {
            var props = property.Split('.').ToList();

            if (props.Count < 2)
                return;

            CheckIdentifier(property);

            for (var i = 0; i < props.Count - 1; i++)
            {
                var path = RecomposeProperty(property, i);

                if (!joins.Contains(path))
                {
                    joins.Add(path);
                }
            }
        }

        #endregion Helper methods

    }
}
