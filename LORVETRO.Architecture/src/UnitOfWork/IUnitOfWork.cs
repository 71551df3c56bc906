/*
 * Unit-of-work contract with setup, start, commit, rollback, flush and a started check.
 */
namespace LORVETRO.Architecture.UnitOfWork
{
    public interface IUnitOfWork
    {
        void Initialise();

        IUnitOfWorkInstance Start();

        void Commit();

        void Rollback();

        void Flush();

        bool IsStarted();
    }
}
