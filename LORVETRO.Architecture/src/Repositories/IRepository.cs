using LORVETRO.Architecture.Entities;

namespace LORVETRO.Architecture.Repositories
{
    /// <summary>
    /// A shortcut for repositories of entities with a long Id.
    /// </summary>
    public interface IRepository<T> : IGenericRepository<T, long> where T : IGenericEntity<long> { }
}
