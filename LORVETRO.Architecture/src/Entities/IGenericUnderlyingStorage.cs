/*
 * Maps entity members to storage tables and columns, and columns back to entity members.
 */
using System;
using System.Linq.Expressions;

namespace LORVETRO.Architecture.Entities
{
    public interface IGenericUnderlyingStorage<TId, T> where T : IGenericEntity<TId>
    {
        StorageInfo? GetStorageInfo(Expression<Func<T, object>> member);
        EntityInfo<TId, T>? GetEntityInfo(string column);
    }
}
