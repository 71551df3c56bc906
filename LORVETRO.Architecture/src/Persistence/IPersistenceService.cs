/*
 * Contract to create and to update the persistent store.
 */
namespace LORVETRO.Architecture.Persistence
{
    public interface IPersistenceService
    {
        void BuildPersistence();
        void UpdatePersistence();
    }
}
