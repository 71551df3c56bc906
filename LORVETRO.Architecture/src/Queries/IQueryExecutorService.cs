/*
 * Runs a built Query to get its matching results, or just their count.
 */
using System.Collections.Generic;
using LORVETRO.Architecture.Entities;

namespace LORVETRO.Architecture.Queries
{
    public interface IQueryExecutorService
    {
        IEnumerable<T> Execute<T>(Query<T> query) where T : class;
        long Count<T>(Query<T> query);
    }
}
