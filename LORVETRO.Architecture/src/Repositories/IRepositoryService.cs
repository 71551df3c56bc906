/*
 * Hands out typed repositories for long-id or any-id entities, and one untyped repository.
 */
using LORVETRO.Architecture.Entities;

namespace LORVETRO.Architecture.Repositories
{
    public interface IRepositoryService
    {
        IRepository<T> GetRepository<T>() where T : class, IGenericEntity<long>;

        IGenericRepository<T, TId> GetRepository<T, TId>() where T : class, IGenericEntity<TId>;

        INonGenericRepository GetRepository();
    }
}
