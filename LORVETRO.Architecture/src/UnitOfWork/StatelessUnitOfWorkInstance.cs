/*
 * Sealed handle for a stateless unit of work that adds nothing to UnitOfWorkInstance's forwarding.
 */
namespace LORVETRO.Architecture.UnitOfWork
{
    public sealed class StatelessUnitOfWorkInstance :
        UnitOfWorkInstance
    {
        public StatelessUnitOfWorkInstance(IStatelessUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }
}
