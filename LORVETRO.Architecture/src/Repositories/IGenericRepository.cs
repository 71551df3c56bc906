/*
 * Repository contract for one entity type and its id type. It loads by id, by up to three
 * member-value pairs or by a Query, and also counts, saves, deletes, detaches and re-attaches
 * entities. Most loaders take member lambdas for related data to fetch with the results, and
 * UnderlyingStorage maps members to tables and columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Queries;
using System.Collections;

namespace LORVETRO.Architecture.Repositories
{
    public interface IGenericRepository<T, TId> where T : IGenericEntity<TId>
    {
        T GetById(TId id);

        T GetById(TId id, params Expression<Func<T, object>>[] fetchExpressions);

        T GetRandom();

        TId GetNextId();

        long GetCount();

        T GetByMember(Expression<Func<T, object>> member, object value, params Expression<Func<T, object>>[] fetchExpressions);

        T GetByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, params Expression<Func<T, object>>[] fetchExpressions);

        T GetByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, Expression<Func<T, object>> member3, object value3, params Expression<Func<T, object>>[] fetchExpressions);

        IList<T> GetAll();

        IList<T> GetAll(params Expression<Func<T, object>>[] fetchMembers);

        /// <summary>
        /// Sorts all results by one member, in the direction sortAscending gives.
        /// </summary>
        IList<T> GetAll(Expression<Func<T, object>> orderBy, bool sortAscending, params Expression<Func<T, object>>[] fetchMembers);

        IList<T> GetAllByMember(Expression<Func<T, object>> member, object value, params Expression<Func<T, object>>[] fetchMembers);

        IList<T> GetAllByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, params Expression<Func<T, object>>[] fetchMembers);

        IList<T> GetAllByMember(Expression<Func<T, object>> member1, object value1, Expression<Func<T, object>> member2, object value2, Expression<Func<T, object>> member3, object value3, params Expression<Func<T, object>>[] fetchMembers);

        IEnumerable<T> FindBy(Query<T> query);

        long CountBy(Query<T> query);

        /// <summary>
        /// The returned Query&lt;T&gt; is the type that FindBy and CountBy accept.
        /// </summary>
        Query<T> CreateQuery();

        IQueryable<T> GetLinq();

        void Save(T entity);

        void BulkSave(IEnumerable<T> entities);

        void Delete(T entity);

        void Delete(T entity, bool resetId);

        void Delete(params T[] entities);

        void Delete(IEnumerable<T> entities);

        void Delete(bool resetId, params T[] entities);

        void Delete(IEnumerable<T> entities, bool resetId);

        T UnProxy(T proxiedEntity);

        Type GetConcreteType(T proxiedEntity);

        T Detach(T entity);

        /// <summary>
        /// AttachMode chooses between updating the database, updating the entity, or neither.
        /// </summary>
        T Attach(T entity, AttachMode attachMode);

        /// <summary>
        /// Exposes the member-to-storage mapping for T, in both directions.
        /// </summary>
        IGenericUnderlyingStorage<TId, T> UnderlyingStorage { get; }
    }
}
