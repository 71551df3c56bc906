namespace LORVETRO.Architecture.Entities
{
    /// <summary>
    /// An entity with a long Id.
    /// </summary>
    public interface IEntity : IGenericEntity<long> { }
}
