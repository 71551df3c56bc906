namespace LORVETRO.Architecture.UnitOfWork
{
    /// <summary>
    /// A unit of work over a stateless session.
    /// </summary>
    public interface IStatelessUnitOfWork : IUnitOfWork { }
}
